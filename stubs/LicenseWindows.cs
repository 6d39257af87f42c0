/*
 * Stand-in for BELSAVELLicense's windows: a plain licence window and an about window that shows
 * the name and version it is given.
 */
using System.Windows.Forms;

namespace BELSAVELLicense
{
    public class LizenzWindow : Form
    {
        public LizenzWindow()
        {
            Text = "Lizenz";
            Controls.Add(new Label { Name = "licenceLabel", Text = "Lizenz", Dock = DockStyle.Fill });
        }
    }

    public class AboutWindow : Form
    {
        public AboutWindow(string name, string version)
        {
            Text = "Über " + name;
            Controls.Add(new Label { Name = "aboutLabel", Text = $"{name}\nVersion {version}", Dock = DockStyle.Fill });
        }
    }
}
