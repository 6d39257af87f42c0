/*
 * Reports errors only by writing them to the log, with the job ID in front; no mail is sent and no
 * file is moved. Both HandleError overloads write the same single log line, which holds the whole
 * exception text with its inner exceptions. RemoveError does nothing, so no count is kept per job.
 */
using TelsaNex;
using System;
using System.Diagnostics;
using LoggerLibrary;

namespace ValbeLix
{

    public class ErrorHandler : IErrorHandler
    {
        private readonly ILogger logger;
        private readonly ISmtpEmailServiceConfig config;
        public ErrorHandler(
            ILogger logger,
            ISmtpEmailServiceConfig config)
        {
            this.logger = logger;
            this.config = config;
        }
        // in Sender
        public void HandleError(Exception ex, string fileName, string jobIDStr) 
        {
            IdentifyErrorType(ex, jobIDStr);
        }
        private void IdentifyErrorType(Exception ex, string jobIDStr) 
        {
            logger.Instance.WriteToLog(EventLogEntryType.Error, $"{jobIDStr}Error: {ex}");
        }

        public void HandleError(Exception ex, string jobIDStr = "")
        {
            // A Listener is error nothing to do with it
            logger.Instance.WriteToLog(EventLogEntryType.Error, $"{jobIDStr}Error: {ex}");
        }

        public void RemoveError(string jobIDStr) 
        {
        }
    }
}
