/*
 * Starts the Windows Forms console application after hooking exception logging at three levels:
 * every first-chance exception, unhandled exceptions on the AppDomain, and exceptions raised on
 * the UI thread. UI-thread exceptions are shown in an error dialog. Choosing Abort, or failing to
 * show that dialog, exits the application.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garvanex.Controls;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Shell;
using Ralsavel.Diagnostics;

namespace Garvanex.Console
{
    [Localizable(false)]
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Fires for every thrown exception, including ones caught later, so the trace also
            // records handled exceptions.
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceHandler;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.ThreadException += Application_ThreadException;
            // CatchException sends UI-thread exceptions to Application_ThreadException. It must be
            // set before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Trace.Write("Application is about to start");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            UiGlobals.DefaultDialogIcon = Properties.Resources.console_256x256;
            var app = new ConsoleApplication();
            app.Start(args);

            Trace.Write("Application has been stopped");
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Ralsavel.Diagnostics.Trace.Write(e.Exception);

            // Cancel is the default so that, if the dialog throws, the Abort check below does not
            // call Exit a second time.
            DialogResult res = DialogResult.Cancel;

            try
            {
                res = DialogUtils.ShowExceptionDialog(e.Exception, "Error");
            }
            catch
            {
                try
                {
                    // The fallback box's answer is ignored; the finally block exits even if this
                    // box fails too.
                    MessageBox.Show(@"Fatal Windows Forms Error", @"Fatal Windows Forms Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
                }
                finally
                {
                    Application.Exit();
                }
            }

            // Exits the program when the user clicks Abort.
            if (res == DialogResult.Abort)
            {
                Application.Exit();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Ralsavel.Diagnostics.Trace.Write("CurrentDomain_UnhandledException");
            // ExceptionObject need not be an Exception; the as cast then passes null.
            Ralsavel.Diagnostics.Trace.Write(e.ExceptionObject as Exception);
        }

        private static void FirstChanceHandler(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            Ralsavel.Diagnostics.Trace.Write(e.Exception);
        }
    }
}
