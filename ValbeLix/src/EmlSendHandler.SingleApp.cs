/*
 * Sends a Graph message through the first graph service in the list. Each send logs in and then
 * posts the message as the sender's own mail, through a client bound to the sender's address. The
 * finally block logs out whether the send succeeded or failed. A failed login is turned into an
 * exception. Every exception is logged and rethrown, so the call either returns true or throws.
 */
using Microsoft.Graph;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BELSAVELGraphService.Interfaces;
using LoggerLibrary;

namespace ValbeLix
{
    public class EmlSendHandler : IEmlSendHandler
    {
        private readonly IGraphService graphService;
        private readonly ILogger logger;

        public EmlSendHandler(
            IGetGraphServices getGraphServices,
            ILogger logger
            )
        {
            this.logger = logger;
            var l = getGraphServices.GetGraphServices();
            graphService = l[0];
        }
        public async Task<bool> SendEmailAsync(Message message)
        {
            try
            {
                if (await graphService.LoginAsync())
                {
                    // user required for application only
                    var client = graphService.GetClientWithConnectionProviderAndAddress(message.From.EmailAddress.Address);
                    await client.Users[message.From.EmailAddress.Address].SendMail(message, true).Request().PostAsync();
                    return true;
                }
                else
                {
                    throw new Exception("Unable to access the service.");
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(EventLogEntryType.Error, "Error in SendEmailAsync: " + ex.Message);
                throw;
            }
            finally
            {
                await graphService.LogoutAsync();
            }
        }
    }
}
