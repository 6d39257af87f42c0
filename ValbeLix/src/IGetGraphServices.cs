/*
 * Supplies the list of Graph service clients to the code that needs them.
 */
using System.Collections.Generic;
using BELSAVELGraphService.Interfaces;


namespace ValbeLix
{
    public interface IGetGraphServices
    {
        List<IGraphService> GetGraphServices();
    }
}
