/*
 * Runs the console application on its own STA thread, as Windows Forms needs, waits for the main
 * window to show, then closes it on that thread and checks that Start returns within 20 seconds.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Garvanex.Shell;
using Xunit;

namespace Console.Tests
{
    public class ConsoleApplicationTests
    {
        [Fact]
        public void Start_OpensTheMainWindow_AndReturnsOnceItIsClosed()
        {
            var app = new ConsoleApplication();
            var ui = new Thread(() => app.Start(new string[0]));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            var deadline = DateTime.UtcNow.AddSeconds(20);
            // MainWindow may still be null just after the thread starts, hence the null check.
            while (!(app.MainWindow?.Visible ?? false) && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            Assert.True(app.MainWindow.Visible);
            Assert.True(ui.IsAlive);
            Assert.Equal("Garvanex Console", app.MainWindow.Text);

            // Invoke runs Close on the thread that owns the window.
            app.MainWindow.Invoke(new Action(app.MainWindow.Close));
            Assert.True(ui.Join(TimeSpan.FromSeconds(20)));
        }
    }
}
