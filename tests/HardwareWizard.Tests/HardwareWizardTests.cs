/*
 * Runs the hardware-decoder wizard view model end to end on one shared STA thread that runs a
 * WinForms message loop, which Ui creates on first use. Each test body is posted there by
 * OnUiThread, steps the wizard with its commands and awaits Until, so the wizard's progress
 * updates and message boxes are handled between checks. A timer on that thread answers every
 * message box with Yes or OK. The constructor saves and deletes the live decoder configuration
 * file and its .back copy, so every test starts with no configuration, and Dispose puts both files
 * back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DirectX.Performance;
using Garvanex.Controls;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Wizards.Wizards.HardwareWizard;
using Newtonsoft.Json;
using Xunit;

namespace HardwareWizard.Tests
{
    /// <summary>
    /// The wizard as a user runs it: on a UI thread, answering its questions, against the tester
    /// stand-in (GpuAdapters.json: GPU 1 decodes, GPU 2 has no decoder). The machine's saved
    /// configuration is put aside for each test and put back after it.
    /// </summary>
    public class HardwareWizardTests : IDisposable
    {
        /// <summary>
        /// Interface ids of the two listed GPUs, in list order; GPU 1 is the default renderer and
        /// the only decode adapter in the saved test parameters.
        /// </summary>
        const string Gpu1 = "PCI\\VEN_1AB8&DEV_0001&SUBSYS_00011AB8";
        const string Gpu2 = "PCI\\VEN_1AB8&DEV_0002&SUBSYS_00021AB8";
        /// <summary>
        /// The file the wizard reads and writes; on Apply the file's earlier contents end up in
        /// ConfigFile + ".back", as the Apply test checks.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(ProgramData.GetDirectory(), "HardwareDecoderConfig.json");
        /// <summary>
        /// Holds the text of ConfigFile and of its .back copy, in that order, with null where the
        /// file did not exist; Dispose pairs the files with these slots by index.
        /// </summary>
        readonly string[] _saved;

        public HardwareWizardTests()
        {
            // Both files are read before they are deleted, because the constructor is the only
            // point where their text can be kept.
            _saved = new[] { ConfigFile, ConfigFile + ".back" }.Select(x => File.Exists(x) ? File.ReadAllText(x) : null).ToArray();
            File.Delete(ConfigFile);
            File.Delete(ConfigFile + ".back");
        }

        public void Dispose()
        {
            // A null slot means the file was absent before the test, so whatever the test wrote
            // there is deleted rather than left behind.
            var files = new[] { ConfigFile, ConfigFile + ".back" };
            for (var i = 0; i < files.Length; i++)
                if (_saved[i] == null)
                    File.Delete(files[i]);
                else
                    File.WriteAllText(files[i], _saved[i]);
        }

        [Fact]
        public void Opens_on_the_manage_page_listing_the_testers_hardware_gpus()
        {
            // The view model is built and driven on the Ui thread, so the answering timer there
            // can close its message boxes and the awaits resume on that loop.
            OnUiThread(async () =>
            {
                var wizard = new HardwareWizardViewModel();
                Assert.Equal(HardwareWizardStepKind.Manage, wizard.CurrentStep.ViewKind);
                // With no saved configuration both GPUs are Unknown and both are marked for
                // testing, and GPU 1 is picked as renderer.
                Assert.Equal(new[] { "Stand-in GPU 1 (hardware decoder)", "Stand-in GPU 2 (no video decoder)" }, wizard.GpuTable.Items.Select(x => x.Name));
                Assert.All(wizard.GpuTable.Items, x => Assert.Equal(GpuStatus.Unknown, x.Status));
                Assert.All(wizard.GpuTable.Items, x => Assert.True(x.IsTesting));
                Assert.Equal(Gpu1, wizard.RenderingDeviceId);
                Assert.Equal(new[] { Gpu1 }, wizard.RenderingDevicesInterfaceIds);
                // Everything above runs synchronously; the await only makes the body a real async
                // method.
                await Task.Yield();
            });
        }

        [Fact]
        public void Test_run_shows_progress_and_ends_passed_or_failed_with_the_log()
        {
            OnUiThread(async () =>
            {
                var wizard = new HardwareWizardViewModel();
                var texts = new System.Collections.Generic.List<string>();
                // At every list change this records the status text of each row that is Testing.
                // That way transient texts such as "Testing 50%" can still be checked after the
                // run has ended.
                wizard.GpuTable.Items.ListChanged += (s, e) => texts.AddRange(wizard.GpuTable.Items.Where(x => x.TestStatus == GpuStatus.Testing).Select(x => x.StatusText));
                await RunTest(wizard);
                Assert.Contains("Testing 50%", texts);
                // GPU 1 passes and GPU 2, which has no decoder, fails; afterwards only the passed
                // GPU decodes.
                Assert.Equal(new[] { GpuStatus.Passed, GpuStatus.Failed }, wizard.GpuTable.Items.Select(x => x.Status).ToArray());
                Assert.Equal(new[] { "Succeeded", "Failed" }, wizard.GpuTable.Items.Select(x => x.StatusText));
                Assert.True(wizard.GpuTable.Items[0].IsDecoding);
                Assert.False(wizard.GpuTable.Items[1].CanDecode);
                // The log must hold the 3840x2160 completion entry, and its last entry must be a
                // success.
                Assert.Contains(wizard.LogViewModel.Events, x => x.Text.StartsWith("Performance test for 3840x2160 resolution completed"));
                Assert.Equal(EventSeverity.Success, wizard.LogViewModel.Events.Last().Severity);
            });
        }

        [Fact]
        public void Apply_writes_the_merged_configuration_and_keeps_the_previous_file()
        {
            // The earlier configuration lists only GPU 2, able to render and with a nonzero
            // result. The wizard has to merge it with the new run instead of replacing it.
            var previous = JsonConvert.SerializeObject(new Configuration
            {
                adapterArray = { new Adapter { interfaceId = Gpu2, luidLow = 53987, name = "Compute Adapter", supported = 1, canRender = 1, result = 0x80004002 } }
            });
            File.WriteAllText(ConfigFile, previous);
            OnUiThread(async () =>
            {
                var wizard = new HardwareWizardViewModel();
                bool? closed = null;
                wizard.Closed += (s, e) => closed = e.IsSuccess;
                // With this file present only GPU 1 is marked for testing, unlike the both-marked
                // start in the opening test.
                Assert.Equal(new[] { true, false }, wizard.GpuTable.Items.Select(x => x.IsTesting));
                await RunTest(wizard);
                // Picking GPU 2 as renderer here is what turns render into 0,1 in the saved file.
                wizard.RenderingDeviceId = Gpu2;
                wizard.ApplyCommand.Execute(null);
                Assert.True(closed);
            });
            // These checks run on the test thread after OnUiThread has returned; the earlier file
            // must be copied to .back unchanged.
            Assert.Equal(previous, File.ReadAllText(ConfigFile + ".back"));
            var saved = JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(ConfigFile));
            // The adapters come out in GPU order: GPU 1 decodes and carries the two performance
            // results of the run. GPU 2 renders and keeps the result it had in the earlier file.
            Assert.Equal(new[] { Gpu1, Gpu2 }, saved.adapterArray.Select(x => x.interfaceId));
            Assert.Equal(new uint[] { 1, 0 }, saved.adapterArray.Select(x => x.decode));
            Assert.Equal(new uint[] { 0, 1 }, saved.adapterArray.Select(x => x.render));
            Assert.Equal(2, saved.adapterArray[0].performanceArray.Count);
            Assert.Equal(0x80004002, saved.adapterArray[1].result);
            Assert.Equal(new[] { Gpu1 }, saved.testParameters.decodeAdapterInterfaceIdArray);
        }

        [Fact]
        public void Cancel_asks_and_interrupts_the_test_leaving_the_configuration()
        {
            OnUiThread(async () =>
            {
                var wizard = new HardwareWizardViewModel();
                // The first Next opens the test page and the second starts the run; the answering
                // timer confirms the warning box.
                wizard.NextCommand.Execute(null);
                wizard.NextCommand.Execute(null);
                // Waits until GPU 1 has reported progress, so the cancel lands in the middle of
                // its test.
                await Until(() => wizard.GpuTable.Items[0].TestStatus == GpuStatus.Testing && wizard.GpuTable.Items[0].TestProgress > 0);
                // The confirmation question is answered Yes by the timer on the Ui thread.
                wizard.CancelCommand.Execute(null);
                await Until(() => !wizard.IsTesting);
                // A cancelled run returns to Manage, marks GPU 1 Cancelled and records no result:
                // every Status stays Unknown and no 3840x2160 entry is logged.
                Assert.Equal(HardwareWizardStepKind.Manage, wizard.CurrentStep.ViewKind);
                Assert.Equal(GpuStatus.Cancelled, wizard.GpuTable.Items[0].TestStatus);
                Assert.All(wizard.GpuTable.Items, x => Assert.Equal(GpuStatus.Unknown, x.Status));
                Assert.DoesNotContain(wizard.LogViewModel.Events, x => x.Text.Contains("3840x2160"));
            });
        }

        /// <summary>Next to the test page, Next to run it (OK to the warning), until it is over.</summary>
        static async Task RunTest(HardwareWizardViewModel wizard)
        {
            wizard.NextCommand.Execute(null);
            Assert.Equal(HardwareWizardStepKind.Test, wizard.CurrentStep.ViewKind);
            wizard.NextCommand.Execute(null);
            // Awaiting lets the Ui loop carry on with the test's progress and the answering timer
            // between checks.
            await Until(() => !wizard.IsTesting);
            Assert.Equal(HardwareWizardStepKind.Manage, wizard.CurrentStep.ViewKind);
        }

        static async Task Until(Func<bool> condition)
        {
            // Polls every 50 ms for up to 60 s and fails with "timed out" after that. Because each
            // Task.Delay is awaited, the UI thread is never blocked while it waits.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                await Task.Delay(50);
            }
        }

        /// <summary>One UI thread with a message loop for all tests; it answers every message box with OK or Yes.</summary>
        static readonly Lazy<Control> Ui = new Lazy<Control>(() =>
        {
            // This lets the factory block until the thread has created the marshalling control and
            // its handle.
            var control = new TaskCompletionSource<Control>();
            var thread = new Thread(() =>
            {
                // Awaits in the test bodies resume on this thread through the WinForms context
                // installed here.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // Every 100 ms the timer clicks Yes, or OK if there is no Yes, on each open
                // message form. If a form has neither button, First throws.
                var answer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
                answer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.OfType<DialogUtils.MessageForm>().ToList())
                        ((Button)(form.Controls.Find("Yes", true).FirstOrDefault() ?? form.Controls.Find("OK", true).First())).PerformClick();
                };
                // CreateControl forces the handle to be made on this thread, so a BeginInvoke from
                // any other thread runs here.
                var marshal = new Control();
                marshal.CreateControl();
                control.SetResult(marshal);
                // The loop runs without a form and never returns; IsBackground lets the test
                // process exit all the same.
                Application.Run();
            }) { IsBackground = true };
            // WinForms controls and dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The first caller of Ui.Value waits here until the handle exists.
            return control.Task.Result;
        });

        /// <summary>Runs the body on the UI thread and waits for it.</summary>
        static void OnUiThread(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>();
            // BeginInvoke queues the body on the Ui thread, and the continuation reports its
            // outcome through done.
            Ui.Value.BeginInvoke(new Action(() => body().ContinueWith(t =>
            {
                // Passing the first inner exception makes the body's own assertion failure the
                // reason the test fails.
                if (t.IsFaulted)
                    done.SetException(t.Exception.InnerException);
                else
                    done.SetResult(true);
            })));
            // Waits at most 120 s, so a stuck body fails the test instead of hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(120)));
        }
    }
}
