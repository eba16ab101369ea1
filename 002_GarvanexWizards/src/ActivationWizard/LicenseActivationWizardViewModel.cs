/*
 * Runs a license activation wizard as a step machine: StepKind picks the page, Step counts pages
 * shown, and ActivationType picks the branch the Next and Activate commands follow. Initialize
 * reads the server's current license and opens on either the manage page or the activation start
 * page. Each operation first checks the server and stores the current step in _stepInfo. It then
 * runs a LicenseActivationService call on a worker task and chains ProcessLicense and FinalizeTask
 * on the UI synchronization context. A pending operation is marked by non-null _tokenSource and
 * _activeTask, which the CanExecute methods read. Cancelling restores the stored step.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CentralServer;
using CentralServer.ServiceContracts;
using Garvanex.Controls;
using Garvanex.Infrastructure;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Infrastructure.Validation;
using Garvanex.Wizards.Auxiliary;
using Garvanex.Wizards.Infrastructure;
using Garvanex.Wizards.Infrastructure.Tools;
using Garvanex.Wizards.Properties;
using System.Diagnostics;

namespace Garvanex.Wizards.ActivationWizard {
	/// <summary>
	/// A wizard view model whose commands are re-evaluated through UpdateState after every state
	/// change.
	/// </summary>
	public class LicenseActivationWizardViewModel : DialogViewModel {
		readonly LicenseActivationService _licenseActivationService;
		/// <summary>
		/// Chooses which branch Next and Activate follow; Initialize coerces it to a value valid
		/// for the start page.
		/// </summary>
		ActivationType _activationType;
		Task _activeTask;
		/// <summary>
		/// Turns on the license key validation rule only after the first online activation attempt,
		/// so an untouched field shows no error.
		/// </summary>
		bool _isActivationTried;
		License _license;
		string _licenseKey;
		/// <summary>
		/// Snapshot of Step and StepKind taken before an operation starts, used by FinalizeTask to
		/// go back if the operation is cancelled.
		/// </summary>
		StepInfo _stepInfo;
		/// <summary>
		/// Non-null only while an operation is pending; ProcessLicense or FinalizeTask disposes it
		/// and sets it to null.
		/// </summary>
		CancellationTokenSource _tokenSource;

		public LicenseActivationWizardViewModel()
			: base() {
			NextCommand = new HardCommand(ExecuteNextCommand, CanExecuteNextCommand);
			RegisterCommand(NextCommand);
			CancelCommand = new HardCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
			RegisterCommand(CancelCommand);
			// Exit has no CanExecute delegate, so the dialog can be closed from any step.
			ExitCommand = new HardCommand(ExecuteExitCommand, null);
			RegisterCommand(ExitCommand);
			ActivateCommand = new HardCommand(ExecuteActivateCommand, CanExecuteActivateCommand);
			RegisterCommand(ActivateCommand);
			GenerateSystemActivationFileCommand = new HardCommand(ExecuteGenerateSystemActivationFileCommand, CanExecuteGenerateSystemActivationFileCommand);
			RegisterCommand(GenerateSystemActivationFileCommand);
			SelectLicenseFileCommand = new HardCommand(ExecuteSelectLicenseFileCommand, CanExecuteSelectLicenseFileCommand);
			RegisterCommand(SelectLicenseFileCommand);
			StartQuickSetupWizard = new HardCommand(ExecuteStartQuickSetupWizard, CanExecuteStartQuickSetupWizard);
			RegisterCommand(StartQuickSetupWizard);
			_licenseActivationService = new LicenseActivationService();
			// The key passes unless all of these hold: the page is ActivateOnlineEdit, an attempt
			// was made, the text is not blank, and it is not a GUID. For example, "abc" fails
			// after Activate is pressed on that page, while a blank key passes here and is blocked
			// by CanExecuteActivateCommand instead.
			AddValidationRule(() => LicenseKey, () => this, x => x.StepKind != ActivationWizardStepViewKind.ActivateOnlineEdit || !_isActivationTried  || string.IsNullOrWhiteSpace(x.LicenseKey) ||  ValidationHelpers.IsGuid(x.LicenseKey), x => Resources.LicenseActivationWizardViewModel_ValidationRule_Message);
			RequestFormViewModel = new RequestFormViewModel();
			// Form edits change RequestFormViewModel.Validate(), which the Activate command's
			// CanExecute depends on, so the state is refreshed on every property change.
			RequestFormViewModel.PropertyChanged += RequestFormViewModel_PropertyChanged;
			ProductType = InformationHelper.GetServerProductType();
			ProductVendor = (Vendors)InformationHelper.GetServerProductVendor();
			// Runs last, after the request form and product info are set, because it ends in
			// UpdateState.
			Initialize();
		}

		public ICommand ActivateCommand { get; private set; }

		public ActivationType ActivationType {
			get { return _activationType; }
			set { SetProperty2(ref _activationType, value, "ActivationType"); }
		}

		public ICommand CancelCommand { get; private set; }

		[NotifyPropertyChanged(false)] public string Edition { get; private set; }

		public ICommand ExitCommand { get; private set; }

		[NotifyPropertyChanged(false)] public string FailureReason { get; private set; }

		public ICommand GenerateSystemActivationFileCommand { get; private set; }
	    public bool IsStartQuickSetupWizardVisible { get; set; }

		[NotifyPropertyChanged(false)] public string LicenseDetails { get; private set; }

		[NotifyPropertyChanged(false)] public string LicenseFilePath { get; set; }

		public string LicenseKey {
			get { return _licenseKey; }
			set { SetProperty2(ref _licenseKey, value, "LicenseKey"); }
		}

		public ICommand NextCommand { get; private set; }

		[NotifyPropertyChanged(false)] public ProductTypes ProductType { get; private set; }

		public RequestFormViewModel RequestFormViewModel { get; private set; }

		public ICommand SelectLicenseFileCommand { get; private set; }
		public ICommand StartQuickSetupWizard { get; private set; }

		[NotifyPropertyChanged(false)] public int Step { get; private set; }

		[NotifyPropertyChanged(false)] public ActivationWizardStepViewKind StepKind { get; private set; }
		internal Vendors ProductVendor { get; private set; }

		/// <summary>
		/// If the server check fails, no task is started and the wizard stays on the current page.
		/// </summary>
		void ActivateFreeFullHd() {
			if (!Validate()) {
				RaiseValidationError();
				return;
			}
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				// The token is passed only to the ProcessLicense continuation: if it is cancelled
				// before the service call ends, ProcessLicense is skipped and FinalizeTask sees a
				// cancelled task. The service call itself keeps running.
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.ActivateFreeFullHdLicense(RequestFormViewModel.CreateFreeFullHdRequestForm())).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.RequestFreeFullHdActivating);
			}
			UpdateState();
		}

		void ActivateOffline() {
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				// The file is read on the UI thread before the task starts, so the worker gets
				// only the bytes.
				var data = File.ReadAllBytes(LicenseFilePath);
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.ImportLicense(data)).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.ActivateOfflineActivating);
			}
			UpdateState();
		}

		void ActivateOnline() {
			// Set before Validate so the key rule applies to this attempt.
			_isActivationTried = true;
			if (!Validate()) {
				RaiseValidationError();
				return;
			}
			// Trimming lets a key pasted with surrounding spaces still parse as a GUID in the
			// worker.
			LicenseKey = LicenseKey.Trim();
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				// LicenseKey is read inside the lambda on the worker thread; a parse failure
				// faults the task and surfaces as an online failure in ProcessLicense.
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.ActivateLicenseKeyOnline(new Guid(LicenseKey))).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.ActivateOnlineActivating);
			}
			UpdateState();
		}

		void ActivateTrial() {
			if (!Validate()) {
				RaiseValidationError();
				return;
			}

			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				// Trial requests reuse the free Full HD request form and its activating page; only
				// the service call differs.
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.ActivateTrialLicense(RequestFormViewModel.CreateFreeFullHdRequestForm())).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.RequestFreeFullHdActivating);
			}
			UpdateState();
		}

		/// <summary>
		/// Step counts pages visited: for example, Initialize sets 1, Next gives 2, Activate gives
		/// 3, and ProcessLicense gives 4.
		/// </summary>
		void AdvanceStep(ActivationWizardStepViewKind stepViewKind) {
			StepKind = stepViewKind;
			Step += 1;
		}

		bool CanExecuteActivateCommand() {
			switch (_activationType) {
				case ActivationType.ActivateOnline:
				case ActivationType.UpgradeOnline:
					// Online activation also needs _tokenSource to be null, so a second request
					// cannot start while one is pending.
					return !string.IsNullOrWhiteSpace(LicenseKey) && _tokenSource == null;
				case ActivationType.ActivateOffline:
				case ActivationType.UpgradeOffline:
					return !string.IsNullOrWhiteSpace(LicenseFilePath) && File.Exists(LicenseFilePath);
				case ActivationType.RequestFreeFullHd:
				case ActivationType.RequestTrial:
					return RequestFormViewModel.Validate();
				case ActivationType.Deactivate:
					return _license != null;
				case ActivationType.Remove:
					return _license != null;
				default:
					return false;
			}
		}

		/// <summary>
		/// Cancel is disabled on these in-progress pages.
		/// </summary>
		bool CanExecuteCancelCommand() {
			return StepKind != ActivationWizardStepViewKind.ActivateOfflineActivating && StepKind != ActivationWizardStepViewKind.ActivateOnlineActivating && StepKind != ActivationWizardStepViewKind.RequestFreeFullHdActivating && StepKind != ActivationWizardStepViewKind.DeactivateOnlineDeactivating;
		}

		bool CanExecuteGenerateSystemActivationFileCommand() {
			// Blocked while a task runs; FinalizeTask clears _activeTask when the chain ends.
			return _activeTask == null || _activeTask.IsCompleted;
		}

		/// <summary>
		/// Next exists only on the start, manage and upgrade-online pages; every other move comes
		/// from Activate or an operation's result.
		/// </summary>
		bool CanExecuteNextCommand() {
			return StepKind == ActivationWizardStepViewKind.StartActivation || StepKind == ActivationWizardStepViewKind.ManageLicense || StepKind == ActivationWizardStepViewKind.UpgradeOnline;
		}

		bool CanExecuteSelectLicenseFileCommand() {
			return _activeTask == null || _activeTask.IsCompleted;
		}
        bool CanExecuteStartQuickSetupWizard()
        {
            return IsStartQuickSetupWizardVisible;
        }

		void Deactivate() {
			if (!Validate()) {
				RaiseValidationError();
				return;
			}
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.DeactivateOnline()).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.DeactivateOnlineDeactivating);
			}
			UpdateState();
		}

		void ExecuteActivateCommand() {
			switch (_activationType) {
				case ActivationType.ActivateOnline:
				case ActivationType.UpgradeOnline:
					ActivateOnline();
					break;
				case ActivationType.ActivateOffline:
				case ActivationType.UpgradeOffline:
					ActivateOffline();
					break;
				case ActivationType.RequestFreeFullHd:
					ActivateFreeFullHd();
					break;
				case ActivationType.RequestTrial:
					ActivateTrial();
					break;
				case ActivationType.Deactivate:
					Deactivate();
					break;
				case ActivationType.Remove:
					RemoveLicense();
					break;
				// Evaluation requests have no Activate action here.
				case ActivationType.RequestEvaluation:
					// nothing to do
					break;
			}
		}

		void ExecuteCancelCommand() {
			// With an operation pending, Cancel only signals the token and FinalizeTask restores
			// the step; otherwise it resets the wizard to its opening page.
			if (_tokenSource != null) {
				_tokenSource.Cancel();
				return;
			}
			Initialize();
		}

		void ExecuteExitCommand() {
			Close(false);
		}

		void ExecuteGenerateSystemActivationFileCommand() {
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				// GenerateSystemData runs on the worker, and the save dialog runs on the UI
				// context through the continuation's scheduler.
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.GenerateSystemData()).ContinueWith(x => {
					                                                                                                        SaveSystemDataToFile(x.Result);
				                                                                                                        }, _tokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
			}
			UpdateState();
		}

		/// <summary>
		/// Maps each (page, ActivationType) pair to the next page. Pairs not listed throw
		/// ArgumentOutOfRangeException, so ActivationType must match the page that Initialize
		/// chose.
		/// </summary>
		void ExecuteNextCommand() {
			switch (StepKind) {
				case ActivationWizardStepViewKind.StartActivation:
					switch (ActivationType) {
						case ActivationType.ActivateOnline:
							AdvanceStep(ActivationWizardStepViewKind.ActivateOnlineEdit);
							break;
						case ActivationType.ActivateOffline:
							AdvanceStep(ActivationWizardStepViewKind.ActivateOfflineEdit);
							break;
						case ActivationType.RequestFreeFullHd:
							AdvanceStep(ActivationWizardStepViewKind.RequestFreeFullHdEdit);
							break;
						case ActivationType.RequestEvaluation:
							AdvanceStep(ActivationWizardStepViewKind.RequestEvaluation);
							break;
						case ActivationType.RequestTrial:
							// Trial uses the same edit page as free Full HD.
							AdvanceStep(ActivationWizardStepViewKind.RequestFreeFullHdEdit);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				case ActivationWizardStepViewKind.ManageLicense:
					switch (ActivationType) {
						case ActivationType.UpgradeOnline:
							AdvanceStep(ActivationWizardStepViewKind.UpgradeOnline);
							break;
						case ActivationType.UpgradeOffline:
							AdvanceStep(ActivationWizardStepViewKind.ActivateOfflineEdit);
							break;
						case ActivationType.Deactivate:
							AdvanceStep(ActivationWizardStepViewKind.DeactivateOnline);
							break;
						case ActivationType.Remove:
							AdvanceStep(ActivationWizardStepViewKind.RemoveOffline);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				case ActivationWizardStepViewKind.UpgradeOnline:
					switch (ActivationType) {
						case ActivationType.UpgradeOnline:
							// Upgrading online re-activates the current license's purchase id as
							// the key; the key rule passes here because the page is UpgradeOnline,
							// not ActivateOnlineEdit.
							LicenseKey = _license.PurchaseId.ToString();
							ActivateOnline();
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			UpdateState();
		}

		void ExecuteSelectLicenseFileCommand() {
			var dialog = new OpenFileDialog() {
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
				Filter = Resources.LicenseActivationWizardViewModel_ExecuteSelectLicenseFileCommand_Filter,
				FilterIndex = 1
			};
			if (dialog.ShowDialog() == DialogResult.OK) {
				License license;
				// The path is stored only if the file parses as a license; otherwise an error is
				// shown and any earlier path is kept.
				if (_licenseActivationService.TryReadLicense(File.ReadAllBytes(dialog.FileName), out license)) {
					LicenseFilePath = dialog.FileName;
				} else {
					DialogUtils.ShowError(Resources.LicenseActivationWizardViewModel_ExecuteSelectLicenseFile_Error);
				}
			}
			UpdateState();
		}
		/// <summary>
		/// Starts the console executable from this assembly's folder with "/firstrun", ignores any
		/// launch error, and then closes the wizard in both cases.
		/// </summary>
		void ExecuteStartQuickSetupWizard()
	    {
            try
            {
                var execFullName = Assembly.GetExecutingAssembly().Location;
                var execFolder = Path.GetDirectoryName(execFullName) ?? "";
                var exeFullName = Path.Combine(execFolder, "VMSConsole.exe");
                var processStartInfo = new ProcessStartInfo(exeFullName, "/firstrun");
                Process.Start(processStartInfo);
            }
            catch (Exception)
            {
            }
            ExitCommand.Execute(null);
        }

		/// <summary>
		/// Runs last in every operation chain, whether ProcessLicense ran, faulted or was
		/// cancelled. It clears the pending state, and it disposes the token source only if
		/// ProcessLicense has not already done so.
		/// </summary>
		void FinalizeTask(Task task) {
			_activeTask = null;
			if (_tokenSource != null) {
				_tokenSource.Dispose();
			}
			_tokenSource = null;
			// Here task is the ProcessLicense or save continuation, which is cancelled when the
			// token fired before it could start.
			if (task.IsCanceled) {
				Step = _stepInfo.Step;
				StepKind = _stepInfo.StepKind;
			}
			UpdateState();
		}

		void Initialize() {
			try {
				// SetLicense is called only for a non-null result, so a null or failed fetch
				// leaves _license as it was.
				var license = ServerHelpers.GetLicense();
				if (license != null) {
					SetLicense(license);
				}
			}
			catch (Exception) {
				// ignored
			}
			if (_license != null) {
				// Keeps a license-management choice if one is already set and otherwise defaults
				// to UpgradeOnline; for example, ActivateOffline becomes UpgradeOnline.
				if (ActivationType != ActivationType.UpgradeOnline && ActivationType != ActivationType.UpgradeOffline && ActivationType != ActivationType.Deactivate && ActivationType != ActivationType.Remove) {
					ActivationType = ActivationType.UpgradeOnline;
				}
				StepKind = ActivationWizardStepViewKind.ManageLicense;
				Caption = Resources.LicenseActivationWizardViewModel_Manage_License_Caption.ToUi();
			} else {
				// Same coercion for the no-license branch, defaulting to ActivateOnline.
				if (ActivationType != ActivationType.ActivateOnline && ActivationType != ActivationType.ActivateOffline && ActivationType != ActivationType.RequestEvaluation && ActivationType != ActivationType.RequestFreeFullHd && ActivationType != ActivationType.RequestTrial) {
					ActivationType = ActivationType.ActivateOnline;
				}
				StepKind = ActivationWizardStepViewKind.StartActivation;
				Caption = Resources.LicenseActivationWizardViewModel_Activation_Caption.ToUi();
			}
			// Resetting this hides key validation errors until the next online attempt.
			_isActivationTried = false;
			Step = 1;
			UpdateState();
		}

		/// <summary>
		/// StepInfo is a struct, so it is taken by ref so that the writes land in the _stepInfo
		/// field rather than in a copy.
		/// </summary>
		void MemorizeStepInfo(ref StepInfo stepInfo) {
			stepInfo.Step = Step;
			stepInfo.StepKind = StepKind;
		}

		/// <summary>
		/// Runs on the UI context after the service call ends, unless cancelled. Reaching it means
		/// the operation is no longer cancellable, so the token source is released at once.
		/// </summary>
		void ProcessLicense(Task<License> task) {
			_tokenSource.Dispose();
			_tokenSource = null;
			if (task.IsFaulted) {
				// All messages from the flattened AggregateException are joined one per line into
				// the failure text.
				var reason = task.Exception != null ? string.Join(Environment.NewLine, task.Exception.Flatten().InnerExceptions.Select(e => e.Message)) : string.Empty;
				switch (ActivationType) {
					case ActivationType.ActivateOnline:
					case ActivationType.UpgradeOnline:
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_UpgradeOnline_FailureReason_Format, reason);
						AdvanceStep(ActivationWizardStepViewKind.ActivateOnlineFailed);
						break;
					case ActivationType.ActivateOffline:
					case ActivationType.UpgradeOffline:
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_UpgradeOffline_FailureReason_Format, reason);
						AdvanceStep(ActivationWizardStepViewKind.ActivateOfflineFailed);
						break;
					case ActivationType.RequestFreeFullHd:
					case ActivationType.RequestTrial:
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_RequestEvaluation_FailureReason_Format, reason);
						AdvanceStep(ActivationWizardStepViewKind.RequestFreeFullHdFailed);
						break;
					case ActivationType.RequestEvaluation:
						// Evaluation failures set the reason but do not advance the page.
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_RequestEvaluation_FailureReason_Format, reason);
						break;
					case ActivationType.Deactivate:
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_Deactivate_FailureReason_Format, reason);
						AdvanceStep(ActivationWizardStepViewKind.DeactivateOnlineFailed);
						break;
					case ActivationType.Remove:
						FailureReason = string.Format(Resources.LicenseActivationWizardViewModel_ProcessLicense_Remove_FailureReason_Format, reason);
						AdvanceStep(ActivationWizardStepViewKind.RemoveOfflineFailed);
						break;
					default:
						break;
				}
				UpdateState();
				return;
			}
			// On success the returned license replaces the shown one, then the result page is
			// chosen by ActivationType.
			SetLicense(task.Result);
			switch (ActivationType) {
				case ActivationType.Deactivate:
					AdvanceStep(ActivationWizardStepViewKind.DeactivateOnlineDeactivated);
					break;
				case ActivationType.Remove:
					AdvanceStep(ActivationWizardStepViewKind.RemoveOfflineRemoved);
					break;
				default:
					AdvanceStep(ActivationWizardStepViewKind.LicenseActivated);
					break;
			}
		}

		void RemoveLicense() {
			if (!Validate()) {
				RaiseValidationError();
				return;
			}
			if (ServerHelpers.CheckServer()) {
				MemorizeStepInfo(ref _stepInfo);
				_tokenSource = new CancellationTokenSource();
				_activeTask = Task.Factory.StartNew(() => _licenseActivationService.RemoveLicense()).ContinueWith(ProcessLicense, _tokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).ContinueWith(FinalizeTask, TaskScheduler.FromCurrentSynchronizationContext());
				AdvanceStep(ActivationWizardStepViewKind.RemoveOfflineRemoving);
			}
			UpdateState();
		}

		void RequestFormViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			UpdateState();
		}

		/// <summary>
		/// Runs on the UI context, so it can show a modal dialog; cancelling the dialog discards
		/// the data.
		/// </summary>
		void SaveSystemDataToFile(byte[] data) {
			var dialog = new SaveFileDialog() {
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
				Filter = "Binary data file (*.bin)|*.bin|All Files (*.*)|*.*",
				FilterIndex = 1,
				FileName = Resources.LicenseActivationWizardViewModel_SaveSystemData_DefaultFileName
			};
			if (dialog.ShowDialog() == DialogResult.OK) {
				File.WriteAllBytes(dialog.FileName, data);
			}
		}

		void SetLicense(License license) {
			_license = license;
			if (_license != null) {
				Edition = ServerHelpers.GetLicenseEditionName(_license);
				// The key is shown in the hyphenated "D" format in upper case, and a missing
				// expiry or end-of-support date is shown with the "never" resource text.
				LicenseDetails = string.Join(Environment.NewLine, Resources.License_License_details, string.Format(Resources.License_Key_Format, _license.PurchaseId.ToString("D").ToUpper(CultureInfo.InvariantCulture)), string.Format(Resources.License_Expiry_date_Format, _license.ExpirationDate == null ? Resources.ExpirationDate_Never : _license.ExpirationDate.Value.ToShortDateString()), string.Format(Resources.License_SubscriptionValid_Format, _license.EndOfSupportDate == null ? Resources.EndOfSupportDate_Never : _license.EndOfSupportDate.Value.ToShortDateString()), string.Format(Resources.License_Channels_supported_Format, _license.ChannelCount));
			} else {
				Edition = Resources.License_NoLicesne;
				// Without a license, the detail lines keep their labels with empty values and zero
				// channels.
				LicenseDetails = string.Join(Environment.NewLine, Resources.License_License_details, string.Format(Resources.License_Key_Format, Resources.License_None), string.Format(Resources.License_Expiry_date_Format, ""), string.Format(Resources.License_SubscriptionValid_Format, ""), string.Format(Resources.License_Channels_supported_Format, 0));
			}
		}

		/// <summary>
		/// Holds the Step and StepKind pair that FinalizeTask restores after a cancel.
		/// </summary>
		struct StepInfo {
			public int Step { get; set; }

			public ActivationWizardStepViewKind StepKind { get; set; }
		}
	}
}
