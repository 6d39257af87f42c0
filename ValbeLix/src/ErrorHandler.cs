/*
 * Reports failures by writing each error and its inner exceptions to the log and, when a sender
 * and a first recipient are configured, by mailing the error text through the send handler. The
 * overload with a file name handles messages that failed while being forwarded. For a fixed set of
 * transient error codes it counts failures per job ID and returns early until the count reaches
 * DELAYCOUNT. After that it mails the buffered message as an attachment and moves the file from
 * the send directory to the error directory. RemoveError clears a job's count, so a later failure
 * under the same ID starts a new cycle.
 */
using TelsaNex;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ValbeLix
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex, string fileName, string jobIDStr);
        void HandleError(Exception ex, string jobIDStr = "");
        void RemoveError(string jobIDStr);
    }
    public class ErrorHandler : IErrorHandler
    {
        private LoggerLibrary.ILogger _logger;
        private IEmlSendHandler _emlSendHandler;
        private string _fromErrMail;
        private string[] _toErrMail;
        private string _errDir;
        private string _buffDir;
        /// <summary>
        /// Failure counts per job ID. Only the file-name overload adds entries, and an entry leaves
        /// again through RemoveError or when its count is used up.
        /// </summary>
        private Dictionary<string, int> _errors = new Dictionary<string, int>();
        private int DELAYCOUNT = 5;

        public ErrorHandler(LoggerLibrary.ILogger logger,ISmtpEmailServiceConfig config,IEmlSendHandler emlSendHandler)
        {
            _logger = logger;
            // The recipients setting is split on semicolons. Split never returns an empty array,
            // so index 0 always exists, but an empty setting gives one empty entry, and that turns
            // error mails off in both HandleError overloads.
            _toErrMail = config.ConfigModel.ErrorMailTo.Split(';');
            _fromErrMail = config.ConfigModel.ErrorMailFrom;
            _emlSendHandler = emlSendHandler;
            _errDir = ConfigHelper.ERRDIR;
            _buffDir = ConfigHelper.SENDDIR;
        }

        public void HandleError(Exception ex, string jobIDStr = "")
        {
            PrintError(ex, jobIDStr);

            if (!string.IsNullOrEmpty(_fromErrMail) && !string.IsNullOrEmpty(_toErrMail[0])) {
                // Passing false selects the wording for errors while receiving and adds no
                // attachment.
                var message = GraphMessageFactory.CreateErrorMessage(
                    GetExceptionTxt(ex),
                    _fromErrMail,
                    _toErrMail,
                    false);
                SendError(message);
            }
        }

        public void RemoveError(string jobIDStr)
        {
            _errors.Remove(jobIDStr);
        }

        public void HandleError(Exception ex, string fileName, string jobIDStr = "")
        {
            string buffFile = Path.Combine(_buffDir, fileName);
            string errFile = Path.Combine(_errDir, fileName);

            // Each code is matched case-insensitively anywhere in the message of the exception or
            // of any inner exception.
            if (CheckErrCode(ex,"UnknownError")
                ||CheckErrCode(ex, "itemNotFound")
                || CheckErrCode(ex, "ErrorItemNotFound")
                || CheckErrCode(ex, "generalException")
                || CheckErrCode(ex, "tooManyRetries"))
            {
                // With DELAYCOUNT 5, the first failure stores 1 and logs, and failures two to five
                // raise the count to 5 silently. The sixth finds 5 not below 5, drops the entry
                // and falls through, so a persistent transient error is reported and moved on its
                // sixth failure.
                if (!_errors.ContainsKey(jobIDStr))
                {
                    _errors.Add(jobIDStr, 1);
                    PrintError(ex, jobIDStr);
                    _logger.Instance.WriteToLog(EventLogEntryType.Error, $"{jobIDStr} General error detected. Try sending again.");
                    return;
                }
                else if (_errors[jobIDStr] < DELAYCOUNT)
                {
                    _errors[jobIDStr]++;
                    return;
                }

                _errors.Remove(jobIDStr);
                _logger.Instance.WriteToLog(EventLogEntryType.Error, $"{jobIDStr} Error persists after repeated attempt to send.");
            }

            PrintError(ex, jobIDStr);
            if (!string.IsNullOrEmpty(_fromErrMail) && !string.IsNullOrEmpty(_toErrMail[0])) {
                // The file is read before it is moved, so the mail carries the bytes that failed.
                // If the file is missing this throws, and the copy and delete below are skipped.
                var data = File.ReadAllBytes(buffFile);
                Microsoft.Graph.Message errMsg = GraphMessageFactory.CreateErrorMessage(
                    GetExceptionTxt(ex),
                    _fromErrMail,
                    _toErrMail,
                    true,
                    data.Length, 
                    data);
                SendError(errMsg);
            }

            // Copying before deleting means a failed copy leaves the file in the send directory.
            // Overwrite replaces an earlier error file with the same name.
            IOHelper.Copy(buffFile, errFile, true);
            IOHelper.Delete(buffFile);
        }

        private bool CheckErrCode(Exception ex, string errCode)
        {
            if (ex == null)
            {
                return false;
            }
            
            if(ex.Message.ToLower().Contains(errCode.ToLower()))
            {
                return true;
            }

            return CheckErrCode(ex.InnerException, errCode);
        }

        private void SendError(Microsoft.Graph.Message message)
        {
            try {
                // Blocks on the async send. A failure arrives wrapped in an AggregateException and
                // is logged with its inner exceptions instead of being rethrown. A false result is
                // not logged.
                var sendSuccess = _emlSendHandler.SendEmailAsync(message).Result;
                if (sendSuccess) _logger.Instance.WriteToLog(EventLogEntryType.Information, "Error email sent.");
            }
            catch (Exception ex) {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, $"ERROR: Error email could not be sent. From: " + message.From.EmailAddress.Address);
                PrintError(ex);
            }
        }

        private void PrintError(Exception ex, string jobIDStr = "")
        {
            // Trim removes the leading space that an empty job ID would leave.
            _logger.Instance.WriteToLog(EventLogEntryType.Error, $"{jobIDStr} ERROR: {ex.Message}".Trim());
            if (ex.InnerException != null) {
                PrintError(ex.InnerException, jobIDStr);
            }
        }

        private string GetExceptionTxt(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            // Puts each exception of the chain on its own line after a newline, so outer "A" with
            // inner "B" gives "\nA\nB".
            return $"\n{ex.Message}{GetExceptionTxt(ex.InnerException)}";
        }
    }
}
