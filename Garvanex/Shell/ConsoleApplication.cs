using System.Drawing;
using System.Windows.Forms;

namespace Garvanex.Shell
{
    /// <summary>The console: its main window and the message loop that runs until it closes.</summary>
    public class ConsoleApplication
    {
        public Form MainWindow { get; private set; }

        public void Start(string[] args)
        {
            MainWindow = new Form
            {
                Text = UiGlobals.ToUi("[ProductName] Console"),
                Icon = UiGlobals.DefaultDialogIcon,
                StartPosition = FormStartPosition.CenterScreen,
                Size = new Size(1024, 768),
            };
            Application.Run(MainWindow);
        }
    }
}
