/*
 * Polls the send folder in a loop, turns each saved email file into a Graph message and forwards
 * it through the send handler. Each file's job id is the part of its name before the first
 * underscore, or the whole name. A recorded sender/recipients pair looked up by that id overrides
 * the parsed From and splits the recipients into To and Bcc. A missing body is refilled by a
 * second parser before sending. A successful send deletes the file and clears its error, while any
 * exception goes to the error handler, and the loop sleeps between passes until StopWork is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using glib.Email;
using TelsaNex;
using LoggerLibrary;
using Microsoft.Graph;
using Ninject;

namespace ValbeLix
{
    /// <summary>
    /// SendIdle blocks the calling thread until StopWork becomes true.
    /// </summary>
    public class EmlSender : BaseIdleTask
    {
        private IEmlSendHandler _emlSendHandler;

        /// <summary>
        /// Uses the base constructor without a config, so the inherited _config stays null for this
        /// task.
        /// </summary>
        public EmlSender(ILogger logger, IErrorHandler errorHandler, IEmlSendHandler emlSendHandler) :base(logger, errorHandler)
        {
            _emlSendHandler = emlSendHandler;
        }

        public void SendIdle()
        {
            while (StopWork == false)
            {

                var files = IOHelper.GetFiles(ConfigHelper.SENDDIR);
                foreach (string file in files)
                {
                    string filename = Path.GetFileName(file); // get name of the file
                    // A file whose name carries no id keeps its name as the id on every pass, so
                    // its failures count up; a name that carries one is taken below.
                    string jobId = filename;
                    string jobIdStr = String.Format(ConfigHelper.JOBIDSTR, jobId);
                    if (filename.Contains('_'))
                    {
                        // The job id is the text before the first underscore, e.g. abc_error.eml
                        // gives abc, and that id is also the key for the recorded sender lookup.
                        jobId = filename.Remove(filename.IndexOf('_')); // file name contains the jobID // remove _error.eml 
                        jobIdStr = String.Format(ConfigHelper.JOBIDSTR, jobId);
                    }

                    try
                    {
                        // parse file and load it to a message
                        MsgReader.Mime.Message msgReaderMessage = MsgReader.Mime.Message.Load(new FileInfo(file)); // Create Message Object from EMl file 
                        // create graph message from message
                        var graphMessage = GraphMessageFactory.CreateGraphMessage(msgReaderMessage, _logger, jobIdStr);

                        // we need the from address from dictionary if exist
                        FromToPair sender = SendDictionary.GetPair(jobId);

                        // A sender must come from either the parsed header or the recorded pair;
                        // with neither, the catch below handles the file and it is not deleted.
                        if ((String.IsNullOrEmpty(graphMessage.From.EmailAddress.Address)) && (sender == null))
                        {
                            // nothing found. should not happen
                            throw new Exception("No sender available");
                        }

                        if (sender != null)
                        {
                            // When both exist, the recorded sender replaces the header From.
                            graphMessage.From.EmailAddress.Address = sender.from;
                        }

                        // Without a recorded pair the header To list must be non-empty; with one,
                        // recipients are rebuilt from the record even if the header had none.
                        if ((graphMessage.ToRecipients.Count() < 1) && (sender == null))
                        {
                            // no recipients
                            throw new Exception("No recipient(s) found.");
                        }
                        else
                        // header was not parsable // try to resent from smtp server information
                        {
                            if (sender != null)
                            {
                                // split recipients
                                var toSplit = sender.to.Split(';');
                                // Drops empty entries, such as the one after a trailing semicolon.
                                var toList = toSplit.Where(e => !string.IsNullOrEmpty(e)).ToList();
                                List<Recipient> toRecipients = new List<Recipient>();
                                List<Recipient> bccRecipients = new List<Recipient>();
                                var recipientsStrings = graphMessage.ToRecipients.Select(s => s.EmailAddress.Address);
                                foreach (string address in toList)
                                {
                                    var recipient = new Microsoft.Graph.Recipient { EmailAddress = new EmailAddress() { Address = address } };
                                    // Addresses that appear in the header To stay visible and all
                                    // others become blind copies, e.g. record a@x;b@y; with header
                                    // To a@x gives To a@x and Bcc b@y; matching is an exact string
                                    // comparison, so a case difference moves an address to Bcc.
                                    if (recipientsStrings.Contains(address))
                                    {
                                        toRecipients.Add(recipient);
                                    }
                                    else
                                    {
                                        bccRecipients.Add(recipient);
                                    }
                                }
                                // Both lists are replaced, so header To entries missing from the
                                // record are dropped.
                                graphMessage.ToRecipients = toRecipients;
                                graphMessage.BccRecipients = bccRecipients;
                            }
                        }

                        // check body
                        if (String.IsNullOrEmpty(graphMessage.Body.Content))
                        {
                            // try to read content from file
                            _logger.Instance.WriteToLog(EventLogEntryType.Information, jobIdStr + " Body.Content is null or empty.");
                            try
                            {
                                MimeReader mimeReader = new MimeReader();
                                var msg = mimeReader.GetEmail(file);
                                // A null parse result sets Content to null instead of throwing.
                                graphMessage.Body.Content = msg?.Body; // takes body even if it is empty
                            }
                            catch (Exception ex)
                            {
                                // This failure is only logged, and sending continues with the
                                // empty body.
                                _logger.Instance.WriteToLog(EventLogEntryType.Error, jobIdStr + " MineReader Error: " + ex.Message);
                            }
                        }

                        // The send below blocks on the async result; if it reports false, nothing
                        // is deleted and the file is picked up again on the next pass.
                        _logger.Instance.WriteToLog(EventLogEntryType.Information, jobIdStr + " Try to send email. From: " + graphMessage.From.EmailAddress.Address);
                        // send email
                        if (_emlSendHandler.SendEmailAsync(graphMessage).Result)
                        {
                            _logger.Instance.WriteToLog(EventLogEntryType.Information, jobIdStr + " Email forwarded. From: " + graphMessage.From.EmailAddress.Address);
                            // The file is deleted only after a confirmed send, so unsent files
                            // stay in the folder for retry.
                            IOHelper.Delete(file);
                            _errorHandler.RemoveError(jobIdStr);
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions from parsing, validation or sending all end here, and the
                        // file is left in place.
                        _errorHandler.HandleError(e, filename, jobIdStr);
                    }
                }
                // StopWork is checked only between passes, so a stop request waits for the current
                // pass and this five-second pause.
                Thread.Sleep(5000);
            }
        }
    }
}
