/*
 * Drives LicenseActivationWizardViewModel from the test thread, which doubles as its UI thread
 * through a WinForms synchronization context. Tests switch steps with commands and check step
 * kinds, command states and failure texts. WaitFor polls while pumping messages, so background
 * work and page swaps can finish. Dialogs the wizard shows are handled by Answer, whose timer
 * hands each new visible form to a callback once. Every activation path ends refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Garvanex.Controls;
using Garvanex.Wizards.ActivationWizard;
using Garvanex.Wizards.ActivationWizard.Views;
using Garvanex.Wizards.Properties;
using Xunit;

namespace LicenseWizard.Tests
{
    /// <summary>
    /// The licence activation wizard as its dialog drives it, against the licence server stand-in,
    /// which refuses everything. Needs an X display (DISPLAY).
    /// </summary>
    public class LicenseActivationWizardTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets a fresh wizard.
        /// </summary>
        private readonly LicenseActivationWizardViewModel _wizard;

        public LicenseActivationWizardTests()
        {
            // The wizard's background work continues on the UI thread's context; the test thread is that thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The wizard is built after the context is set, so its background work has the UI
            // context to continue on.
            _wizard = new LicenseActivationWizardViewModel();
        }

        public void Dispose()
        {
            // Clears the context so it does not leak onto later work on this thread.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        [Fact]
        public void OpensOnStartActivationWithOnlineActivationAndNoLicense()
        {
            using (var view = new LicenseActivationWizardView { ViewModel = _wizard })
            {
                Assert.Equal(ActivationWizardStepViewKind.StartActivation, _wizard.StepKind);
                Assert.Equal(ActivationType.ActivateOnline, _wizard.ActivationType);
                // Controls walks the view's whole tree, so pages nested in containers are found.
                var page = Assert.IsType<StartActivationView>(Controls(view).OfType<StartActivationView>().Single());
                Assert.Contains(Controls(page).OfType<Label>(), x => x.Text == "Edition: " + Resources.License_NoLicesne);
                Assert.Contains(Controls(page).OfType<RadioButton>(), x => x.Checked && x.Text.Contains("online"));

                // The dialog view swaps the page for the one the new step's View attribute names.
                _wizard.NextCommand.Execute(null);
                // The page swap arrives through the message loop, which WaitFor pumps.
                WaitFor(() => Controls(view).OfType<ActivateOnlineEditView>().Any());
                Assert.Empty(Controls(view).OfType<StartActivationView>());
            }
        }

        [Fact]
        public void OnlineKeyThatIsNoGuidShowsTheValidationMessage()
        {
            var raised = 0;
            _wizard.ValidationErrorRaised += (s, e) => raised++;
            // Next from the start page, with online chosen by default, leads to the online key
            // page.
            _wizard.NextCommand.Execute(null);
            _wizard.LicenseKey = "1234-not-a-key";

            // A key that is not a GUID raises the validation event once, sets Error and leaves the
            // step unchanged.
            _wizard.ActivateCommand.Execute(null);

            Assert.Equal(1, raised);
            Assert.Equal(Resources.LicenseActivationWizardViewModel_ValidationRule_Message, _wizard.Error);
            Assert.Equal(ActivationWizardStepViewKind.ActivateOnlineEdit, _wizard.StepKind);
        }

        [Fact]
        public void OnlineGuidKeyIsRefusedAndTheFailedPageShowsTheReason()
        {
            var key = Guid.NewGuid();
            _wizard.NextCommand.Execute(null);
            // The surrounding spaces do not stop the key being accepted, and the refusal quotes it
            // in upper case.
            _wizard.LicenseKey = " " + key + " ";

            _wizard.ActivateCommand.Execute(null);

            Assert.Equal(ActivationWizardStepViewKind.ActivateOnlineActivating, _wizard.StepKind);
            // Cancel stays disabled while activation is running.
            Assert.False(_wizard.CancelCommand.CanExecute(null));
            WaitFor(() => _wizard.StepKind == ActivationWizardStepViewKind.ActivateOnlineFailed);
            Assert.StartsWith("The license key could not be activated: The license server refused", _wizard.FailureReason);
            Assert.Contains(key.ToString().ToUpperInvariant(), _wizard.FailureReason);
            // The online failure page is step 4.
            Assert.Equal(4, _wizard.Step);
        }

        [Fact]
        public void OfflineSavesTheSystemFileAndRefusesTheSelectedLicenseFile()
        {
            // A unique temp name avoids collisions between runs; the file is deleted in finally.
            var file = Path.Combine(Path.GetTempPath(), "license-wizard-test-" + Guid.NewGuid() + ".bin");
            try
            {
                _wizard.ActivationType = ActivationType.ActivateOffline;
                _wizard.NextCommand.Execute(null);
                Assert.Equal(ActivationWizardStepViewKind.ActivateOfflineEdit, _wizard.StepKind);

                // The save dialog gets the file name typed in and Save pressed.
                using (Answer(form => Type(form, Resources.LicenseActivationWizardViewModel_SaveSystemData_DefaultFileName, file, "Save")))
                {
                    // The file is written in the background, so the wait goes on until it exists
                    // and the command is enabled again.
                    _wizard.GenerateSystemActivationFileCommand.Execute(null);
                    WaitFor(() => File.Exists(file) && _wizard.GenerateSystemActivationFileCommand.CanExecute(null));
                }
                // The system file records the machine name as MachineName=.
                Assert.Contains("MachineName=" + Environment.MachineName, File.ReadAllText(file));
                Assert.Equal(ActivationWizardStepViewKind.ActivateOfflineEdit, _wizard.StepKind);

                // The open dialog picks that file; the stand-in reads no license file, so the error shows.
                string error = null;
                using (Answer(form =>
                {
                    // The error box is told apart from the open dialog by its caption; it is
                    // recorded and closed.
                    if (form.Text == Garvanex.Properties.Resources.Dialog_Caption_Error)
                    {
                        error = form.Text;
                        form.Close();
                        return;
                    }
                    // In the open dialog the name box starts empty.
                    Type(form, "", file, "Open");
                }))
                {
                    // The open dialog is modal; its own loop keeps the Answer timer ticking inside
                    // this call.
                    _wizard.SelectLicenseFileCommand.Execute(null);
                }
                Assert.NotNull(error);
                // After the refusal no path is kept and Activate stays disabled.
                Assert.Null(_wizard.LicenseFilePath);
                Assert.False(_wizard.ActivateCommand.CanExecute(null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RequestFormGatesActivateAndTheRequestIsRefused()
        {
            _wizard.ActivationType = ActivationType.RequestFreeFullHd;
            _wizard.NextCommand.Execute(null);
            Assert.Equal(ActivationWizardStepViewKind.RequestFreeFullHdEdit, _wizard.StepKind);
            // Activate stays disabled until the form has a name and a well-formed email.
            Assert.False(_wizard.ActivateCommand.CanExecute(null));

            _wizard.RequestFormViewModel.Name = "Ann Tester";
            // An address with no dot in its domain is rejected.
            _wizard.RequestFormViewModel.Email = "ann@example";
            Assert.False(_wizard.ActivateCommand.CanExecute(null));
            _wizard.RequestFormViewModel.Email = "ann@example.com";
            Assert.True(_wizard.ActivateCommand.CanExecute(null));
            // A name of only whitespace counts as empty.
            _wizard.RequestFormViewModel.Name = " ";
            Assert.False(_wizard.ActivateCommand.CanExecute(null));
            _wizard.RequestFormViewModel.Name = "Ann Tester";

            _wizard.ActivateCommand.Execute(null);

            Assert.Equal(ActivationWizardStepViewKind.RequestFreeFullHdActivating, _wizard.StepKind);
            WaitFor(() => _wizard.StepKind == ActivationWizardStepViewKind.RequestFreeFullHdFailed);
            // The refusal text quotes the requester's name and email.
            Assert.Equal("The license request failed: The license server refused the free Full HD license request of Ann Tester <ann@example.com>: it accepts no license on this machine.", _wizard.FailureReason);
        }

        [Fact]
        public void CancelRestoresTheFirstStep()
        {
            _wizard.NextCommand.Execute(null);
            _wizard.LicenseKey = Guid.NewGuid().ToString();
            _wizard.ActivateCommand.Execute(null);
            WaitFor(() => _wizard.StepKind == ActivationWizardStepViewKind.ActivateOnlineFailed);

            // Cancelling from the failed page resets to step 1 and the default online activation.
            _wizard.CancelCommand.Execute(null);

            Assert.Equal(ActivationWizardStepViewKind.StartActivation, _wizard.StepKind);
            Assert.Equal(1, _wizard.Step);
            Assert.Equal(ActivationType.ActivateOnline, _wizard.ActivationType);
        }

        [Fact]
        public void ExitClosesTheDialogAndQuickSetupOnlyWhenVisible()
        {
            // Quick setup is disabled unless IsStartQuickSetupWizardVisible is set.
            Assert.False(_wizard.StartQuickSetupWizard.CanExecute(null));
            var view = new LicenseActivationWizardView { ViewModel = _wizard };
            // The callback clicks Exit in the shown dialog, so the dialog returns without success.
            using (Answer(form => Controls(form).OfType<Button>().First(x => x.Text == "Exit").PerformClick()))
            {
                var result = DialogUtils.ShowDialogView(view, null);
                Assert.False(result.IsSuccess);
            }

            var wizard = new LicenseActivationWizardViewModel { IsStartQuickSetupWizardVisible = true };
            var closed = false;
            wizard.Closed += (s, e) => closed = true;
            // UpdateState refreshes the command states after the flag has been set.
            wizard.UpdateState();
            Assert.True(wizard.StartQuickSetupWizard.CanExecute(null));
            // No console sits beside the tests: the start fails quietly and the wizard closes all the same.
            wizard.StartQuickSetupWizard.Execute(null);
            Assert.True(closed);
        }

        [Fact]
        public void TheLicenseServerRefusalStaysInForce()
        {
            // GetTempFileName creates an empty file, which serves as the selected license file.
            var license = Path.GetTempFileName();
            try
            {
                // Every field is filled in, so each activation type can get past its checks and
                // reach the refusal.
                foreach (var type in new[] { ActivationType.ActivateOnline, ActivationType.ActivateOffline, ActivationType.RequestTrial })
                {
                    var wizard = new LicenseActivationWizardViewModel { ActivationType = type };
                    wizard.NextCommand.Execute(null);
                    wizard.LicenseKey = Guid.Empty.ToString();
                    wizard.LicenseFilePath = license;
                    wizard.RequestFormViewModel.Name = "Ann Tester";
                    wizard.RequestFormViewModel.Email = "ann@example.com";
                    wizard.UpdateState();

                    wizard.ActivateCommand.Execute(null);

                    // Each type has its own failed step, and all of their names end in "Failed".
                    WaitFor(() => wizard.StepKind.ToString().EndsWith("Failed"));
                    Assert.Contains("refused", wizard.FailureReason);
                    // After a refusal the wizard holds no license details.
                    Assert.Null(wizard.LicenseDetails);
                }
            }
            finally
            {
                File.Delete(license);
            }
        }

        /// <summary>
        /// Yields every descendant depth first, each parent before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        /// <summary>While it is not disposed, every new modal form (dialog, message box) is handed to answer once.</summary>
        private static IDisposable Answer(Action<Form> answer)
        {
            // Forms already open when Answer is called are never handed to the callback.
            var known = Application.OpenForms.Cast<Form>().ToList();
            // A WinForms timer ticks only while this thread pumps messages, as in WaitFor's
            // DoEvents or a modal dialog's loop.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Only new visible forms are taken. Each is added to known before the callback
                // runs, so a form is answered once even if the callback opens another.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x.Visible && !known.Contains(x)).ToList())
                {
                    known.Add(form);
                    answer(form);
                }
            };
            timer.Start();
            // Disposing the returned timer stops the answering.
            return timer;
        }

        /// <summary>Types the text into the file dialog's name box (the one showing shown) and presses the button.</summary>
        private static void Type(Form dialog, string shown, string text, string button)
        {
            // The name box is found by the text it currently shows; First throws if no box
            // matches.
            Controls(dialog).OfType<ComboBox>().First(x => x.Text == shown).Text = text;
            // Button texts are compared with the & mnemonic marks removed.
            Controls(dialog).OfType<Button>().First(x => x.Text.Replace("&", "") == button).PerformClick();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Waits up to 10 s. DoEvents lets posted continuations and the Answer timer run
            // between the 10 ms sleeps.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
