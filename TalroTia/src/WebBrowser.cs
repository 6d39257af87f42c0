/*
 * Opens the admin-consent page for the app in an application file, so an administrator can grant
 * the permissions the app asks for.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace TalroTia
{
    public class WebBrowser : Form
    {
        private readonly System.Windows.Forms.WebBrowser browser;

        public WebBrowser(string applicationPath)
        {
            JObject app = JObject.Parse(File.ReadAllText(applicationPath));
            var consentUri = new Uri($"https://login.microsoftonline.com/{app["TenantId"]}/adminconsent?client_id={app["ClientId"]}");
            browser = new System.Windows.Forms.WebBrowser { Name = "browser", Dock = DockStyle.Fill };
            Controls.Add(browser);
            ClientSize = new System.Drawing.Size(800, 600);
            Text = "Adminzustimmung - " + app["DisplayName"];
            browser.Navigate(consentUri);
        }
    }
}
