/*
 * Drives the relay's settings window through WindowHost and checks what its controls show and what
 * they write back. Each in-process test starts from Open, which resets the data folder to the
 * Config JSON, writes a one-line log for today and builds a new window. Answers to dialogs are set
 * up before the click that raises them, and results are read from controls, the saved config or
 * the app file list. The last two tests run the window in a process of its own and judge it by
 * exit code and by the files it leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BELSAVELLicense;
using TalroTia;
using TelsaNex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xunit collection never run in parallel, so the shared data folder and config
    /// file are not touched by two tests at once.
    /// </summary>
    [Collection("data folder")]
    public class WindowTests
    {
        /// <summary>
        /// Seed config with a port, an address and a CIDR range in the whitelist, and a sender; it
        /// has no ErrorMailTo, which the save test expects back as an empty string.
        /// </summary>
        const string Config = "{\"Port\":2525,\"ServerWhiteList\":[\"127.0.0.1\",\"10.0.0.0/8\"],\"ErrorMailFrom\":\"relay@example.org\"}";
        /// <summary>
        /// Computed once when the class loads, so every test writes and follows the same dated log
        /// file.
        /// </summary>
        static readonly string Log = ConfigHelper.GetLogFileName(DateTime.Now);

        static WindowHost Open()
        {
            // The window is built only after the reset, because its constructor is expected to
            // show the seeded values.
            DataFolder.Reset(Config, 0);
            // The version label and the log box in the first test are checked against this line.
            File.WriteAllText(Log, "<09:00>: Starting BELSAVEL - SmtpEmailService v2.0.27\n");
            return new WindowHost();
        }

        /// <summary>
        /// Read through Get so the list box is read on the window's thread; its items are plain
        /// strings, so the cast holds.
        /// </summary>
        static string[] Whitelist(WindowHost window) => window.Get(() => window.Find<ListBox>("serverListBox").Items.Cast<string>().ToArray());

        [Fact]
        public void OpensWithTheSettingsAndFollowsTheLog()
        {
            using (var window = Open())
            {
                Assert.NotNull(window.Get(() => window.Form.Icon));
                Assert.Equal("v2.0.27", window.Find<Label>("versionLabel").Text);
                Assert.Equal("2525", window.Find<TextBox>("portTxt").Text);
                Assert.Equal("relay@example.org", window.Find<TextBox>("fromTxt").Text);
                Assert.Equal("Mehrere durch ; getrennt", window.Find<TextBox>("toTxt").Text);
                Assert.Equal(new[] { "127.0.0.1", "10.0.0.0/8" }, Whitelist(window));
                Assert.Contains("Starting BELSAVEL", window.Find<RichTextBox>("logTxt").Text);

                File.AppendAllText(Log, "<09:01>: Server listening...\n");
                // WaitUntil returns whether the condition came true, so a log box that picks up
                // the appended line with a delay still passes.
                Assert.True(window.WaitUntil(() => window.Find<RichTextBox>("logTxt").Text.Contains("Server listening")));
            }
        }

        [Fact]
        public void EditsTheWhitelistAndPortAndSavesThem()
        {
            using (var window = Open())
            {
                // Clicked while the server box is empty; the whitelist assertion below shows this
                // adds nothing.
                window.Click("addBtn");
                window.Do(() => window.Find<TextBox>("serverTextBox").Text = "192.168.0.0/16");
                window.Click("addBtn");
                window.Do(() => window.Find<ListBox>("serverListBox").SelectedItem = "127.0.0.1");
                window.Click("removeBtn");
                Assert.Equal(new[] { "10.0.0.0/8", "192.168.0.0/16" }, Whitelist(window));

                window.Click("portUpBtn");
                window.Click("portUpBtn");
                window.Click("portDownBtn");
                // Two ups and one down from 2525 give 2526.
                Assert.Equal("2526", window.Find<TextBox>("portTxt").Text);

                window.Answer("", "OK");
                window.Click("saveBtn");
                // A fresh config object reads back what saving put on disk.
                var saved = new SmtpEmailServiceConfig().ConfigModel;
                Assert.Equal(2526u, saved.Port);
                Assert.Equal(new[] { "10.0.0.0/8", "192.168.0.0/16" }, saved.ServerWhiteList);
                Assert.Equal("relay@example.org", saved.ErrorMailFrom);
                // The recipient box still held only its placeholder, so the saved value is empty,
                // not the placeholder text.
                Assert.Equal("", saved.ErrorMailTo);
                // The most recent answered dialog is expected to start with "Fehler: " even though
                // the values were written.
                Assert.StartsWith("Fehler: ", WindowHost.Answered.Last());
            }
        }

        [Fact]
        public void PortBoxDropsWhatIsNotADigit()
        {
            using (var window = Open())
            {
                var port = window.Find<TextBox>("portTxt");
                // "2526x" becomes 2526, so single non-digits are dropped rather than the whole
                // text rejected; "abc" leaves nothing.
                window.Do(() => port.Text = "2526x");
                Assert.Equal("2526", port.Text);
                window.Do(() => port.Text = "abc");
                Assert.Equal("", port.Text);
                // From the cleared box, up goes on from the last port.
                window.Click("portUpBtn");
                // The last valid port was 2526, so one step up gives 2527.
                Assert.Equal("2527", port.Text);
            }
        }

        [Fact]
        public void RecipientPlaceholderGoesOnFocusAndComesBackWhenEmpty()
        {
            using (var window = Open())
            {
                var to = window.Find<TextBox>("toTxt");
                // Focusing the box clears the placeholder; moving focus to fromTxt while it is
                // still empty brings the placeholder back.
                window.Do(() => to.Focus());
                Assert.True(window.WaitUntil(() => to.Text == ""));
                window.Do(() => window.Find<TextBox>("fromTxt").Focus());
                Assert.True(window.WaitUntil(() => to.Text == "Mehrere durch ; getrennt"));
            }
        }

        /// <summary>
        /// Tests count these entries as the number of Azure apps made.
        /// </summary>
        static string[] AppFiles() => ConfigHelper.ApplicationPaths;

        /// <summary>Links to Azure with the answer to the first question and the number typed in, if asked.</summary>
        static void Link(WindowHost window, string answer, string count = null)
        {
            // "Yes" takes the single-app path; only "No" leads to the count question, whose typed
            // text is the third argument.
            window.Answer("Singel- oder Multiapplikation", answer);
            if (count != null)
            {
                window.Answer("Anzahl der Applikationen?", "OK", count);
            }
            window.Answer("Adminzustimmung?", "OK");
            window.Click("azureBtn");
        }

        [Fact]
        public void LinksToAzureAndUnlinksAgain()
        {
            using (var window = Open())
            {
                Link(window, "Yes");
                // Checked right after the click, while linking is still running; the bar is
                // expected gone once the button text changes.
                Assert.Contains(WindowHost.OpenForms(), f => f is WaitBar);
                Assert.True(window.WaitUntil(() => window.Find<Button>("azureBtn").Text == "Verknüpfung aufheben"));
                Assert.Single(AppFiles());
                // Exactly one browser window is expected, and it is closed before the host is
                // disposed.
                Assert.Single(WindowHost.OpenForms(), f => f is TalroTia.WebBrowser);
                Assert.DoesNotContain(WindowHost.OpenForms(), f => f is WaitBar);
                window.CloseAll(f => f is TalroTia.WebBrowser);
            }
            // A new window without Open or a reset shows that the link persists across windows.
            using (var window = new WindowHost())
            {
                Assert.Equal("Verknüpfung aufheben", window.Find<Button>("azureBtn").Text);
                window.Answer("", "OK");
                window.Click("azureBtn");
                // Confirming the unlink removes every app entry and restores the button text.
                Assert.Empty(AppFiles());
                Assert.Equal("Mit Azure verknüpfen", window.Find<Button>("azureBtn").Text);
            }
        }

        /// <summary>
        /// The typed count is kept within one to ten: "0" gives 1 app and "12" gives 10.
        /// </summary>
        [Theory]
        [InlineData("3", 3)]
        [InlineData("0", 1)]
        [InlineData("12", 10)]
        public void MakesAsManyAppsAsAskedForWithinOneToTen(string typed, int made)
        {
            using (var window = Open())
            {
                Link(window, "No", typed);
                Assert.True(window.WaitUntil(() => window.Find<Button>("azureBtn").Text == "Verknüpfung aufheben"));
                Assert.Equal(made, AppFiles().Length);
                window.CloseAll(f => f is TalroTia.WebBrowser);
            }
        }

        [Fact]
        public void CancelMakesNoApp()
        {
            using (var window = Open())
            {
                // Cancelling the first question ends the flow with no app made and the button
                // unchanged.
                window.Answer("Singel- oder Multiapplikation", "Cancel");
                window.Click("azureBtn");
                Assert.Empty(AppFiles());
                Assert.Equal("Mit Azure verknüpfen", window.Find<Button>("azureBtn").Text);
            }
        }

        [Fact]
        public void HelpMenuOpensTheLicenceAndAboutWindows()
        {
            using (var window = Open())
            {
                window.Do(() =>
                {
                    // The help menu is the first item of menuStrip1; both clicks run inside Do, so
                    // the windows open on the UI thread.
                    var help = (ToolStripMenuItem)window.Find<MenuStrip>("menuStrip1").Items[0];
                    help.DropDownItems["lizenzToolStripMenuItem"].PerformClick();
                    help.DropDownItems["ueberToolStripMenuItem"].PerformClick();
                });
                Assert.Contains(WindowHost.OpenForms(), f => f is LizenzWindow);
                Form about = WindowHost.OpenForms().OfType<AboutWindow>().Single();
                Assert.Equal("BELSAVEL - SmtpRelay\nVersion 2.0.27", about.Controls[0].Text);
                window.CloseAll(f => f is LizenzWindow || f is AboutWindow);
            }
        }

        /// <summary>Runs the window in a process of its own (see WindowDriver) and returns its exit code, or -1 when it did not end.</summary>
        static int RunWindow(string arguments)
        {
            // The base directory is the working directory, so Tests.exe is found next to the test
            // build.
            var start = new ProcessStartInfo("mono", "Tests.exe " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(start))
            {
                // After 60 seconds a hung window is killed and reported as -1, so the assertion
                // fails instead of the run hanging.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    return -1;
                }
                return process.ExitCode;
            }
        }

        [Fact]
        public void OkSavesAndExitsAndCancelExitsWithoutSaving()
        {
            DataFolder.Reset(Config, 0);
            // Cancel must leave the config text identical to the seed.
            Assert.Equal(0, RunWindow("cancleBtn"));
            Assert.Equal(Config, File.ReadAllText(ConfigHelper.CONFIG));

            // The arguments after okBtn match the Answer("", "OK") used in process; OK then saves
            // ErrorMailTo as empty.
            Assert.Equal(0, RunWindow("okBtn \"\" OK"));
            Assert.Contains("\"ErrorMailTo\":\"\"", File.ReadAllText(ConfigHelper.CONFIG));
        }

        [Fact]
        public void OffersANewerVersionAndStartsTheUpdater()
        {
            DataFolder.Reset(Config, 0);
            // Names 2.0.28, newer than the 2.0.27 in the log, so the window offers an update.
            string newest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateChecker.txt");
            string updaterLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ITBUpdater.log");
            File.WriteAllText(newest, "SmtpRelay 2.0.28\n");
            // Deleted first so WaitFor sees only the report from this run.
            File.Delete(updaterLog);
            try
            {
                // Environment.Exit from the update task now and then makes Mono abort in its own
                // shutdown (exit code 134), after the updater has started; so that code counts as well.
                Assert.Contains(RunWindow("- Update Yes"), new[] { 0, 134 });
                // Waits until the updater log exists and returns its text.
                string report = DataFolder.WaitFor(() => File.Exists(updaterLog) ? File.ReadAllText(updaterLog) : null);
                Assert.Contains("update of SmtpRelay from version 2.0.27", report);
            }
            finally
            {
                // Removed in finally so a failed assertion does not leave the newer version file
                // to trigger update offers in later runs.
                File.Delete(newest);
                File.Delete(updaterLog);
            }
        }
    }
}
