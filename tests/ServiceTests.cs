/*
 * End-to-end tests of the SMTP service. Each test starts it through OnDebug on a fresh data folder
 * whose config sets the port, the client whitelist and the addresses for error reports. It then
 * talks to the service over TCP with SmtpTalk and polls the log, the send and error folders and
 * the outbox for what the service produced. Each test uses its own port, and the service is
 * stopped on leaving its using block. The last test runs the installer's Uninstall on WindowHost's
 * UI thread and answers its message boxes from a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TelsaNex;
using ValbeLix;
using Xunit;

namespace Tests
{
    /// <summary>The service as Program builds it, started the way OnDebug starts it.</summary>
    [Collection("data folder")]
    public class ServiceTests
    {
        /// <summary>
        /// The class lists IDisposable itself, so the interface maps to the public Dispose below,
        /// which hides the inherited one; the using blocks call that method.
        /// </summary>
        class RunningService : SmtpEmailService, IDisposable
        {
            public static RunningService Start(int port, string whitelist, string errorFrom = "", string errorTo = "")
            {
                // Doubled braces give literal JSON braces. The whitelist holds one entry, either
                // an address or a subnet.
                DataFolder.Reset($"{{\"Port\":{port},\"ServerWhiteList\":[\"{whitelist}\"],\"ErrorMailFrom\":\"{errorFrom}\",\"ErrorMailTo\":\"{errorTo}\"}}");
                var service = new RunningService();
                service.OnDebug();
                return service;
            }

            public new void Dispose()
            {
                OnStop();
                // Waits half a second after OnStop before the test goes on.
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void RelaysAMailFromSmtpToTheGraphApp()
        {
            // The port is still taken when the service starts: it listens once the port is free.
            var taken = new TcpListener(IPAddress.Any, 2601);
            // Holding the port first makes the service's first bind fail. The test waits for that
            // error in today's log, and only then frees the port.
            taken.Start();
            using (RunningService.Start(2601, "127.0.0.1"))
            {
                Assert.NotNull(DataFolder.WaitFor(() => File.ReadAllText(ConfigHelper.GetLogFileName(DateTime.Now)).Contains("ERROR initializing TCP") ? "" : null));
                taken.Stop();
                // The service's start is expected to leave SSL 3 out of the process-wide
                // protocols.
                Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
                using (var smtp = new SmtpTalk(2601))
                {
                    Assert.StartsWith("220", smtp.Greeting);
                    Assert.Equal("250 OK", smtp.Send("EHLO client"));
                    Assert.Equal("250 OK", smtp.Send("MAIL FROM:<mallory@example.org>"));
                    Assert.Equal("250 OK", smtp.Send("RCPT TO:<dave@example.org>"));
                    // RSET drops the envelope of mallory and dave. Below, the sender is alice and
                    // Bcc holds only carol.
                    Assert.Equal("250 OK", smtp.Send("RSET"));
                    Assert.Equal("250 OK", smtp.Send("MAIL FROM:<alice@example.org>"));
                    Assert.Equal("250 OK", smtp.Send("RCPT TO:<bob@example.org>"));
                    Assert.Equal("250 OK", smtp.Send("RCPT TO:<carol@example.org>"));
                    Assert.StartsWith("354", smtp.Send("DATA"));
                    // The line ..NET is dot-stuffed, and the lone . ends DATA once Send adds its
                    // CRLF. The stored body has the extra dot removed and no CRLF before the
                    // terminator.
                    Assert.Equal("250 OK", smtp.Send("From: Alice <alice@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: Quartalszahlen\r\n\r\nAnbei die Zahlen.\r\n..NET folgt.\r\n."));
                    Assert.Equal("221 Bye", smtp.Send("QUIT"));
                }

                string sent = DataFolder.WaitForOutbox("Quartalszahlen");
                Assert.NotNull(sent);
                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(sent);
                // app-0 is the one application file that Reset wrote.
                Assert.Equal("app-0", (string)json.ClientId);
                Assert.Equal("alice@example.org", (string)json.Message.From.EmailAddress.Address);
                // bob, named in the To header, is in ToRecipients; carol was only an envelope
                // recipient and turns up as the sole Bcc.
                Assert.Equal("bob@example.org", (string)json.Message.ToRecipients[0].EmailAddress.Address);
                Assert.Equal("carol@example.org", (string)((IEnumerable<dynamic>)json.Message.BccRecipients).Single().EmailAddress.Address);
                Assert.Equal("Anbei die Zahlen.\r\n.NET folgt.", (string)json.Message.Body.Content);
                // The probe gives an empty array once the send folder is empty and null while
                // files remain.
                Assert.Empty(DataFolder.WaitFor(() => Directory.GetFiles(ConfigHelper.SENDDIR).Length == 0 ? new string[0] : null));
                Assert.Contains("Email forwarded. From: alice@example.org", File.ReadAllText(ConfigHelper.GetLogFileName(DateTime.Now)));
            }
        }

        [Fact]
        public void AdmitsOnlyWhitelistedClients()
        {
            using (RunningService.Start(2602, "10.0.0.0/8"))
            {
                // Clients that are gone before their answer: the next one is still answered.
                for (int i = 0; i < 3; i++)
                {
                    TcpClient gone = SmtpTalk.Connect(2602);
                    // Linger on with zero seconds makes Close reset the connection at once, so the
                    // service finds the peer gone when it answers.
                    gone.LingerState = new LingerOption(true, 0);
                    gone.Close();
                }
                using (var smtp = new SmtpTalk(2602))
                {
                    Assert.Equal("221 IP is not whitelisted", smtp.Greeting);
                }
            }
            using (RunningService.Start(2603, "127.0.0.0/8"))
            using (var smtp = new SmtpTalk(2603))
            {
                Assert.StartsWith("220", smtp.Greeting);
                // A command the service does not know gets 550.
                Assert.Equal("550 unknown command.", smtp.Send("HELP"));
            }
        }

        [Fact]
        public void MovesAMailThatCannotBeForwardedToErrAndReportsIt()
        {
            using (RunningService.Start(2604, "127.0.0.1", "relay@example.org", "admin@example.org"))
            {
                // A buffered file named with job id 4711 and without a From header, put straight
                // into the send folder.
                File.WriteAllText(Path.Combine(ConfigHelper.SENDDIR, "4711_buff.eml"), "To: bob@example.org\r\nSubject: ohne Absender\r\n\r\nText\r\n");

                // The report names the missing sender, carries the mail as E-Mail.eml and goes to
                // ErrorMailTo.
                string report = DataFolder.WaitForOutbox("<Fehler>", "No sender available", "E-Mail.eml");
                Assert.NotNull(report);
                Assert.Contains("admin@example.org", report);
                // The report goes out before the file is moved.
                Assert.NotNull(DataFolder.WaitFor(() => File.Exists(Path.Combine(ConfigHelper.ERRDIR, "4711_buff.eml")) ? "" : null));
                Assert.False(File.Exists(Path.Combine(ConfigHelper.SENDDIR, "4711_buff.eml")));

                // An empty envelope sender passes the relay's checks; Graph refuses to send on behalf of nobody.
                using (var smtp = new SmtpTalk(2604))
                {
                    smtp.Send("EHLO client");
                    // An empty reverse path is accepted with 250, like any other sender.
                    Assert.Equal("250 OK", smtp.Send("MAIL FROM:<>"));
                    smtp.Send("RCPT TO:<bob@example.org>");
                    smtp.Send("DATA");
                    Assert.Equal("250 OK", smtp.Send("To: bob@example.org\r\nSubject: leerer Absender\r\n\r\nText\r\n."));
                    smtp.Send("QUIT");
                }
                // The mail received over SMTP ends in the error folder under a name ending in
                // #0_buff.eml; SingleOrDefault gives null until it is there.
                Assert.NotNull(DataFolder.WaitForOutbox("<Fehler>", "no sender address", "E-Mail.eml"));
                Assert.NotNull(DataFolder.WaitFor(() => Directory.GetFiles(ConfigHelper.ERRDIR, "*#0_buff.eml").SingleOrDefault()));
                // Every outbox file was sent from ErrorMailFrom, so only reports went out and none
                // of the relayed mails.
                Assert.All(Directory.GetFiles(DataFolder.Outbox), f => Assert.Equal("relay@example.org",
                    (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(f))["Message"]["From"]["EmailAddress"]["Address"]));
            }
            // Stopping the service is no error to report.
            Thread.Sleep(1000);
            // Two files, the two reports; stopping the service added none.
            Assert.Equal(2, Directory.GetFiles(DataFolder.Outbox).Length);
        }

        /// <summary>Runs Uninstall as installutil does; returns the texts of the boxes it showed.</summary>
        static List<string> Uninstall()
        {
            // Answered is static and grows over the run, so only the entries after the count taken
            // here belong to this call.
            int before = WindowHost.Answered.Count;
            WindowHost.OnUiThread(() =>
            {
                // A WinForms timer ticks only on a thread that pumps messages. Running Uninstall
                // on the same UI thread lets its modal boxes pump them, so each untitled box gets
                // OK while Uninstall waits on it.
                using (WindowHost.AnswerOn("", "OK", untilStopped: true))
                {
                    new ProjectInstaller().Uninstall(new Hashtable());
                }
            });
            return WindowHost.Answered.Skip(before).ToList();
        }

        [Fact]
        public void UninstallRemovesTheAppsAndTheDataButKeepsThemForAnUpdate()
        {
            // AppRemover.exe and what it loads, as the window's setup puts them into INSTALLDIR.
            string installDir = ConfigHelper.INSTALLDIR;
            // root is the parent of INSTALLDIR, cut at its last backslash; it is deleted
            // afterwards only if this test created it.
            string root = installDir.Substring(0, installDir.LastIndexOf('\\'));
            bool madeRoot = !Directory.Exists(root);
            // Only files not already in INSTALLDIR are copied, and only those are deleted in the
            // finally block.
            var copied = new[] { "AppRemover.exe", "Stubs.dll", "TelsaNex.dll", "Newtonsoft.Json.dll" }
                .Where(f => !File.Exists(Path.Combine(installDir, f))).ToList();
            Directory.CreateDirectory(installDir);
            copied.ForEach(f => File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(installDir, f)));
            try
            {
                // Without a service manager the stop fails with a box; a missing AppRemover would add another.
                DataFolder.Reset("{}", applications: 2);
                // Assert.All also passes on an empty list, so this checks that every box shown is
                // the uninstall error, not that one appeared. With two application files,
                // Uninstall removes the whole data folder.
                Assert.All(Uninstall(), box => Assert.StartsWith("Fehler beim versuch Service zu deinstallieren.", box));
                Assert.False(Directory.Exists(ConfigHelper.DIRECTORY));

                DataFolder.Reset("{}");
                // With the .update marker, Uninstall removes the marker and keeps the single
                // application file Reset wrote and the send folder.
                File.Create(ConfigHelper.DIRECTORY + "\\.update").Close();
                Uninstall();
                Assert.False(File.Exists(ConfigHelper.DIRECTORY + "\\.update"));
                Assert.Single(ConfigHelper.ApplicationPaths);
                Assert.True(Directory.Exists(ConfigHelper.SENDDIR));
            }
            finally
            {
                if (madeRoot)
                {
                    Directory.Delete(root, true);
                }
                else
                {
                    copied.ForEach(f => File.Delete(Path.Combine(installDir, f)));
                }
            }
        }
    }
}
