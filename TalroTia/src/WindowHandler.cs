/*
 * Shows a form without blocking; Show returns before the form closes.
 */
using System.Windows.Forms;

namespace TalroTia
{
    public static class WindowHandler
    {
        public static void ShowWindow(Form window)
        {
            window.Show();
        }
    }
}
