/*
 * Stand-in for BELSAVELGraphService's AzureAppRegistrationService, which registers the relay's apps
 * in Azure AD (a sign-in service, not rebuilt here). Registering writes one application file per
 * path, in the JSON that GraphService reads, with a new client id and secret; deleting removes
 * those files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace BELSAVELGraphService
{
    public class AzureAppRegistrationService
    {
        private readonly string[] _paths;
        private readonly string _appName;
        private readonly string _tenant;
        private readonly List<object> _access = new List<object>();

        public AzureAppRegistrationService(string[] paths, string appName, string tenant)
        {
            _paths = paths;
            _appName = appName;
            _tenant = tenant;
        }

        public void AddAppAccess(string type, string id)
        {
            _access.Add(new { Type = type, Id = id });
        }

        public Task<string[]> RegisterAppinAzuerAsync(IWin32Window owner)
        {
            var clientIds = new List<string>();
            foreach (string path in _paths)
            {
                string clientId = Guid.NewGuid().ToString();
                var app = new AzureApplication { ClientId = clientId, TenantId = _tenant, ClientSecret = Guid.NewGuid().ToString("N"), DisplayName = _appName, Access = _access };
                File.WriteAllText(path, JsonConvert.SerializeObject(app, Formatting.Indented));
                clientIds.Add(clientId);
            }
            return Task.FromResult(clientIds.ToArray());
        }

        public Task<bool[]> DeleteAppinAzuerAsync(IWin32Window owner)
        {
            return Task.FromResult(_paths.Select(path =>
            {
                File.Delete(path);
                return !File.Exists(path);
            }).ToArray());
        }
    }
}
