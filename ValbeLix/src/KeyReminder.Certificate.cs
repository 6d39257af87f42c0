/*
 * Checks the configured certificate against the warning thresholds and writes each finding it
 * returns to the log as a warning. It then sleeps a day before checking again. The loop reads
 * stopwork before each pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TelsaNex;
using LoggerLibrary;

namespace ValbeLix
{

    public class KeyReminder : IKeyReminder
    {
        private readonly ILogger logger;
        private readonly ISmtpEmailServiceConfig config;
        private bool stopwork = false;
        public KeyReminder(ILogger logger, ISmtpEmailServiceConfig config)
        {
            this.logger = logger;
            this.config = config;
        }
        public void ReminderIdle()
        {
            while (!stopwork)
            {
                try
                {
                    List<string> result = CertificateHelpers.CheckCertificateExpiration(
                        config.CertificateThumbprint, 
                        config.WarningThresholds());
                    foreach (string item in result) 
                    {
                        logger.Instance.WriteToLog(EventLogEntryType.Warning, $"KeyReminder:{item}");
                    }

                    Thread.Sleep(1000 * 60 * 60 * 24); // 60 sec * 60 min * 24
                }
                catch (Exception ex)
                {
                    // The sleep sits inside the try, so after an exception the next check starts
                    // at once, and a check that keeps failing repeats with no pause between
                    // attempts.
                    logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR in CheckCertificateExpiration: {ex.Message} - Thread continues!");
                }

            }
        }
    }
}
