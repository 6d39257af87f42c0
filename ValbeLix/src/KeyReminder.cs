/*
 * Runs a loop that checks once a day how close the app key is to expiry and mails a reminder when
 * fewer than 14 days remain. Expiry is taken as two years after the creation time of the first
 * application path. Exceptions go to the error handler under the job ID keyreminder and do not end
 * the loop. The loop stops once StopWork is set, at the latest after the current day-long sleep.
 */
using TelsaNex;
using System;
using System.IO;
using System.Threading;

namespace ValbeLix
{
    public interface IKeyReminder
    {
        void ReminderIdle();
    }
    public class KeyReminder : BaseIdleTask, IKeyReminder
    {
        private IEmlSendHandler _emlSendHandler;

        public KeyReminder(LoggerLibrary.ILogger logger, ISmtpEmailServiceConfig config, IErrorHandler errorHandler, IEmlSendHandler emlSendHandler) : base(logger,config,errorHandler)
        {
            _emlSendHandler = emlSendHandler;
        }

        public void ReminderIdle()
        {
            string jobIDStr = "keyreminder";
            // Starts as today, so no reminder goes out on the day the loop starts; after that at
            // most one goes out per calendar day.
            DateTime lastMessage = DateTime.Today;
            while (StopWork == false)
            {
                try
                {
                    DateTime installationDate = File.GetCreationTime(ConfigHelper.ApplicationPaths?[0]);
                    // Days counts whole days. A file created ten days short of two years ago gives
                    // 10 and a reminder. After expiry the value turns negative and reminders
                    // continue daily.
                    TimeSpan deltaSpan = installationDate.AddYears(2) - DateTime.Today;

                    if(deltaSpan.Days < 14 && lastMessage.Date != DateTime.Today)
                    {
                        var to = _config.ConfigModel.ErrorMailTo;
                        var from = _config.ConfigModel.ErrorMailFrom;
                        _emlSendHandler.SendEmailAsync(GraphMessageFactory.CreateKeyDueDateReminderMessage(from, to.Split(';'),deltaSpan.Days));
                        lastMessage = DateTime.Today;
                    }
                }
                catch (Exception ex)
                {
                    _errorHandler.HandleError(ex, jobIDStr);
                }
                Thread.Sleep(1000 * 3600 * 24);
            }
        }
    }
}
