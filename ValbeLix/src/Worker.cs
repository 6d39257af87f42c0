/*
 * Accepts SMTP connections on the configured port and hands each allowed client to an SMTPServer
 * running on its own thread. DoWork first starts the listener and then builds a Graph service from
 * the Azure application file. If either step fails, it logs the error and returns, so the service
 * never listens. Clients whose address is not in the whitelist get a closing reply and are
 * disconnected.
 */
using BELSAVELGraphService;
using TelsaNex;
using LoggerLibrary;
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace ValbeLix
{
    class Worker
    {
        private ILogger _logger;
        private ISmtpEmailServiceConfig _config;
        private IPEndPoint _endPoint;
        private TcpListener _listener;
        private GraphService _graphService;

        public bool StopWork { get; internal set; }

        public Worker(ILogger logger, ISmtpEmailServiceConfig config)
        {
            _logger = logger;
            _config = config;
        }

        internal void DoWork()
        {
            _logger.Instance.WriteToLog(EventLogEntryType.Information, "Initialisiere Endpoint.");

            try
            {
                _endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(_config.ConfigModel.Port));
                _listener = new TcpListener(_endPoint);
                // The backlog of 1000 lets that many pending connections queue while the loop is
                // busy.
                _listener.Start(1000);
            }
            catch (Exception exc)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, "Fehler beim initialisieren der TCP-Verbindung: " + exc.Message);
                return;
            }

            _logger.Instance.WriteToLog(EventLogEntryType.Information, "Initialisiere GaraphAPI.");
            try
            {
                _graphService = new GraphService(ConfigHelper.AZUREAPPLICATION);
                _graphService.InitApplicationClient();
            }
            catch (Exception exc)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, "Fehler beim initialisieren der GraphAPI: " + exc.Message);
                return;
            }

            TcpClient client = null;

            // StopWork is read only between passes. A blocking AcceptTcpClient keeps the loop
            // waiting until the next client arrives.
            while (!StopWork)
            {
                try
                {
                    _logger.Instance.WriteToLog(EventLogEntryType.Information, "Server listening...");
                    client = _listener.AcceptTcpClient();
                    if (IsIpinList(client.Client.RemoteEndPoint.ToString().Split(':')[0]))
                    {
                        // Each accepted client gets its own thread and its own SMTPServer, and all
                        // of them share one Graph service, so the loop goes straight back to
                        // accepting.
                        var handler = new System.Threading.ThreadStart(new SMTPServer(_logger, client, _graphService, _config.ConfigModel.DontDeleteEmails).Run);
                        var thread = new Thread(handler);
                        thread.Start();
                    }
                    else
                    {
                        new SMTPServer(_logger, client, _graphService, _config.ConfigModel.DontDeleteEmails).Write("221 IP ist nicht in Whitelist");
                        client.Close();
                    }

                    Thread.Sleep(100);
                }
                catch (Exception exc)
                {
                    // A failure in one pass is logged, and the loop continues with the next
                    // accept.
                    _logger.Instance.WriteToLog(EventLogEntryType.Error, "Fehler beim initialisieren der GraphAPI: " + exc.Message);
                }
            }
        }

        private bool IsIpinList(string ip)
        {
            _logger.Instance.WriteToLog(EventLogEntryType.Information, "IP: " + ip);
            var result = _config.ConfigModel.ServerWhiteList.Contains(ip);
            return result;
        }
    }
}
