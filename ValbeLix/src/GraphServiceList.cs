/*
 * Returns itself as the service list, so callers get this same instance and see any apps added to
 * it later.
 */
using BELSAVELGraphService.Interfaces;
using System.Collections.Generic;

namespace ValbeLix
{
    public class GraphServiceList : List<IGraphService>, IGetGraphServices
    {
        public List<IGraphService> GetGraphServices()
        {
            return this;
        }
    }
}
