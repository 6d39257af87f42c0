/*
 * Stand-in for the outside library LoggerLibrary. Every Logger hands out the same process-wide
 * Instance, so whoever subscribes to OnLoggerText sees what any part of the program writes.
 */
using System;
using System.Diagnostics;

namespace LoggerLibrary
{
    public interface ILogger
    {
        Logger Instance { get; }
    }

    public class EventLoggerEventArgs : EventArgs
    {
        public EventLogEntryType LogType { get; set; }
        public string Text { get; set; }
    }

    public class Logger : ILogger
    {
        private static readonly Logger _instance = new Logger();

        public Logger Instance => _instance;

        public event EventHandler<EventLoggerEventArgs> OnLoggerText;

        public void WriteToLog(string text)
        {
            WriteToLog(EventLogEntryType.Information, text);
        }

        public void WriteToLog(EventLogEntryType logType, string text)
        {
            OnLoggerText?.Invoke(this, new EventLoggerEventArgs { LogType = logType, Text = text });
        }
    }
}
