/*
 * A small window with a progress bar that runs while a new app registration settles.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalroTia
{
    public class WaitBar : Form
    {
        /// <summary>
        /// Ten steps of 300 ms each make the bar fill in about three seconds.
        /// </summary>
        private const int STEPS = 10;
        private const int STEPMS = 300;
        private readonly ProgressBar progressBar;

        public WaitBar()
        {
            progressBar = new ProgressBar { Name = "progressBar", Maximum = STEPS, Step = 1, Dock = DockStyle.Fill };
            Controls.Add(progressBar);
            ClientSize = new System.Drawing.Size(300, 30);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Bitte warten...";
        }

        /// <summary>
        /// Each delay is awaited, so the UI thread stays free between steps. The task ends after
        /// the last PerformStep fills the bar, and it does not close the form.
        /// </summary>
        public async Task StartWait()
        {
            for (int i = 0; i < STEPS; i++)
            {
                await Task.Delay(STEPMS);
                progressBar.PerformStep();
            }
        }
    }
}
