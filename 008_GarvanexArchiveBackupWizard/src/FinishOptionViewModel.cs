/*
 * Backs the finish step of the archive backup wizard by holding the option the user picked and,
 * when the OK command runs, turning it into a call on the wizard passed to the constructor.
 * Continue steps the wizard back. Both save options mark the completed step as saved and then
 * switch the flow to Completed. Cleanup cancels through the wizard.
 */
using Garvanex.Infrastructure;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// The view model of the finish step view.
    /// </summary>
    public class FinishOptionViewModel : ValidatableViewModel
    {
        #region Fields (2)

        private readonly ArchiveBackupViewModel _wizard;
        private FinishOption _option;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="FinishOptionViewModel"/> class.
        /// </summary>
        public FinishOptionViewModel(ArchiveBackupViewModel wizard)
        {
            Validation = ValidationType.LiveDataError;

            _wizard = wizard;

            // The command wraps ExecuteOkCommand, so each run reads whatever _option holds at that
            // moment.
            CommandViewModel.SetCommand(this, x => x.OkCommand, new HardCommand(ExecuteOkCommand));
        }

        #endregion Constructors

        #region Public Properties (2)

        /// <summary>
        /// The selected option.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public FinishOption Option
        {
            get { return _option; }
            set { SetField2(ref _option, value); }
        }

        #endregion Public Properties

        public ICommand OkCommand { get; private set; }

        #region Private Methods (1)

        /// <summary>
        /// Perform an action according to the selected option.
        /// </summary>
        private void ExecuteOkCommand()
        {
            // A value matched by no case leaves the wizard unchanged.
            switch (_option)
            {
                case FinishOption.Continue:
                    _wizard.ExecutePreviousCommand();
                    break;

                case FinishOption.SaveSession:
                    // The completed step's saved state is set before the flow switches to it.
                    _wizard.Completed.SetSavedWithProgress();
                    _wizard.SetFlow(ArchiveBackupFlowKind.Completed);
                    break;

                case FinishOption.SaveFiles:
                    // Unlike SaveSession, this removes the stored task and marks the step with
                    // SetSaved instead of SetSavedWithProgress.
                    ArchiveBackupSession.RemoveTask();

                    _wizard.Completed.SetSaved();
                    _wizard.SetFlow(ArchiveBackupFlowKind.Completed);
                    break;

                case FinishOption.Cleanup:
                    _wizard.UserCancel();
                    break;
            }
        }

        #endregion Private Methods
    }
}
