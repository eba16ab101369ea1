/*
 * Drives a GPU configuration wizard. It fills a grid of adapters from a configuration manager and
 * lets the user choose which adapters decode and which device renders. It can run a decoding test
 * and writes the result to a JSON file under ProgramData. Which steps are shown depends on whether
 * the process runs as administrator; a non-elevated session can only relaunch itself elevated. A
 * test runs ExecuteTestGpuCommand, then CloseClient, then Test on a background task, and the
 * handler events are posted back to the UI thread. ApplySelection must copy the grid into the
 * manager before any change check.
 */
using Garvanex;
using Garvanex.Controls;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Extensions;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Properties;
using Garvanex.Views;
using Garvanex.Views.Wizards;
using DirectX.Performance;
using Ralsavel;
using Ralsavel.Diagnostics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Trace = Ralsavel.Diagnostics.Trace;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public class HardwareWizardViewModel : WizardViewModelBase
    {
        #region Fields

        /// <summary>
        /// Loaded by Initialize when present. ExecuteApplyCommand copies the existing file to the
        /// same name plus ".back", overwriting any earlier backup, before saving.
        /// </summary>
        private static readonly string ConfigFilename = Path.Combine(ProgramData.GetDirectory(), "HardwareDecoderConfig.json");

        /// <summary>
        /// Every step the wizard knows, keyed by kind. The constructor copies only a subset into
        /// _steps, chosen by elevation.
        /// </summary>
        private readonly Dictionary<HardwareWizardStepKind, WizardStep> _allSteps;
        private readonly ConfigurationManager _configurationManager;
        /// <summary>
        /// Read once in the constructor. An unelevated session stays that way until the process is
        /// relaunched through ElevateCommand.
        /// </summary>
        private readonly bool _elevated;
        private readonly string _helpFileName;
        /// <summary>
        /// True while the log window is open, so ShowLogCommand cannot open a second one.
        /// </summary>
        private bool _isLogShown;

        /// <summary>
        /// Passed to dialogs shown during a test so they can be dismissed through the test's
        /// cancellation. Test replaces it with its linked token.
        /// </summary>
        private CancellationToken _messageCancellationToken;
        /// <summary>
        /// Executable path of the client closed for a test. It is set only when that process was
        /// seen to have exited, and the Closed handler restarts it from this path.
        /// </summary>
        private string _monitorPath;
        private string _renderingDeviceId;
        /// <summary>
        /// Non-null only while ExecuteTestGpuCommand runs; its finally block disposes it and sets
        /// it back to null.
        /// </summary>
        private CancellationTokenSource _testCancellationTokenSource;

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: the table and commands must exist before the step delegates use them,
        /// and Initialize fills the rows only after the step list is chosen.
        /// </summary>
        public HardwareWizardViewModel()
        {
            _allSteps = new Dictionary<HardwareWizardStepKind, WizardStep>();
            _configurationManager = new ConfigurationManager();

            LogViewModel = new LogViewModel();

            CreateHelpCommand();

            _elevated = IsAdministrator();

            _configurationManager.Initialize();
            GpuTable = new GpuTable();
            RenderingDevicesInterfaceIds = new BindingList<string>();
            // Any row change, including ResetBindings, re-evaluates the command states through
            // Update.
            GpuTable.Items.ListChanged += (sender, e) => Update();

            CommandViewModel.SetCommand(this, x => x.ApplyCommand, new HardCommand(ExecuteApplyCommand, CanExecuteApplyCommand));
            CommandViewModel.SetCommand(this, x => x.ElevateCommand, new HardCommand(ExecuteElevateCommand, CanExecuteElevateCommand));
            CommandViewModel.SetCommand(this, x => x.TestGpuCommand, new HardCommand(ExecuteTestGpuCommand, CanExecuteTestGpuCommand));
            CommandViewModel.SetCommand(this, x => x.ShowLogCommand, new HardCommand(ExecuteShowLogCommand, CanExecuteShowLogCommand));

            Caption = UiGlobals.ToUi("[ProductNameMonitor] GPU Configuration Wizard");

            // All steps
            _allSteps.Add(HardwareWizardStepKind.View, new WizardStep
            {
                ViewKind = HardwareWizardStepKind.View,
                Commands = Commands.Next | Commands.Ok
            });

            // Next is only possible when elevated. Cancel runs OnCancel, which asks for
            // confirmation only when the selection differs from the stored configuration.
            _allSteps.Add(HardwareWizardStepKind.Manage, new WizardStep
            {
                ViewKind = HardwareWizardStepKind.Manage,
                CanExecuteNextStepDelegate = () => _elevated,
                CanExecuteCancelDelegate = () => true,
                OnCancel = () => OnCancel(CancellationToken.None),
                Commands = Commands.Next | Commands.Cancel
            });

            // Next is enabled only when at least one row is marked for testing.
            _allSteps.Add(HardwareWizardStepKind.Test, new WizardStep
            {
                ViewKind = HardwareWizardStepKind.Test,
                CanExecuteCancelDelegate = () => true,
                CancelDelegate = ExecutePreviousCommand,
                CanExecuteNextStepDelegate = () => GpuTable.Items.Any(x => x.IsTesting),
                Commands = Commands.Next | Commands.Cancel
            });

            // Entering this step starts the test through EnterDelegate, so leaving and re-entering
            // it starts a new run.
            _allSteps.Add(HardwareWizardStepKind.TestProgress, new WizardStep
            {
                ViewKind = HardwareWizardStepKind.TestProgress,
                CanExecuteCancelDelegate = () => true,
                CancelDelegate = async () =>
                {
                    // Confirmation is asked only while a test is running; answering anything but
                    // Yes keeps it running. The dialog is bound to the test's token, so it closes
                    // when the test ends.
                    if (IsTesting)
                    {
                        if (!await Helpers.ToAsync(() => DialogUtils.ShowConfirmation(
                            Properties.Resources.HardwareWizardViewModel_InterruptTest_Question,
                            Properties.Resources.HardwareWizardViewModel_InterruptTest_Info, Resources.Dialog_Caption_Confirmation,
                            MessageBoxIcon.Question, token: _messageCancellationToken) == DialogResult.Yes))
                            return;
                    }
                    // Does nothing when no test is running.
                    CancelTest();
                },
                EnterDelegate = x => ExecuteTestGpuCommand(),
                Commands = Commands.Cancel
            });


            StepError += ArchiveBackupViewModel_StepError;
            CreateNavigationCommands(Commands.Next | Commands.Previous | Commands.Cancel | Commands.Ok);

            // Unelevated sessions get only the View step (Next and Ok). Elevated sessions go
            // through Manage, then Test, then TestProgress.
            if (!_elevated)
                _steps.Add(_allSteps[HardwareWizardStepKind.View]);
            else
            {
                _steps.Add(_allSteps[HardwareWizardStepKind.Manage]);
                _steps.Add(_allSteps[HardwareWizardStepKind.Test]);
                _steps.Add(_allSteps[HardwareWizardStepKind.TestProgress]);
            }

            // The help PDF is looked for next to the executing assembly. When it is missing,
            // _helpFileName stays null and CanExecuteHelpCommand disables help.
            var fileName = Path.Combine(ReflectionHelpers.GetDirectoryName(Assembly.GetExecutingAssembly()), UiGlobals.ToUi("[ProductName] GPU decoding setup.pdf"));
            _helpFileName = File.Exists(fileName) ? fileName : null;

            Initialize();
            Start();

            // On close, a client that was shut down for a test is started again.
            Closed += HardwareWizardViewModel_Closed;
        }

        #endregion

        #region Properties

        public ICommand ApplyCommand { get; private set; }
        public ICommand ElevateCommand { get; private set; }
        public GpuTable GpuTable { get; private set; }

        /// <summary>
        /// Computed from the log's events each time it is read, and not raised as a change
        /// notification.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public bool HasLog
        {
            get
            {
                return LogViewModel.Events.Any();
            }
        }
        
        [NotifyPropertyChanged(false)]
        public bool IsTesting { get; private set; }
        public LogViewModel LogViewModel { get; private set; }

        [NotifyPropertyChanged(false)]
        public string RenderingDeviceId
        {
            get { return _renderingDeviceId; }
            set
            {
                // The body runs only when SetField reports a new value. It then marks exactly the
                // row whose Id equals the new id as the rendering device and clears the flag on
                // the others.
                if (SetField(ref _renderingDeviceId, value))
                {
                    foreach (var item in GpuTable.Items)
                    {
                        item.IsRenderingDevice = item.Id == _renderingDeviceId;
                    }
                    // Forces the grid to redraw every row, since only the flag on each item
                    // changed.
                    GpuTable.Items.ResetBindings();
                    Update();
                }
            }
        }

        public BindingList<string> RenderingDevicesInterfaceIds { get; private set; }
        public ICommand ShowLogCommand { get; private set; }
        public ICommand TestGpuCommand { get; private set; }
        #endregion

        #region Public methods
        public string GetGpuName(string interfaceId)
        {
            return _configurationManager.GetGpuName(interfaceId);
        }

        protected override bool CanExecuteHelpCommand()
        {
            return _helpFileName != null;
        }

        /// <summary>
        /// Failure to open the PDF is swallowed, so help never throws into the UI.
        /// </summary>
        protected override void ExecuteHelpCommand()
        {
            try
            {
                Process.Start(_helpFileName);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// While testing, a refusal keeps the window open and the test running; acceptance cancels
        /// the test. Otherwise the window stays open only when the user declines to discard changed
        /// settings.
        /// </summary>
        protected override void OnRequestClose(ClosingEventArgs e)
        {
            if (IsTesting)
            {
                if (!OnCancel(_messageCancellationToken))
                {
                    e.Cancel = true;
                    return;
                }

                CancelTest();
            }
            else
            {
                if (!OnCancel(CancellationToken.None))
                {
                    e.Cancel = true;
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Pushes the rendering choice and each row's decode flag into the manager, then
        /// normalizes. It must run before GetIsChanged so the comparison sees what is currently on
        /// screen.
        /// </summary>
        private void ApplySelection()
        {
            _configurationManager.RenderingInterfaceId = RenderingDeviceId;
            foreach (var item in GpuTable.Items)
            {
                _configurationManager.SetDecode(item.Id, item.IsDecoding);
            }

            _configurationManager.NormalizeConfig();
        }

        private void ArchiveBackupViewModel_StepError(object sender, StepErrorEventArgs e)
        {
        }

        /// <summary>
        /// Cancelling the source reaches Test through its token; ExecuteTestGpuCommand's finally
        /// block then resets the state.
        /// </summary>
        private void CancelTest()
        {
            if (!IsTesting)
                return;

            _testCancellationTokenSource?.Cancel();
        }

        private bool CanExecuteApplyCommand()
        {
            return true;
        }

        private bool CanExecuteElevateCommand()
        {
            return !_elevated;
        }

        private bool CanExecuteShowLogCommand()
        {
            return !_isLogShown;
        }

        private bool CanExecuteTestGpuCommand()
        {
            return _elevated && !IsTesting;
        }

        /// <summary>
        /// Asks the client to close for 3 seconds, then loops until it exits or the user decides.
        /// Abort returns false and the test is skipped. Ignore returns true, so the test proceeds
        /// with the client still running. Retry allows another 3 seconds. A cancelled token makes
        /// the Task.Run await throw OperationCanceledException, which the caller catches.
        /// </summary>
        private async Task<bool> CloseClient(Process process, CancellationToken cancellationToken)
        {
            await Task.Run(() => CloseClientMainWindow(process, new TimeSpan(0, 0, 3), cancellationToken), cancellationToken);
            while (true)
            {
                if (process.HasExited)
                    return true;
                var result = DialogUtils.ShowMessageBox(Resources.Dialog_Caption_Error, Properties.Resources.HardwareWizardViewModel_CloseClientManuallyWarning.ToUi(), messageBoxButtons: MessageBoxButtons.AbortRetryIgnore, messageBoxIcon: MessageBoxIcon.Error, defaultButton: MessageBoxDefaultButton.Button1, token: cancellationToken);
                switch (result)
                {
                    case DialogResult.Abort:
                        return false;
                    case DialogResult.Ignore:
                        return true;
                    default:
                        if (process.HasExited)
                            return true;
                        else
                            await Task.Run(() => CloseClientMainWindow(process, new TimeSpan(0, 0, 3), cancellationToken), cancellationToken);

                        break;
                }
            }
        }

        /// <summary>
        /// Calls CloseMainWindow every 50 ms until the process exits or the timeout passes, so a 3
        /// second timeout allows about 60 attempts. Cancellation ends the loop; any other exception
        /// is ignored and polling continues.
        /// </summary>
        private void CloseClientMainWindow(Process process, TimeSpan timeOut, CancellationToken cancellationToken)
        {
            var stopWatch = Stopwatch.StartNew();
            while (!process.HasExited && (stopWatch.Elapsed < timeOut))
            {
                try
                {
                    process.CloseMainWindow();
                    cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(50);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Writes the file and closes with true only when the applied selection differs from the
        /// loaded configuration. Otherwise it closes with false and leaves the file untouched.
        /// </summary>
        private void ExecuteApplyCommand()
        {
            ApplySelection();
            if (_configurationManager.GetIsChanged())
            {
                if (File.Exists(ConfigFilename))
                    File.Copy(ConfigFilename, ConfigFilename + ".back", true);
                _configurationManager.Save(ConfigFilename);
                Close(true);
            }
            else
            {
                Close(false);
            }
        }

        /// <summary>
        /// The "runas" verb with UseShellExecute makes Windows show the elevation prompt. If the
        /// user declines, Start throws and the caller's catch keeps this instance open.
        /// </summary>
        private static void ExecuteAsAdmin(string fileName)
        {
            var proc = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    UseShellExecute = true,
                    Verb = "runas"
                }
            };

            proc.Start();
        }

        private void ExecuteElevateCommand()
        {
            try
            {
                // Exit is reached only if the elevated copy started, so a declined prompt leaves
                // the wizard as it was.
                ExecuteAsAdmin(Application.ExecutablePath);
                Application.Exit();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The log window is not modal. Its Closed handler clears the flag and calls Update so
        /// ShowLogCommand is enabled again.
        /// </summary>
        private void ExecuteShowLogCommand()
        {
            var form = new LogView
            {
                ViewModel = LogViewModel
            }.CreateDialog();

            _isLogShown = true;
            
            form.Closed += (s, e) =>
            {
                _isLogShown = false;
                Update();
            };

            form.Show(FormWindowState.Normal);
        }

        private async void ExecuteTestGpuCommand()
        {
            // The token is stored for dialogs first, so every prompt in this run closes when the
            // test is cancelled.
            _testCancellationTokenSource = new CancellationTokenSource();
            _messageCancellationToken = _testCancellationTokenSource.Token;

            try
            {
                // Set before any dialog, so CanExecuteTestGpuCommand blocks a second run and
                // OnRequestClose takes its testing path.
                IsTesting = true;
                Update();

                // Rows show as queued while the warning is open. If the user cancels here, the
                // finally block's UpdateItems restores their statuses.
                SetQueued();
                if (DialogUtils.ShowMessageBox(Resources.Dialog_Caption_Warning, Properties.Resources.HardwareWizardViewModel_BeforeStartTestWarning.ToUi(), messageBoxButtons: MessageBoxButtons.OKCancel, messageBoxIcon: MessageBoxIcon.Warning, defaultButton: MessageBoxDefaultButton.Button1, token: _testCancellationTokenSource.Token) != DialogResult.OK)
                    return;

                // The client's file name is read before it is closed, because MainModule cannot be
                // read once the process is gone. A failed read just leaves the path null.
                var process = GetClientProcess();
                if (process != null)
                {
                    try
                    {
                        string fileName;

                        try
                        {
                            fileName = process.Get(c => c.MainModule).Get(c => c.FileName);
                        }
                        catch (Exception)
                        {
                            fileName = null;
                        }

                        if (DialogUtils.ShowMessageBox(Resources.Dialog_Caption_Warning, Properties.Resources.HardwareWizardViewModel_CloseClientWarning.ToUi(), messageBoxButtons: MessageBoxButtons.OKCancel, messageBoxIcon: MessageBoxIcon.Warning, defaultButton: MessageBoxDefaultButton.Button1, token: _testCancellationTokenSource.Token) != DialogResult.OK)
                            return;

                        // The path is recorded whenever the client exited, even when the user then
                        // chose Abort and the test is skipped.
                        var check = await CloseClient(process, _testCancellationTokenSource.Token);
                        if (fileName != null && process.HasExited)
                            _monitorPath = fileName;

                        if (!check)
                            return;
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                try
                {
                    System.Diagnostics.Trace.Write("0:AdapterData");
                    System.Diagnostics.Trace.Write(JsonConvert.SerializeObject(_configurationManager.AdapterData));
                    var testedConfiguraion = await Test(_testCancellationTokenSource.Token);
                    System.Diagnostics.Trace.Write("1:Tested Configuration");
                    System.Diagnostics.Trace.Write(JsonConvert.SerializeObject(testedConfiguraion));
                    // Results of cancelled adapters are dropped first, then non-decoding ones. The
                    // manager merges only when at least one adapter is left.
                    foreach (var item in GpuTable.Items)
                    {
                        if (item.TestStatus == GpuStatus.Cancelled)
                            testedConfiguraion.RemoveAdapter(item.Id);
                    }

                    testedConfiguraion.RemoveNonDecodingAdapters();

                    if (testedConfiguraion.adapterArray.Any())
                        _configurationManager.Merge(testedConfiguraion);
                    System.Diagnostics.Trace.Write("2:Final Configuration");
                    System.Diagnostics.Trace.Write(JsonConvert.SerializeObject(_configurationManager.Configuration));
                }
                catch (OperationCanceledException)
                {
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns after the dialogs.
                // UpdateItems refreshes the rows, Start goes back to the first step, and Update
                // refreshes the commands.
                _testCancellationTokenSource.Dispose();
                _testCancellationTokenSource = null;

                IsTesting = false;
                UpdateItems();
                Start();
                Update();
            }
        }

        /// <summary>
        /// Returns the first process whose name equals "VMSMonitor". An error while listing
        /// processes is treated as no client running.
        /// </summary>
        private Process GetClientProcess()
        {
            try
            {
                return Process.GetProcesses().FirstOrDefault(p => p.ProcessName == "VMSMonitor");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing unless a test closed the client and its path was captured.
        /// </summary>
        private void HardwareWizardViewModel_Closed(object sender, ClosedEventArgs e)
        {
            if (_monitorPath == null)
                return;

            try
            {
                Process.Start(new ProcessStartInfo(_monitorPath));
            }
            catch
            {
                // ignored
            }
        }

        private void Initialize()
        {
            #region Debug

            // Uses the saved file when present, otherwise initializes the manager again from
            // scratch.
            if (File.Exists(ConfigFilename))
            {
                var result = _configurationManager.Load(ConfigFilename);
                Trace.Write("Load {0} = {1}", ConfigFilename, result);
            }
            else
                _configurationManager.Initialize();

            Trace.Write("AdapterData");
            Trace.Write(JsonConvert.SerializeObject(_configurationManager.AdapterData));

            Trace.Write("Configuration");
            Trace.Write(JsonConvert.SerializeObject(_configurationManager.Configuration));

            Trace.Write("RenderingDeviceId={0}", _configurationManager.RenderingInterfaceId);
            Trace.Write("DefaultAdapterInterfaceId={0}", _configurationManager.GetDefaultAdapterInterfaceId());

            #endregion

            // One row per adapter. IsNew is true when the manager has no entry for the adapter,
            // and a test is requested when the stored status is Unknown.
            foreach (var gpuAdapterData in _configurationManager.AdapterData)
            {
                var adapter = _configurationManager.GetAdapter(gpuAdapterData);

                var item = new GpuTableItem
                {
                    Id = gpuAdapterData.interfaceId,
                    Name = gpuAdapterData.driverName,
                    IsNew = adapter == null,
                    IsDecodingRequested = adapter.Get(c => c.GetDecode()),
                    IsTestRequested = adapter.Get(c => c.GetStatus()) == GpuStatus.Unknown,
                    Status = adapter.Get(c => c.GetStatus()),
                    CanDecode = adapter.Get(c => c.GetCanDecode()),
                    CanRender = adapter.Get(c => c.GetCanRender()),
                };

                GpuTable.Items.Add(item);
            }

            UpdateItems();
            // The saved rendering id wins; otherwise the default adapter is used. Assigning
            // through the property marks the matching row.
            RenderingDeviceId = _configurationManager.RenderingInterfaceId ?? _configurationManager.GetDefaultAdapterInterfaceId();

            #region Debug

            Trace.Write("UI RenderingDeviceId={0}:{1}", RenderingDeviceId, GetGpuName(RenderingDeviceId));

            #endregion
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the Administrators role. Under UAC
        /// this is false in a non-elevated process even for an admin user.
        /// </summary>
        private static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Returns true when closing or leaving may go ahead: at once when nothing changed,
        /// otherwise only if the user answers Yes.
        /// </summary>
        private bool OnCancel(CancellationToken cancellationToken)
        {
            ApplySelection();
            if (!_configurationManager.GetIsChanged())
                return true;
            return DialogUtils.ShowConfirmation(Properties.Resources.HardwareWizardViewModel_Exit_Question, Properties.Resources.HardwareWizardViewModel_Exit_Info, Resources.Dialog_Caption_Confirmation, MessageBoxIcon.Question, token: cancellationToken) == DialogResult.Yes;
        }

        /// <summary>
        /// Rows marked for testing get progress 0 and TestQueued. Every other row goes back to its
        /// last known Status with empty text. Test later picks the ids to test by the TestQueued
        /// status.
        /// </summary>
        private void SetQueued()
        {
            foreach (var item in GpuTable.Items)
            {
                if (item.IsTesting)
                {
                    item.TestProgress = 0;
                    item.TestStatus = GpuStatus.TestQueued;
                    item.StatusText = GpuStatus.TestQueued.FormatWith(UiGlobals.FormaterCollection.EnumDisplayNameFormatter);
                }
                else
                {
                    item.TestProgress = 0;
                    item.TestStatus = item.Status;
                    item.StatusText = "";
                }

                item.Update();
            }

        }

        /// <summary>
        /// Returns the Configuration given to TestHandler. The linked source is cancelled in the
        /// finally block, which dismisses any dialog still bound to _messageCancellationToken once
        /// the test ends.
        /// </summary>
        private async Task<Configuration> Test(CancellationToken cancellationToken)
        {
            var configuration = new Configuration();

            using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                try
                {
                    _messageCancellationToken = cancellationTokenSource.Token;

                    LogViewModel.Clear();


                    // Captured on the UI thread before any await, so that handler events raised on
                    // the worker thread can be posted back to it.
                    var context = SynchronizationContext.Current;

                    var configurationHandler = new TestHandler(configuration);
                    SetQueued();

                    // Only rows that SetQueued just marked are tested; these ids and the rendering
                    // device form the parameters.
                    var decodingIds = GpuTable.Items.Where(x => x.TestStatus == GpuStatus.TestQueued).Select(x => x.Id).ToArray();
                    
                    var testParameters = ConfigurationManager.GetParameters(decodingIds, RenderingDeviceId);

                    configurationHandler.LineLogged += (s, e) => context.Post(() => LogViewModel.AddLine(e.Text, e.Severity));
                    configurationHandler.AdapterTestProgress += (s, e) => context.Post(() =>
                    {
                        // Events for adapters that are not in the decode list, or for rows that no
                        // longer exist, are ignored. After cancellation, progress no longer
                        // changes the rows.
                        if (!testParameters.decodeAdapterInterfaceIdArray.Contains(e.Id))
                            return;

                        var item = GpuTable.Items.FirstOrDefault(x => x.Id == e.Id);

                        if (item == null)
                            return;

                        if (cancellationToken.IsCancellationRequested)
                            return;

                        item.TestStatus = GpuStatus.Testing;
                        item.TestProgress = e.Progress;
                        item.StatusText = string.Format(Properties.Resources.HardwareWizardViewModel_Test_Testing_Format, e.Progress);
                        item.Update();
                    });

                    configurationHandler.AdapterTestCompleted += (s, e) => context.Post(() =>
                    {
                        if (!testParameters.decodeAdapterInterfaceIdArray.Contains(e.Adapter.interfaceId))
                            return;

                        var item = GpuTable.Items.FirstOrDefault(x => x.Id == e.Adapter.interfaceId);

                        if (item == null)
                            return;

                        // After cancellation a completed adapter is marked Cancelled, and its old
                        // Status and IsTestRequested are kept. Otherwise the result becomes the
                        // row's Status and the test request is cleared.
                        item.TestStatus = cancellationToken.IsCancellationRequested ? GpuStatus.Cancelled : e.Adapter.GetStatus();

                        if (item.TestStatus != GpuStatus.Cancelled)
                        {
                            item.Status = item.TestStatus;
                            item.IsTestRequested = false;
                        }

                        if (cancellationToken.IsCancellationRequested)
                            return;

                        item.StatusText = item.TestStatus.FormatWith(UiGlobals.FormaterCollection.EnumDisplayNameFormatter);
                        item.Update();
                    });


                    // Runs the blocking test on a task. Cancellation raised inside it reaches
                    // ExecuteTestGpuCommand's catch.
                    await Task.Factory.StartNew(() => ConfigurationManager.Test(testParameters, configurationHandler, cancellationToken), cancellationToken);
                    return configuration;
                }
                finally
                {
                    cancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Builds the rendering choices, starting with the default adapter and then adding each
        /// adapter that can render. For example, default A with renderable A and B gives [A, B],
        /// because Distinct removes the repeated A.
        /// </summary>
        private void UpdateItems()
        {
            var interfaceIds = new List<string>
            {
                _configurationManager.GetDefaultAdapterInterfaceId()
            };

            foreach (var gpuAdapterData in _configurationManager.AdapterData)
            {
                var adapter = _configurationManager.GetAdapter(gpuAdapterData);

                // Adapters without a manager entry or a grid row keep their row unchanged.
                if (adapter == null)
                    continue;

                var item = GpuTable.Items.FirstOrDefault(x => x.Id == adapter.interfaceId);
                if (item == null)
                    continue;

                item.Name = gpuAdapterData.driverName;
                item.Status = adapter.Get(c => c.GetStatus());
                item.CanDecode = adapter.Get(c => c.GetCanDecode());
                item.CanRender = adapter.Get(c => c.GetCanRender());

                // A new adapter that turns out able to decode is selected for decoding once, and
                // IsNew is cleared so later refreshes keep the user's choice.
                if (item.IsNew && item.CanDecode)
                {
                    item.IsDecodingRequested = true;
                    item.IsNew = false;
                }

                item.Update();

                if (adapter.GetCanRender())
                    interfaceIds.Add(adapter.interfaceId);
            }

            RenderingDevicesInterfaceIds.Reset(interfaceIds.Distinct());
        }

        #endregion
    }
}
