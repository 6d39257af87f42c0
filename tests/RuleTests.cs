/*
 * Unit tests for the relay's parts outside the SMTP service: how EmlSendHandler takes several
 * Graph apps in turn, how many failures ErrorHandler tolerates, the job id EmlSender reports, how
 * Graph messages are built from MIME, the send dictionary and the subnet check. Each test that
 * touches files first rebuilds the shared data folder with DataFolder.Reset. The collection
 * attribute keeps these tests from running alongside the service tests on that folder. Small
 * IGraphService, IEmlSendHandler and IErrorHandler classes record calls and results for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BELSAVELGraphService;
using BELSAVELGraphService.Interfaces;
using LoggerLibrary;
using Microsoft.Graph;
using TelsaNex;
using ValbeLix;
using Xunit;

namespace Tests
{
    [Collection("data folder")]
    public class RuleTests
    {
        /// <summary>
        /// Counts every ApplicationClient call, the throwing ones too, because Calls goes up before
        /// the throttle check. When Throttled is set, it throws an exception whose message carries
        /// the code ApplicationThrottled.
        /// </summary>
        class CountingApp : IGraphService
        {
            public int Calls;
            public bool Throttled;

            public void InitApplicationClient()
            {
            }

            public GraphMailClient ApplicationClient()
            {
                Calls++;
                if (Throttled)
                {
                    throw new Exception("Code: ApplicationThrottled");
                }
                return new GraphMailClient("counting", DataFolder.Outbox);
            }
        }

        /// <summary>
        /// Keeps each message it is given and reports every send as a success.
        /// </summary>
        class RecordingSender : IEmlSendHandler
        {
            public List<Message> Sent = new List<Message>();

            public Task<bool> SendEmailAsync(Message message)
            {
                Sent.Add(message);
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Records only the job id of each error that names a file; the other two members do
        /// nothing.
        /// </summary>
        class RecordingErrors : IErrorHandler
        {
            public List<string> JobIds = new List<string>();

            public void HandleError(Exception ex, string fileName, string jobIDStr) => JobIds.Add(jobIDStr);

            public void HandleError(Exception ex, string jobIDStr = "")
            {
            }

            public void RemoveError(string jobIDStr)
            {
            }
        }

        /// <summary>
        /// A message with only a sender address, enough for the sends below to succeed.
        /// </summary>
        static Message Mail() => new Message { From = new Recipient { EmailAddress = new EmailAddress { Address = "a@example.org" } } };

        static (EmlSendHandler, CountingApp[]) Apps(int count)
        {
            // No application files are written, so the handler gets exactly the apps built here,
            // in index order.
            DataFolder.Reset("{}", 0);
            var apps = Enumerable.Range(0, count).Select(i => new CountingApp()).ToArray();
            var list = new GraphServiceList();
            list.AddRange(apps);
            return (new EmlSendHandler(list, new Logger()), apps);
        }

        [Fact]
        public void SendHandlerTakesTheAppsInTurn()
        {
            var (handler, apps) = Apps(3);
            for (int i = 0; i < 4; i++)
            {
                Assert.True(handler.SendEmailAsync(Mail()).Result);
            }
            // Four sends over three apps go to 0, 1, 2, 0, so the first app is asked twice.
            Assert.Equal(new[] { 2, 1, 1 }, apps.Select(a => a.Calls));
        }

        [Fact]
        public void SendHandlerSetsAThrottledAppAsideAndKeepsItsMail()
        {
            var (handler, apps) = Apps(3);
            apps[1].Throttled = true;
            // The sends go to app 0, app 1 (throws, false), app 2 and app 0. The fifth is app 1's
            // turn again and fails without calling it. The sixth goes to app 2, so the calls end
            // at 2, 1, 2.
            var results = Enumerable.Range(0, 6).Select(i => handler.SendEmailAsync(Mail()).Result).ToArray();
            Assert.Equal(new[] { true, false, true, true, false, true }, results);
            Assert.Equal(new[] { 2, 1, 2 }, apps.Select(a => a.Calls));
        }

        [Fact]
        public void ErrorHandlerRetriesATransientErrorFiveTimesBeforeMovingTheMail()
        {
            // The error mail needs a sender and a receiver in the config; the buffered file
            // carries the job id 42 in its name.
            DataFolder.Reset("{\"ErrorMailFrom\":\"relay@example.org\",\"ErrorMailTo\":\"admin@example.org\"}");
            File.WriteAllText(ConfigHelper.GetBuffPath("42_buff.eml"), "Subject: x\r\n\r\ny\r\n");
            var sender = new RecordingSender();
            var handler = new ErrorHandler(new Logger(), new SmtpEmailServiceConfig(), sender);
            // An outer send error wrapping a generalException code, which the test expects to be
            // retried.
            var transient = new Exception("App_0: Error sending the email", new Exception("Code: generalException"));

            // Five failures of the same job leave the file in the buffer and send nothing.
            for (int i = 0; i < 5; i++)
            {
                handler.HandleError(transient, "42_buff.eml", "JobId:<42>");
            }
            Assert.Empty(sender.Sent);
            Assert.True(File.Exists(ConfigHelper.GetBuffPath("42_buff.eml")));

            // The sixth failure sends one error mail with the mail attached as E-Mail.eml and
            // moves the file to the error folder.
            handler.HandleError(transient, "42_buff.eml", "JobId:<42>");
            Assert.Equal("E-Mail.eml", sender.Sent.Single().Attachments.Single().Name);
            Assert.True(File.Exists(Path.Combine(ConfigHelper.ERRDIR, "42_buff.eml")));
            Assert.False(File.Exists(ConfigHelper.GetBuffPath("42_buff.eml")));
        }

        [Fact]
        public void SenderKeepsTheJobIdOfAFileWithoutOneOverItsFailures()
        {
            DataFolder.Reset("{}", 0);
            // The file name has no job id before _buff and the mail has no From header, so each
            // attempt reaches the error handler.
            File.WriteAllText(ConfigHelper.GetBuffPath("brief.eml"), "To: bob@example.org\r\nSubject: ohne Absender\r\n\r\nText\r\n");
            var errors = new RecordingErrors();
            var sender = new EmlSender(new Logger(), errors, new RecordingSender());
            // SendIdle runs on a pool task while the test waits for two failures, then sets
            // StopWork.
            Task.Run(() => sender.SendIdle());
            // The probe returns "" once two errors are in and null to keep polling; NotNull means
            // they came within about 20 seconds.
            Assert.NotNull(DataFolder.WaitFor(() => errors.JobIds.Count >= 2 ? "" : null));
            sender.StopWork = true;
            // The error handler counts a file's failures by its job id.
            Assert.Equal(errors.JobIds[0], errors.JobIds[1]);
        }

        static MsgReader.Mime.Message Parse(string mime) => new MsgReader.Mime.Message(Encoding.ASCII.GetBytes(mime));

        [Fact]
        public void MessageFactoryPrefersHtmlAndTakesTheAttachments()
        {
            // A mixed mail holding an alternative part with text and HTML, and one base64
            // attachment whose content AQID is the three bytes 1, 2, 3.
            var mime = Parse("From: a@example.org\r\nTo: b@example.org\r\nCc: c@example.org\r\nSubject: S\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"m\"\r\n\r\n" +
                "--m\r\nContent-Type: multipart/alternative; boundary=\"a\"\r\n\r\n" +
                "--a\r\nContent-Type: text/plain\r\n\r\nplain\r\n--a\r\nContent-Type: text/html\r\n\r\n<b>html</b>\r\n--a--\r\n" +
                "--m\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"r.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAQID\r\n--m--\r\n");

            Message message = GraphMessageFactory.CreateGraphMessage(mime, new Logger(), "job");

            // Of the two bodies the HTML one is taken, and the Cc header becomes CcRecipients.
            Assert.Equal(BodyType.Html, message.Body.ContentType);
            Assert.Contains("<b>html</b>", message.Body.Content);
            Assert.Equal("c@example.org", message.CcRecipients.Single().EmailAddress.Address);
            var attachment = (FileAttachment)message.Attachments.Single();
            Assert.Equal("r.bin", attachment.Name);
            Assert.Equal(new byte[] { 1, 2, 3 }, attachment.ContentBytes);
            // Size is the decoded length, 3, not the four base64 characters.
            Assert.Equal(3, attachment.Size);
        }

        [Fact]
        public void MessageFactoryThrowsWhenASectionFails()
        {
            // A null MIME message makes extraction fail, and the failure comes out as a plain
            // Exception with this summary message.
            var ex = Assert.Throws<Exception>(() => GraphMessageFactory.CreateGraphMessage(null, new Logger(), "job"));
            Assert.Equal("One or more errors occurred during the extraction.", ex.Message);
        }

        [Fact]
        public void ReminderMailNamesTheDaysLeftToEveryRecipient()
        {
            // Splitting on ';' with a doubled ';' gives an empty middle entry, which the expected
            // recipients leave out.
            Message reminder = GraphMessageFactory.CreateKeyDueDateReminderMessage("relay@example.org", "a@example.org;;b@example.org".Split(';'), 10);
            Assert.Equal("<Erinnerung> SMTPviaGraphAPI-Tool: Noch 10 Tag(e).", reminder.Subject);
            Assert.Contains("in 10 Tag(en) ab", reminder.Body.Content);
            Assert.Equal(new[] { "a@example.org", "b@example.org" }, reminder.ToRecipients.Select(r => r.EmailAddress.Address));
        }

        [Fact]
        public void SendDictionaryGivesAPairOnce()
        {
            // The dictionary is static, so key 7#0 lives for the whole run; a second GetPair on it
            // returns null.
            SendDictionary.AddPair("7#0", "a@example.org", "b@example.org;");
            Assert.Equal("a@example.org", SendDictionary.GetPair("7#0").from);
            Assert.Null(SendDictionary.GetPair("7#0"));
        }

        [Fact]
        public void SubnetListMatchesByPrefix()
        {
            var list = new[] { "10.1.0.0/16", "192.168.16.0/20" };
            Assert.True(IPAddressExtensions.CheckSubnetList(IPAddress.Parse("10.1.200.3"), list));
            Assert.True(IPAddressExtensions.CheckSubnetList(IPAddress.Parse("192.168.31.255"), list));
            Assert.False(IPAddressExtensions.CheckSubnetList(IPAddress.Parse("192.168.32.1"), list));
            Assert.False(IPAddressExtensions.CheckSubnetList(IPAddress.Parse("10.2.0.1"), list));
        }
    }
}
