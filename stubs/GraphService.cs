/*
 * Stand-in for BELSAVELGraphService, the outside code in front of Microsoft's Graph mail service,
 * which can't be reached here. An application file (JSON: ClientId, TenantId, ClientSecret,
 * DisplayName) names one registered app; its client "delivers" a message on behalf of the sender
 * by writing it, with the app's ClientId, as one JSON file into the outbox folder beside the
 * application file. A message without a sender address is refused, as the real service refuses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BELSAVELGraphService.Interfaces;
using Microsoft.Graph;
using Newtonsoft.Json;

namespace BELSAVELGraphService.Interfaces
{
    public interface IGraphService
    {
        void InitApplicationClient();
        GraphMailClient ApplicationClient();
    }
}

namespace BELSAVELGraphService
{
    public class AzureApplication
    {
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        public string ClientSecret { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The permissions asked for at registration; the relay itself doesn't read them.</summary>
        public List<object> Access { get; set; }
    }

    public class GraphService : IGraphService
    {
        private readonly string _applicationPath;
        private GraphMailClient _client;

        public GraphService(string applicationPath)
        {
            _applicationPath = applicationPath;
        }

        public void InitApplicationClient()
        {
            var app = JsonConvert.DeserializeObject<AzureApplication>(File.ReadAllText(_applicationPath));
            if (string.IsNullOrEmpty(app?.ClientId) || string.IsNullOrEmpty(app.ClientSecret))
            {
                throw new Exception($"The application file {_applicationPath} holds no client id or secret.");
            }
            _client = new GraphMailClient(app.ClientId, Path.Combine(Path.GetDirectoryName(_applicationPath), "outbox"));
        }

        public GraphMailClient ApplicationClient()
        {
            return _client ?? throw new InvalidOperationException("InitApplicationClient was not called.");
        }
    }

    public class GraphMailClient
    {
        private readonly string _clientId;
        private readonly string _outbox;

        public GraphMailClient(string clientId, string outbox)
        {
            _clientId = clientId;
            _outbox = outbox;
        }

        public Task CreateEmailAndSendAnyUserAsync(Message message)
        {
            if (string.IsNullOrEmpty(message.From?.EmailAddress?.Address))
            {
                throw new Exception("The message has no sender address to send on behalf of.");
            }
            Directory.CreateDirectory(_outbox);
            string text = JsonConvert.SerializeObject(new { ClientId = _clientId, Message = message }, Formatting.Indented);
            File.WriteAllText(Path.Combine(_outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid() + ".json"), text);
            return Task.CompletedTask;
        }
    }
}
