/*
 * Builds Graph Message objects: one converted from a parsed MIME message, plus two service notices
 * (error reports and key-expiry reminders). The conversion reads the sender, each recipient list,
 * the attachments and the body in separate try blocks and logs each failure under the job ID. It
 * throws only after every section has been tried, so the log names every part that failed. The
 * notice builders use the same CreateRecipientList and CreateFileAttachment helpers, and those
 * helpers give all messages the same recipient and attachment shape.
 */
using ValbeLix;

using Microsoft.Graph;

using MsgReader.Mime;
using MsgReader.Mime.Header;

using System;
using System.Collections.Generic;

using Message = Microsoft.Graph.Message;

namespace ValbeLix
{
    static class GraphMessageFactory
    {
        internal static Message CreateGraphMessage(MsgReader.Mime.Message msg, LoggerLibrary.ILogger logger, string jobIDStr)
        {
            // These defaults stay in place when no body part is found: plain text with empty
            // content.
            var bodyType = BodyType.Text;
            var bodyContent = String.Empty;
            var toRecipients = new List<Recipient>();
            var ccRecipients = new List<Recipient>();
            var bccRecipients = new List<Recipient>();
            var from = new Recipient();
            var attachments = new MessageAttachmentsCollectionPage();
            var extractOK = true;
            try
            {
                // Null-conditional access keeps a missing From header from throwing. The sender
                // then has a null address and a null name.
                from = new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = msg?.Headers?.From?.Address,
                        Name = msg?.Headers?.From?.DisplayName
                    }
                };
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} ERROR trying to extract from: {ex.Message}");
                extractOK = false;
            }

            try
            {
                // The recipient collections are read without null checks, so a null collection
                // throws here, is logged, and marks the extraction as failed.
                foreach (var to in msg.Headers.To)
                {
                    // Entries without an address are skipped without failing the extraction.
                    if (!String.IsNullOrEmpty(to.Address))
                        toRecipients.Add(new Recipient
                        {
                            EmailAddress = new EmailAddress
                            {
                                Address = to.Address,
                                Name = to.DisplayName
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} ERROR trying to extract the to's: {ex.Message}");
                extractOK = false;
            }

            try
            {
                foreach (var cc in msg.Headers.Cc)
                {
                    if (!String.IsNullOrEmpty(cc.Address))
                        ccRecipients.Add(new Recipient
                        {
                            EmailAddress = new EmailAddress
                            {
                                Address = cc.Address,
                                Name = cc.DisplayName
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} ERROR trying to extract the cc's: {ex.Message}");
                extractOK = false;
            }

            try
            {
                foreach (var bcc in msg.Headers.Bcc)
                {
                    if (!String.IsNullOrEmpty(bcc.Address))
                        bccRecipients.Add(new Recipient
                        {
                            EmailAddress = new EmailAddress
                            {
                                Address = bcc.Address,
                                Name = bcc.DisplayName
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} Error trying to extract the bcc's: {ex.Message}");
                extractOK = false;
            }

            try
            {
                foreach (var attmsg in msg.Attachments)
                {
                    // Size is the length of the decoded attachment body in bytes. Going through
                    // CreateFileAttachment gives every attachment the file-attachment OData type.
                    var fileAttachment = CreateFileAttachment(attmsg.FileName, attmsg.Body.Length, attmsg.Body);
                    attachments.Add(fileAttachment);
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} ERROR while trying to extract attachments: {ex.Message}");
                extractOK = false;
            }

            try
            {
                // HTML takes priority over text. If an HTML part exists but has no body, the text
                // branch is not tried and the empty text defaults remain.
                if (msg.HtmlBody != null)
                {
                    if (msg.HtmlBody.Body != null)
                    {
                        bodyType = BodyType.Html;
                        // The bytes are decoded with the encoding the part declares.
                        bodyContent = msg.HtmlBody.BodyEncoding.GetString(msg.HtmlBody.Body);
                    }
                }
                else if (msg.TextBody != null)
                {
                    bodyType = BodyType.Text;
                    bodyContent = msg.TextBody.BodyEncoding.GetString(msg.TextBody.Body);
                }
                else if (msg.MessagePart != null && msg.MessagePart.Body != null && !msg.MessagePart.IsAttachment)
                {
                    bodyType = BodyType.Text;
                    bodyContent = msg.MessagePart.BodyEncoding.GetString(msg.MessagePart.Body);
                }
            }
            catch (Exception ex)
            {
                logger.Instance.WriteToLog(System.Diagnostics.EventLogEntryType.Error, $"{jobIDStr} ERROR trying to extract the body: {ex.Message}");
                extractOK = false;
            }
            // Any failed section throws away the partial result. The caller gets one general
            // exception, and the details are already in the log.
            if (extractOK == false)
            {
                throw new Exception("One or more errors occurred during the extraction.");
            }
            return new Message
            {
                Body = new ItemBody
                {
                    ContentType = bodyType,
                    Content = bodyContent
                },
                Subject = msg.Headers.Subject,
                From = from,
                ToRecipients = toRecipients,
                CcRecipients = ccRecipients,
                BccRecipients = bccRecipients,
                Attachments = attachments
            };
        }

        /// <summary>
        /// whileSend chooses the forwarding or the receiving wording for both body and subject, and
        /// the exception text is appended after the intro line.
        /// </summary>
        internal static Message CreateErrorMessage(string message, string from, string[] to, bool whileSend, int size = 0, byte[] contentBytes = null)
        {
            string intro = whileSend? "Die E-Mail im Anhang verursachte folgenden Fehler: \n\r" : "Beim empfangen der E-Mail ist folgender Fehler aufgetreten: \n\r";
            string subject = whileSend ? " - beim Weiterleiten" : " - beim Empfang";

            var errMessage = new Message
            {
                Body = new ItemBody
                {
                    ContentType = BodyType.Text,
                    Content = intro + message
                },
                Subject = $"<Fehler> SMTPviaGraphAPI-Tool:{subject}",
                From = new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = from
                    }
                },
                ToRecipients = CreateRecipientList(to)
            };

            // The failed message is attached as E-Mail.eml only when bytes are given. Its size
            // comes from the caller, not from contentBytes.
            if(contentBytes != null)
                errMessage.Attachments = new MessageAttachmentsCollectionPage()
                {
                    CreateFileAttachment("E-Mail.eml",size,contentBytes)
                };

            return errMessage;
        }

        /// <summary>
        /// daysleft goes into the body and the subject unchanged, and zero or negative values get
        /// no special wording.
        /// </summary>
        internal static Message CreateKeyDueDateReminderMessage(string from, string[] to, int daysleft)
        {
            return new Message
            {
                Body = new ItemBody
                {
                    ContentType = BodyType.Text,
                    Content = $"Handlungsbedarf! Der Sicherheitsschlüssel ihrer App läuft in {daysleft} Tag(en) ab.\n" +
                    $"Erneuern Sie hierzu die Verknüpfung zu Azure in der Konfiguration." +
                    $"\nAndernfalls wird SMTP via GraphAPI Tool nichts mehr versenden."
                },
                Subject = $"<Erinnerung> SMTPviaGraphAPI-Tool: Noch {daysleft} Tag(e).",
                From = new Recipient
                {
                    EmailAddress = new EmailAddress
                    {
                        Address = from
                    }
                },
                ToRecipients = CreateRecipientList(to)
            };
        }

        /// <summary>
        /// A null array gives an empty list, and null or empty entries are skipped, so splitting
        /// "a;;b" gives two recipients.
        /// </summary>
        private static List<Recipient> CreateRecipientList(string[] emails)
        {
            var toList = new List<Recipient>();
            if (emails != null)
            {
                foreach (var address in emails)
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        toList.Add(new Recipient()
                        {
                            EmailAddress = new EmailAddress
                            {
                                Address = address
                            }
                        });
                    }
                }
            }
            return toList;
        }

        internal static FileAttachment CreateFileAttachment(string name, int size, byte[] contentBytes)
        {
            // The @odata.type entry tells Graph to treat the object as a file attachment and not
            // as some other attachment kind.
            return new FileAttachment
            {
                AdditionalData = new Dictionary<string, object>()
                {
                    {"@odata.type", "#microsoft.graph.fileAttachment" }
                },
                Name = name,
                Size = size,
                ContentBytes = contentBytes,
                Id = Guid.Empty.ToString()
            };
        }
    }
}
