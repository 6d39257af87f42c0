/*
 * Listens for SMTP clients on the configured TCP port until StopWork is set, using the logger,
 * config, error handler and StopWork flag from the base class. ReceivingIdle calls Init to open
 * the listener, then accepts clients one at a time. Each client's address is checked against the
 * configured white list, which holds both subnet and single-address entries. A listed client is
 * handed to an SMTPServer session on the thread pool; any other client gets a 221 reply and is
 * closed. StopListener is the way to unblock a waiting accept.
 */
using LoggerLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelsaNex;

namespace ValbeLix
{
    internal class EmlRecipient : BaseIdleTask
    {
        public EmlRecipient(
            ILogger logger,
            ISmtpEmailServiceConfig config,
            IErrorHandler errorHandler)
            : base(logger,
                  config,
                  errorHandler)
        {

        }
        /// <summary>
        /// Binds to all local interfaces on the configured port. Convert.ToInt32 throws on a
        /// non-numeric port, and ReceivingIdle then logs the error and returns. Start(1000) allows
        /// a backlog of up to 1000 pending connections.
        /// </summary>
        private void Init()
        {
            _logger.Instance.WriteToLog(EventLogEntryType.Information, $"Initialize Endpoint.");
            _endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(_config.ConfigModel.Port));
            _listener = new TcpListener(_endPoint);
            _listener.Start(1000);
        }

        /// <summary>
        /// Stopping the listener makes a blocked AcceptTcpClient throw. When StopWork is already
        /// set, neither exception filter in ReceivingIdle matches, so that exception leaves the
        /// method and ends its task.
        /// </summary>
        public void StopListener()
        {
            _listener.Stop();
        }

        /// <summary>
        /// If Init fails, the method returns at once. SmtpEmailService's TaskHandler then sees the
        /// finished task and starts this method again on a later pass.
        /// </summary>
        internal void ReceivingIdle()
        {
            try
            {
                Init();
            }
            catch (Exception ex)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR initializing TCP connection: {ex.Message}");
                return;
            }
            try
            {
                while (!StopWork)
                {
                    _logger.Instance.WriteToLog(EventLogEntryType.Information, $"Server listening...");
                    TcpClient acceptedClient = null;

                    try
                    {
                        acceptedClient = _listener.AcceptTcpClient();
                    }
                    catch (Exception ex) when (!StopWork)
                    {
                        // While still running, a failed accept is reported and the loop goes back
                        // to listening.
                        _errorHandler.HandleError(new Exception("Error accepting a new connection.", ex));
                        continue;
                    }

                    if (acceptedClient != null)
                    {
                        try
                        {
                            if (IsIpinList(acceptedClient.Client.RemoteEndPoint.ToString().Split(':')[0]))
                            {
                                // The session runs on the thread pool so the loop can accept the
                                // next client at once. The using block disposes the client when
                                // Run returns, and session errors reach the shared error handler
                                // together with the session's job id text.
                                Task.Run(() =>
                                {
                                    using (TcpClient connectedClient = acceptedClient)
                                    {
                                        new SMTPServer(_logger, connectedClient)
                                        {
                                            ErrorHandler = (args) =>
                                            {
                                                _errorHandler.HandleError(args.Item1, args.Item2);
                                            }
                                        }.Run();
                                    }
                                });
                            }
                            else
                            {
                                // Output.Length is used as the byte count, which equals the ASCII
                                // byte count because the reply is plain ASCII.
                                string output = "221 IP is not whitelisted" + "\r\n";
                                _logger.Instance.WriteToLog(EventLogEntryType.Information, output);
                                acceptedClient.GetStream().Write(Encoding.ASCII.GetBytes(output), 0, output.Length);
                                acceptedClient.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A client that leaves before it is answered ends only its own connection.
                            _logger.Instance.WriteToLog(EventLogEntryType.Warning, $"Connection closed by the client: {ex.Message}");
                            acceptedClient.Close();
                        }
                    }

                    Thread.Sleep(10);
                }
            }
            catch (Exception ex) when (!StopWork)
            {
                _errorHandler.HandleError(ex);
            }
        }
        /// <summary>
        /// Entries containing '/' are passed to IPAddressExtensions.CheckSubnetList. If that gives
        /// no match, the address must equal one of the other entries as exact text. IPAddress.Parse
        /// throws on text that is not an address, and the caller's catch then logs a warning and
        /// closes the client.
        /// </summary>
        private bool IsIpinList(string ipArg)
        {
            _logger.Instance.WriteToLog(EventLogEntryType.Information, "IP: " + ipArg);
            IEnumerable<string> maskIP = _config.ConfigModel.ServerWhiteList.Where(i => i.Contains("/"));
            if (IPAddressExtensions.CheckSubnetList(IPAddress.Parse(ipArg), maskIP))
            {
                return true;
            }
            return _config.ConfigModel.ServerWhiteList.Where(i => !i.Contains("/")).Contains(ipArg);
        }
        #region members

        /// <summary>
        /// Created by Init and used by the accept loop and by StopListener.
        /// </summary>
        private IPEndPoint _endPoint;
        private TcpListener _listener;

        #endregion members
    }
}
