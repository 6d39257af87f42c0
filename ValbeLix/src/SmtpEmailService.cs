/*
 * Hosts the relay as a Windows service. The constructor sets up the event log source and the send,
 * error and log directories, routes the logger's text events into daily log files, and takes the
 * receiver and sender from a service container. OnStart starts the key reminder loop and a
 * supervisor loop; every 5 seconds the supervisor restarts the receiver's or sender's idle loop if
 * its task has ended. OnStop sets the stop flags and closes the listener so the blocked accept
 * returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using TelsaNex;
using LoggerLibrary;

namespace ValbeLix
{
    public class SmtpEmailService : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        private readonly EventLog _eventLog = new EventLog();
        private readonly ServiceContainer _serviceContainer = new ServiceContainer();
        private EmlRecipient _emlRecipient;
        private EmlSender _emlSender;
        /// <summary>
        /// Slot 0 holds the receiver loop and slot 1 the sender loop; TaskHandler picks the work to
        /// start by index.
        /// </summary>
        private readonly Task[] Tasks = new Task[2];

        public SmtpEmailService()
        {
            // Must run first, because the event source setup below reads the ServiceName that it
            // sets.
            InitializeComponent();

            // Enables TLS 1.0, 1.1 and 1.2 for connections this process makes through
            // ServicePointManager-based APIs.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try
            {
                // If the event source lookup or creation throws, the error goes only to the
                // console and startup continues.
                if (!EventLog.SourceExists(ServiceName))
                {
                    EventLog.CreateEventSource(ServiceName, "");
                }
                _eventLog.Source = ServiceName;
                _eventLog.Log = "";
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }
            // CreateDirectory does nothing when the directory already exists, so this is safe on
            // every start; the directories must exist before the logger writes or mail files are
            // stored.
            Directory.CreateDirectory(ConfigHelper.SENDDIR);
            Directory.CreateDirectory(ConfigHelper.ERRDIR);
            Directory.CreateDirectory(ConfigHelper.LOGPATH);
            // Subscribing before the first WriteToLog means the startup line itself already
            // reaches WriteLog.
            _serviceContainer.Logger.Instance.OnLoggerText += WriteLog;
            _serviceContainer.Logger.Instance.WriteToLog($"Starting BELSAVEL - SmtpEmailService v{ConfigHelper.VERSION}");
            try
            {
                // A failure to get either worker is only logged and the field stays null; OnStop
                // checks for that.
                _emlRecipient = _serviceContainer.EmlRecipient;
            }
            catch (System.Exception ex)
            {
                _serviceContainer.Logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR initializing EmlRecipient: {ex.Message}");
            }

            try
            {
                _emlSender = _serviceContainer.EmlSender;
            }
            catch (System.Exception ex)
            {
                _serviceContainer.Logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR initializing EmlSender:: {ex.Message}");
            }
        }

        private void WriteLog(object sender, EventLoggerEventArgs e)
        {
            // Event id 777 is used for information and other levels, 778 for errors and 779 for
            // warnings.
            int eventID = 777;
            switch (e.LogType)
            {
                case EventLogEntryType.Error:
                    eventID = 778;
                    break;
                case EventLogEntryType.Warning:
                    eventID = 779;
                    break;
            }
            try
            {
                // Only the file for the date exactly 10 days back is removed, so this cleanup
                // needs some logging on that day; any failure is ignored.
                File.Delete(ConfigHelper.GetLogFileName(DateTime.Now.AddDays(-10)));
            }
            catch
            {
            }

            string currentLogFile = ConfigHelper.GetLogFileName(DateTime.Now);
            bool fail = true;
            int counter = 0;

            // Counter counts failed tries. IOExceptions 1 to 9 each pause 250 ms and retry. The
            // 10th IOException (after its pause), or any other exception at once, ends the loop
            // and writes the error to the event log with id 778.
            while (fail)
            {
                try
                {
                    System.IO.File.AppendAllLines(currentLogFile, new string[] { string.Format("<{0}>: {1}", DateTime.Now.ToShortTimeString(), e.Text) });
                    fail = false;
                }
                catch (Exception ex)
                {
                    counter++;
                    if (ex is IOException)
                    {
                        fail = true;
                        Thread.Sleep(250);
                        if (counter < 10)
                        {
                            continue;
                        }
                    }
                    fail = false;
                    _eventLog.WriteEntry($"ERROR when trying to write to the log: {ex.Message}", EventLogEntryType.Error, 778);
                    if (ex.InnerException != null)
                    {
                        _eventLog.WriteEntry($"Inner exception: {ex.InnerException.Message}", EventLogEntryType.Error, 778);
                    }
                }
            }
            // Only errors also reach the Windows event log; every other level stays in the file.
            if (e.LogType == EventLogEntryType.Error)
            {
                _eventLog.WriteEntry(e.Text, e.LogType, eventID);
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Both loops run as background tasks, so OnStart returns without waiting for them.
                Task.Factory.StartNew(_serviceContainer.KeyReminder.ReminderIdle);
                Task.Factory.StartNew(TaskHandler);
            }
            catch (System.Exception ex)
            {
                _serviceContainer.Logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR in OnStart(): {ex.Message}");
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running. 
        /// </summary>
        protected override void OnStop()
        {
            // StopWorking ends TaskHandler's loop. StopListener unblocks the receiver's accept so
            // its loop can see StopWork, while the sender only gets its flag.
            StopWorking = true;
            if (_emlRecipient != null)
            {
                _emlRecipient.StopWork = true;
                _emlRecipient.StopListener();
            }
            if (_emlSender != null)
            {
                _emlSender.StopWork = true;
            }
        }

        /// <summary>
        /// Runs the start logic with no arguments, outside the service control manager.
        /// </summary>
        public void OnDebug()
        {
            OnStart(null);
        }



        /// <summary>
        /// Each 5-second pass clears a finished task and fills an empty slot. A loop that ends is
        /// therefore started again on the pass after the one that clears it, between 5 and 10
        /// seconds later.
        /// </summary>
        private void TaskHandler()
        {
            while (!StopWorking)
            {
                //every 5 sec running the tasks
                for (var i = 0; i < Tasks.Length; i++)
                {
                    if (Tasks[i] != null)
                    {
                        if (Tasks[i].IsCompleted && !StopWorking)
                        {
                            // A task that has ended can't be started again: a new one is made on the next pass.
                            Tasks[i] = null;
                        }
                    }
                    else
                    {
                        Tasks[i] = i == 0
                            ? Task.Factory.StartNew(() => _emlRecipient.ReceivingIdle())
                            : Task.Factory.StartNew(() => _emlSender.SendIdle());
                    }
                }
                Thread.Sleep(5000);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets the name that the constructor uses for the event source.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "BELSAVELSmtpEmailRelayService";
        }

        #region members

        /// <summary>
        /// Set by OnStop. It ends TaskHandler's loop and stops finished tasks from being cleared
        /// while the service stops.
        /// </summary>
        private bool StopWorking;

        #endregion members
    }
}
