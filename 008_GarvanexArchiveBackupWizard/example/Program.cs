/*
 * Starts the archive backup wizard from the command line. It reads the StandInServer settings and
 * the connection details from the application settings, makes sure the console's configuration
 * folder exists, and connects. When a saved unfinished task belongs to the same user and server
 * and the user agrees to resume it, the session is rebuilt from the task, asking for the archive
 * password if the backup has a key file; otherwise a new session starts. The exit code is 0 when
 * the wizard ends successfully, 1 when connecting fails or the password dialog is cancelled, and 2
 * otherwise.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CentralServer;
using Garvanex.Controls;
using Garvanex.Data;
using Garvanex.Views.Passwords;
using Garvanex.Views.Wizards;

[assembly: AssemblyCompany("Garvanex")]
[assembly: AssemblyProduct("Garvanex Console")]
[assembly: AssemblyTitle("Archive backup wizard example")]

namespace Garvanex.ArchiveBackupWizard.Example
{
    /// <summary>
    /// Does the console's part for the archive backup wizard: connects to the server (the stand-in
    /// server folder: the first argument, else the ServerFolder setting), takes its domain snapshot,
    /// offers to resume a saved backup task, and shows the wizard with a session for the user and
    /// server.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // ArchiveBackupViewModel captures SynchronizationContext.Current in its constructor to
            // post reconnect handling to the UI thread, so this context has to be set before the
            // wizard is created.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var settings = ConfigurationManager.AppSettings;
            // A relative argument is resolved against the current directory, while the setting is
            // resolved against the program's folder. An absolute setting is kept as it is by
            // Path.Combine.
            StandInServer.Folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["ServerFolder"]));
            // The invariant culture parses the numbers the same way whatever the user's locale is.
            StandInServer.Latency = TimeSpan.FromMilliseconds(int.Parse(settings["LatencyMilliseconds"], CultureInfo.InvariantCulture));
            StandInServer.BytesPerSecond = long.Parse(settings["BytesPerSecond"], CultureInfo.InvariantCulture);
            var server = settings["Server"];
            var user = settings["User"];
            var password = settings["Password"];

            // The wizard keeps a saved task in the console's configuration folder.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // The company name from AssemblyCompany has its spaces replaced with underscores,
            // while the product name keeps its spaces. CreateDirectory does nothing when the
            // folder already exists.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), version.CompanyName.Replace(" ", "_"), version.ProductName));

            using (var connection = new GarvanexConnection(server))
            {
                try
                {
                    connection.Connect(user, password);
                }
                catch (Exception exception)
                {
                    DialogUtils.ShowError(exception.Message);
                    return 1;
                }
                var snapshot = connection.DataManager.Snapshot;

                ArchiveBackupSession session = null;
                var task = ArchiveBackupSession.LoadArchiveBackupTask();
                // A task saved for another user or server is ignored, and a new session starts.
                if (task != null && task.Username == user && task.Server == server &&
                    MessageBox.Show(string.Format("A backup into {0} was saved unfinished. Resume it?", task.ExportFolder), "Archive backup",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    string archivePassword;
                    if (!AskArchivePassword(task.ExportFolder, out archivePassword))
                        return 1;
                    session = new ArchiveBackupSession(snapshot, task, user, password, server, archivePassword);
                }

                var wizard = new ArchiveBackupViewModel(session ?? new ArchiveBackupSession(snapshot, user, password, server), connection);
                var result = DialogUtils.ShowDialogView(new WizardView { ViewModel = wizard }, null);
                return result.IsSuccess ? 0 : 2;
            }
        }

        /// <summary>A password-protected backup (it has the engine's key file) resumes only with its password.</summary>
        private static bool AskArchivePassword(string exportFolder, out string archivePassword)
        {
            archivePassword = null;
            var keyFile = Path.Combine(exportFolder, ArchiveBackup.ArchiveBackupSession.KeyFileName);
            // Without a key file the backup has no password, so the method returns true with a
            // null password.
            if (!System.IO.File.Exists(keyFile))
                return true;
            var viewModel = new SetPasswordDialogViewModel
            {
                Caption = "Archive password",
                Heading = "The backup is protected with a password",
                Description = { ValueT = "Hint: " + System.IO.File.ReadAllLines(keyFile).Skip(2).FirstOrDefault() },
                Pass1 = { IsApplicable = false },
                Pass2 = { IsApplicable = false },
                Hint = { IsApplicable = false },
            };
            if (!DialogUtils.ShowDialogView(new SetPasswordView { ViewModel = viewModel }, null).IsSuccess)
                return false;
            archivePassword = viewModel.ExistingPass.ValueT;
            return true;
        }
    }
}
