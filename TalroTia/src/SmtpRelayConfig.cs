/*
 * Configuration window for a local mail relay service. The constructor starts an update check in
 * the background, reads the current log, loads the saved settings into the controls and, when
 * application paths already exist, switches the Azure button to unlink mode. Port and whitelist
 * edits go straight into the shared `_config` model. The sender and recipient fields are copied in
 * only by `saveBtn_Click`, which then writes the config and restarts the Windows service. The
 * Azure button alternates between `createApp_Click` and `deleteApp_Click`, each handler swapping
 * itself out on success, so only one of them is attached at a time.
 */
using BELSAVELGraphService;
using BELSAVELLicense;
using TelsaNex;
using BELSAVELUpdateLib;
using Microsoft.VisualBasic;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalroTia
{
    public class SmtpRelayConfig : Form
    {
        /// <summary>
        /// Shared settings model: the port and whitelist handlers change it as the user edits, and
        /// only `saveBtn_Click` persists it.
        /// </summary>
        SmtpEmailServiceConfig _config;
        /// <summary>
        /// Its `ReloadLog` delegate is pointed at `LoadLog`, which moves itself onto the UI thread,
        /// so the delegate may be invoked from any thread.
        /// </summary>
        ServiceProtocol _serviceProtocol;
        /// <summary>
        /// Stays null until existing application paths are found or `createApp_Click` builds it.
        /// `deleteApp_Click` is attached only after this is assigned.
        /// </summary>
        AzureAppRegistrationService appRegistrationService;
        const string LINKBTNTXT = "Mit Azure verknüpfen";
        const string UNLINKBTNTXT = "Verknüpfung aufheben";
        /// <summary>
        /// Shown in `toTxt` while no recipient is set; `saveBtn_Click` turns it back into an empty
        /// string so it is never stored as an address.
        /// </summary>
        const string TOTXTPLACEHOLDER = "Mehrere durch ; getrennt";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.Button azureBtn;
        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.Button removeBtn;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.TextBox serverTextBox;
        private System.Windows.Forms.ListBox serverListBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox portTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabControl einstellungenTab;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lizenzToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ueberToolStripMenuItem;
        private System.Windows.Forms.RichTextBox logTxt;
        private System.Windows.Forms.Button portDownBtn;
        private System.Windows.Forms.Button portUpBtn;
        private System.Windows.Forms.Button cancleBtn;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox toTxt;
        private System.Windows.Forms.TextBox fromTxt;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;

        public SmtpRelayConfig()
        {
            InitializeComponent();

           
                versionLabel.Text = $"v{ConfigHelper.VERSION}";

            // The update check runs on a pool thread, so blocking on `.Result` stalls only that
            // thread. The version is split on dots into three integers, e.g. "2.1.5" gives 2, 1,
            // 5.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (UpdateChecker.CheckForNewVersionAsync(Convert.ToInt32(ConfigHelper.VERSION.Split('.')[0]), Convert.ToInt32(ConfigHelper.VERSION.Split('.')[1]), Convert.ToInt32(ConfigHelper.VERSION.Split('.')[2]), "SmtpRelay").Result.Item3)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Neue Version verfügbar. Möchten Sie diese herunterladen?", "Update", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            StartUpdate();
                            // The process ends right after the updater is launched, and edits not
                            // yet saved are dropped.
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure of the update check is written to the console only and never
                    // reaches the user.
                    Console.WriteLine(e.Message);
                }
            });
           

            LoadLog();

            _serviceProtocol = new ServiceProtocol();
            _serviceProtocol.ReloadLog = new ReloadLog(LoadLog);

            // If building the config throws, the error is shown and construction is tried once
            // more; a second failure escapes the form's constructor.
            try
            {
                _config = new SmtpEmailServiceConfig();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Fehler beim laden der Konfig." + ex.Message);
                _config = new SmtpEmailServiceConfig();
            }


            //Smtp Port
            portTxt.Text = _config.ConfigModel.Port.ToString();
            //ErrorMail
            fromTxt.Text = _config.ConfigModel.ErrorMailFrom;
            // An empty recipient shows the placeholder; the focus handlers below remove it on
            // entry and restore it on exit.
            toTxt.Text = string.IsNullOrEmpty(_config.ConfigModel.ErrorMailTo) ? TOTXTPLACEHOLDER : _config.ConfigModel.ErrorMailTo;
            toTxt.GotFocus += RemoveText;
            toTxt.LostFocus += AddText;

            foreach (string ip in _config.ConfigModel.ServerWhiteList)
            {
                serverListBox.Items.Add(ip);
            }

            // Creates the data directory if missing, before any application file paths inside it
            // are used.
            Directory.CreateDirectory(ConfigHelper.DIRECTORY);

            var paths = ConfigHelper.ApplicationPaths;
            // Any reported application path starts the button in unlink mode, with the click
            // handler swapped to match.
            if (paths.Length > 0)
            {
                appRegistrationService = new AzureAppRegistrationService(paths, "BELSAVEL-SmtpEmailRelayService", "organizations");
                azureBtn.Text = UNLINKBTNTXT;
                azureBtn.Click -= createApp_Click;
                azureBtn.Click += deleteApp_Click;

            }
        }

        /// <summary>
        /// Passes the product name and the three version parts as separate arguments, e.g.
        /// "SmtpRelay 2 1 5".
        /// </summary>
        private void StartUpdate()
        {
            Process p = new Process();
            p.StartInfo.FileName = Application.StartupPath + @"\ITBUpdater.exe";
            p.StartInfo.Arguments = "SmtpRelay " + ConfigHelper.VERSION.Split('.')[0] + " " + ConfigHelper.VERSION.Split('.')[1] + " " + ConfigHelper.VERSION.Split('.')[2];
            p.Start();
        }

        private void LoadLog()
        {
            // Called from other threads through the `ReloadLog` delegate, so the call is re-sent
            // to the UI thread and the current call returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(LoadLog));
                return;
            }

            // The whole log file for today's date replaces the text box contents on every reload.
            string logFile = ConfigHelper.GetLogFileName(DateTime.Now);
            try
            {
                this.logTxt.Text = File.ReadAllText(logFile);
            }
            catch (Exception ex)
            {
                // Tells a missing file apart from a file that exists but could not be read.
                this.logTxt.Text = File.Exists(logFile) ? "Fehler beim laden des Logs: " + ex.Message : "noch kein Log vorhanden.";
            }
        }

        private void UpdateLogTxt(string logEntry)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(UpdateLogTxt), logEntry);
                return;
            }

            // Appends one line stamped with the short local time, e.g. "<14:05>: text".
            this.logTxt.Text += "<" + DateTime.Now.ToShortTimeString() + ">: " + logEntry + "\n";
        }

        /// <summary>
        /// Yes means one application and Cancel aborts. No asks for a count, which is clamped to
        /// 1..10: "25" becomes 10, "0" or "-3" becomes 1. Non-numeric input, including the empty
        /// string from a cancelled InputBox, makes `Convert` throw and the handler return.
        /// </summary>
        private async void createApp_Click(object sender, EventArgs e)
        {
            int n = 0;
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Singleapplikation \t<ja> (empfohlen) \n\nMultiapplikation \t<nein>", "Singel- oder Multiapplikation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (dialogResult == DialogResult.Yes)
            {
                n = 1;
            }
            else if (dialogResult == DialogResult.Cancel)
            {
                return;
            }
            else
            {
                string input;
                //Eingabefenster
                try
                {
                    input = Interaction.InputBox("(Empfohlen: 3, Max: 10)", "Anzahl der Applikationen?", "3");
                    n = Convert.ToInt32(input);
                }
                catch (Exception)
                {
                    return;
                }
                if (n > 10)
                {
                    n = 10;
                }
                else if (n <= 0)
                {
                    n = 1;
                }
            }
            // One file per application in the data directory: `AzureApplication0.json` up to
            // `AzureApplication{n-1}.json`.
            string[] paths = new string[n];
            for (int i = 0; i < n; i++)
            {
                paths[i] = Path.Combine(ConfigHelper.DIRECTORY, string.Format("AzureApplication{0}.json", i));
            }

            appRegistrationService = new AzureAppRegistrationService(paths, "BELSAVEL-SmtpViaGraphApp", "organizations");

            // Three role permissions are added before registration; the identifiers are passed
            // through unchanged.
            appRegistrationService.AddAppAccess("Role", "b633e1c5-b582-4048-a93e-9f11b44c7e96");
            appRegistrationService.AddAppAccess("Role", "e2a3a72e-5f79-4c64-b1b1-878b674786c9");
            appRegistrationService.AddAppAccess("Role", "df021288-bdef-4463-88db-98f22de89214");

            // Starts empty, so a failed registration leaves the check below false and the button
            // unchanged.
            string[] appId = new string[0];
            try
            {
                appId = await appRegistrationService.RegisterAppinAzuerAsync(this);

                // The wait bar appears only after registration returns and closes once `StartWait`
                // completes.
                WaitBar wb = new WaitBar();
                wb.Show();
                await wb.StartWait();
                wb.Close();
            }
            catch (Exception ex)
            {
                string iEx = "";
                if (ex.InnerException != null)
                {
                    iEx = ex.InnerException.Message;
                }
                System.Windows.Forms.MessageBox.Show("Fehler beim erstellen der App: " + ex.Message + " InnerException: " + iEx + " STACKTRACE: <" + ex.StackTrace + ">");
            }

            // Success is judged solely by a non-empty first returned id.
            if (appId != null && appId.Length > 0 && !string.IsNullOrEmpty(appId[0]))
            {
                System.Windows.Forms.MessageBox.Show("Applikationen wurde erfolgreich erstellt. Bitte die Administrator Zustimmung für alle Applikationen erteilen.", "Adminzustimmung?", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // Opens one browser window per path reported by `ConfigHelper`, not per entry of
                // the local `paths` array.
                foreach (string p in ConfigHelper.ApplicationPaths)
                {
                    WindowHandler.ShowWindow(new WebBrowser(p));
                }

                azureBtn.Text = UNLINKBTNTXT;
                azureBtn.Click -= createApp_Click;
                azureBtn.Click += deleteApp_Click;
            }
        }

        /// <summary>
        /// Success is read from the first result only; on failure the button stays in unlink mode.
        /// </summary>
        private async void deleteApp_Click(object sender, EventArgs e)
        {
            var result = await appRegistrationService.DeleteAppinAzuerAsync(this);
            if (result[0])
            {
                azureBtn.Text = LINKBTNTXT;
                azureBtn.Click -= deleteApp_Click;
                azureBtn.Click += createApp_Click;
                System.Windows.Forms.MessageBox.Show("Alle Appverknüpfungen aus Azure AD entfernt.");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Die Appverknüpfungen konnten nicht gelöscht werden.");
            }
        }


        private void restartService()
        {
            // A running service is stopped and given 30 seconds to reach Stopped before `Start`; a
            // service that is not running is just started. Exceptions propagate to
            // `saveBtn_Click`.
            using (ServiceController control = new ServiceController(ConfigHelper.SERVICE_NAME))
            {
                if (control.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    control.Stop();
                    TimeSpan timeout = TimeSpan.FromSeconds(30);
                    control.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);
                }

                control.Start();
            }
        }

        private void addBtn_Click(object sender, EventArgs e)
        {
            // Empty input is ignored, but duplicates are not checked, so the same address can be
            // added twice.
            if (this.serverTextBox.Text != "")
            {
                _config.ConfigModel.ServerWhiteList.Add(this.serverTextBox.Text);
                this.serverListBox.Items.Add(this.serverTextBox.Text);
                serverTextBox.Text = "";
            }
        }

        private void removeBtn_Click(object sender, EventArgs e)
        {
            if (this.serverListBox.SelectedItem != null)
            {
                // Removes the entry from both the model and the list box so the two stay in step.
                _config.ConfigModel.ServerWhiteList.Remove((string)this.serverListBox.SelectedItem);
                this.serverListBox.Items.Remove(this.serverListBox.SelectedItem);
            }

        }

        /// <summary>
        /// Valid text is stored as the port. Otherwise the text is cut to its first digit run, e.g.
        /// "25a" becomes "25", which fires this handler again and stores 25. Text without digits
        /// becomes empty. Digits too large for a `UInt32` match themselves, so the text does not
        /// change, and the previous port is kept.
        /// </summary>
        private void portTxt_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _config.ConfigModel.Port = Convert.ToUInt32(portTxt.Text);
            }
            catch
            {
                string pattern = "[0-9]+";
                if (Regex.IsMatch(portTxt.Text, pattern))
                {
                    portTxt.Text = Regex.Match(portTxt.Text, pattern).Value;
                }
                else
                {
                    portTxt.Text = "";
                }
            }


        }

        private void lizenzToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LizenzWindow lizenz = new LizenzWindow();
            lizenz.Show();
        }

        private void ueberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow("BELSAVEL - SmtpRelay", ConfigHelper.VERSION);
            aboutWindow.Show();
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // Saving includes the service restart; the process exits afterwards even if the
            // restart reported an error.
            this.saveBtn_Click(sender, e);
            Environment.Exit(0);
        }

        private void cancleBtn_Click(object sender, EventArgs e)
        {
            // Exits without `Save`, so port and whitelist changes held in memory are lost too.
            Environment.Exit(0);
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            _config.ConfigModel.ErrorMailFrom = this.fromTxt.Text;
            _config.ConfigModel.ErrorMailTo = this.toTxt.Text == TOTXTPLACEHOLDER ? "" : this.toTxt.Text;

            // `Save` runs before the restart, so a failed restart still leaves the new settings
            // written.
            _config.Save();


            try
            {
                restartService();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Fehler: " + ex.Message);
            }
        }

        private void portUpBtn_Click(object sender, EventArgs e)
        {
            // Only the text changes here; `portTxt_TextChanged` then stores it, e.g. port 25
            // becomes "26".
            this.portTxt.Text = (Convert.ToInt32(_config.ConfigModel.Port) + 1).ToString();
        }

        private void portDownBtn_Click(object sender, EventArgs e)
        {
            this.portTxt.Text = (Convert.ToInt32(_config.ConfigModel.Port) - 1).ToString();
        }

        #region ErrorMailTo placeholder
        /// <summary>
        /// wenn Textfeld angeklickt wird, wird der Placeholder entfernt
        /// </summary>
        public void RemoveText(object sender, EventArgs e)
        {
            // Clears only the exact placeholder, so a real address is never wiped on focus.
            if (toTxt.Text == TOTXTPLACEHOLDER)
            {
                toTxt.Text = "";
            }
        }
        /// <summary>
        /// hinzufügen des Placeholders
        /// </summary>
        public void AddText(object sender, EventArgs e)
        {
            // Whitespace-only input is replaced by the placeholder, which `saveBtn_Click` then
            // saves as an empty recipient.
            if (String.IsNullOrWhiteSpace(toTxt.Text))
            {
                toTxt.Text = TOTXTPLACEHOLDER;
            }
        }
        #endregion

        private void logTxt_TextChanged(object sender, EventArgs e)
        {
            // Moves the caret to the end after every change so the newest log lines stay in view.
            logTxt.SelectionStart = logTxt.Text.Length;
            logTxt.ScrollToCaret();
        }

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout with the Azure button in link mode wired to `createApp_Click`; the
        /// constructor may switch it afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmtpRelayConfig));
            this.versionLabel = new System.Windows.Forms.Label();
            this.saveBtn = new System.Windows.Forms.Button();
            this.azureBtn = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.removeBtn = new System.Windows.Forms.Button();
            this.addBtn = new System.Windows.Forms.Button();
            this.serverTextBox = new System.Windows.Forms.TextBox();
            this.serverListBox = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.portDownBtn = new System.Windows.Forms.Button();
            this.portUpBtn = new System.Windows.Forms.Button();
            this.portTxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.einstellungenTab = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.toTxt = new System.Windows.Forms.TextBox();
            this.fromTxt = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.logTxt = new System.Windows.Forms.RichTextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lizenzToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ueberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancleBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.groupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.einstellungenTab.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(12, 532);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(41, 13);
            this.versionLabel.TabIndex = 1;
            this.versionLabel.Text = "version";
            // 
            // saveBtn
            // 
            this.saveBtn.Location = new System.Drawing.Point(300, 527);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(77, 23);
            this.saveBtn.TabIndex = 6;
            this.saveBtn.Text = "Übernehmen";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // azureBtn
            // 
            this.azureBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.azureBtn.Location = new System.Drawing.Point(9, 19);
            this.azureBtn.Name = "azureBtn";
            this.azureBtn.Size = new System.Drawing.Size(339, 66);
            this.azureBtn.TabIndex = 7;
            this.azureBtn.Text = LINKBTNTXT;
            this.azureBtn.UseVisualStyleBackColor = true;
            this.azureBtn.Click += new System.EventHandler(this.createApp_Click);
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.removeBtn);
            this.groupBox.Controls.Add(this.addBtn);
            this.groupBox.Controls.Add(this.serverTextBox);
            this.groupBox.Controls.Add(this.serverListBox);
            this.groupBox.Location = new System.Drawing.Point(9, 240);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(339, 205);
            this.groupBox.TabIndex = 8;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Whitelist ( erlaubte IP-Addressen )";
            // 
            // removeBtn
            // 
            this.removeBtn.Location = new System.Drawing.Point(250, 47);
            this.removeBtn.Name = "removeBtn";
            this.removeBtn.Size = new System.Drawing.Size(75, 23);
            this.removeBtn.TabIndex = 9;
            this.removeBtn.Text = "Entfernen";
            this.removeBtn.UseVisualStyleBackColor = true;
            this.removeBtn.Click += new System.EventHandler(this.removeBtn_Click);
            // 
            // addBtn
            // 
            this.addBtn.Location = new System.Drawing.Point(250, 16);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(75, 23);
            this.addBtn.TabIndex = 8;
            this.addBtn.Text = "Hinzufügen";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // serverTextBox
            // 
            this.serverTextBox.Location = new System.Drawing.Point(6, 19);
            this.serverTextBox.Name = "serverTextBox";
            this.serverTextBox.Size = new System.Drawing.Size(238, 20);
            this.serverTextBox.TabIndex = 7;
            // 
            // serverListBox
            // 
            this.serverListBox.FormattingEnabled = true;
            this.serverListBox.Location = new System.Drawing.Point(6, 48);
            this.serverListBox.Name = "serverListBox";
            this.serverListBox.Size = new System.Drawing.Size(238, 147);
            this.serverListBox.TabIndex = 6;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.portDownBtn);
            this.groupBox1.Controls.Add(this.portUpBtn);
            this.groupBox1.Controls.Add(this.portTxt);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(9, 91);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(339, 50);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Smtp";
            // 
            // portDownBtn
            // 
            this.portDownBtn.Location = new System.Drawing.Point(118, 19);
            this.portDownBtn.Name = "portDownBtn";
            this.portDownBtn.Size = new System.Drawing.Size(20, 20);
            this.portDownBtn.TabIndex = 13;
            this.portDownBtn.Text = "-";
            this.portDownBtn.UseVisualStyleBackColor = true;
            this.portDownBtn.Click += new System.EventHandler(this.portDownBtn_Click);
            // 
            // portUpBtn
            // 
            this.portUpBtn.Location = new System.Drawing.Point(98, 19);
            this.portUpBtn.Name = "portUpBtn";
            this.portUpBtn.Size = new System.Drawing.Size(20, 20);
            this.portUpBtn.TabIndex = 12;
            this.portUpBtn.Text = "+";
            this.portUpBtn.UseVisualStyleBackColor = true;
            this.portUpBtn.Click += new System.EventHandler(this.portUpBtn_Click);
            // 
            // portTxt
            // 
            this.portTxt.Location = new System.Drawing.Point(41, 19);
            this.portTxt.Name = "portTxt";
            this.portTxt.Size = new System.Drawing.Size(55, 20);
            this.portTxt.TabIndex = 11;
            this.portTxt.TextChanged += new System.EventHandler(this.portTxt_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Port:";
            // 
            // einstellungenTab
            // 
            this.einstellungenTab.Controls.Add(this.tabPage1);
            this.einstellungenTab.Controls.Add(this.tabPage2);
            this.einstellungenTab.Location = new System.Drawing.Point(12, 27);
            this.einstellungenTab.Name = "einstellungenTab";
            this.einstellungenTab.SelectedIndex = 0;
            this.einstellungenTab.Size = new System.Drawing.Size(366, 486);
            this.einstellungenTab.TabIndex = 10;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Controls.Add(this.azureBtn);
            this.tabPage1.Controls.Add(this.groupBox);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(358, 460);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Einstellungen";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.toTxt);
            this.groupBox2.Controls.Add(this.fromTxt);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(9, 147);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(339, 87);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Error Report";
            // 
            // toTxt
            // 
            this.toTxt.AccessibleDescription = "";
            this.toTxt.AccessibleName = "";
            this.toTxt.Location = new System.Drawing.Point(65, 52);
            this.toTxt.Name = "toTxt";
            this.toTxt.Size = new System.Drawing.Size(260, 20);
            this.toTxt.TabIndex = 7;
            // 
            // fromTxt
            // 
            this.fromTxt.Location = new System.Drawing.Point(65, 19);
            this.fromTxt.Name = "fromTxt";
            this.fromTxt.Size = new System.Drawing.Size(260, 20);
            this.fromTxt.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Empfänger:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Absender:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.logTxt);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(358, 460);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Log";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // logTxt
            // 
            this.logTxt.Location = new System.Drawing.Point(6, 6);
            this.logTxt.Name = "logTxt";
            this.logTxt.Size = new System.Drawing.Size(351, 448);
            this.logTxt.TabIndex = 0;
            this.logTxt.Text = "";
            this.logTxt.TextChanged += new System.EventHandler(this.logTxt_TextChanged);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(388, 24);
            this.menuStrip1.TabIndex = 11;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lizenzToolStripMenuItem,
            this.ueberToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Hilfe";
            // 
            // lizenzToolStripMenuItem
            // 
            this.lizenzToolStripMenuItem.Name = "lizenzToolStripMenuItem";
            this.lizenzToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.lizenzToolStripMenuItem.Text = "Lizenz";
            this.lizenzToolStripMenuItem.Click += new System.EventHandler(this.lizenzToolStripMenuItem_Click);
            // 
            // ueberToolStripMenuItem
            // 
            this.ueberToolStripMenuItem.Name = "ueberToolStripMenuItem";
            this.ueberToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.ueberToolStripMenuItem.Text = "Über SmtpRelay";
            this.ueberToolStripMenuItem.Click += new System.EventHandler(this.ueberToolStripMenuItem_Click);
            // 
            // cancleBtn
            // 
            this.cancleBtn.Location = new System.Drawing.Point(219, 527);
            this.cancleBtn.Name = "cancleBtn";
            this.cancleBtn.Size = new System.Drawing.Size(75, 23);
            this.cancleBtn.TabIndex = 12;
            this.cancleBtn.Text = "Abbrechen";
            this.cancleBtn.UseVisualStyleBackColor = true;
            this.cancleBtn.Click += new System.EventHandler(this.cancleBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.Location = new System.Drawing.Point(138, 527);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 10;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // SmtpRelayConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 560);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancleBtn);
            this.Controls.Add(this.einstellungenTab);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SmtpRelayConfig";
            this.Text = "BELSAVEL Smtp via GraphAPI Konfig";
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.einstellungenTab.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
