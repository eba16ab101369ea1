using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.Views.Wizards
{
    /// <summary>
    /// The view model of a wizard: the steps in _steps are shown one at a time, from Start. The
    /// navigation commands (CreateNavigationCommands) act on the current step through its delegates;
    /// the wizard view shows the current step's view and a button for each command the step offers.
    /// An exception of a step's enter or leave delegate goes to StepError when someone listens.
    /// </summary>
    public abstract class WizardViewModelBase : DialogViewModel
    {
        protected readonly List<WizardStep> _steps = new List<WizardStep>();
        private int _currentStepIndex = -1;

        public event EventHandler<StepErrorEventArgs> StepError;

        /// <summary>Raised when the user asks to close the wizard; Cancel keeps it open.</summary>
        public event EventHandler<ClosingEventArgs> Closing;

        public IList<WizardStep> Steps
        {
            get { return _steps; }
        }

        public int CurrentStepIndex
        {
            get { return _currentStepIndex; }
        }

        public WizardStep CurrentStep
        {
            get { return _currentStepIndex >= 0 && _currentStepIndex < _steps.Count ? _steps[_currentStepIndex] : null; }
        }

        /// <summary>The step whose view is shown.</summary>
        public WizardStep DisplayStep
        {
            get { return CurrentStep; }
        }

        public ICommand NextCommand { get; private set; }

        public ICommand PreviousCommand { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand HelpCommand { get; private set; }

        /// <summary>Shows the first step.</summary>
        public void Start()
        {
            GoToStep(0);
        }

        /// <summary>Re-evaluates the commands and tells the views to read the view model again.</summary>
        public void Update()
        {
            UpdateState();
        }

        public void ExecuteNextCommand()
        {
            var step = CurrentStep;
            if (step.NextDelegate != null)
                step.NextDelegate();
            else
                GoToStep(_currentStepIndex + 1);
        }

        public void ExecutePreviousCommand()
        {
            GoToStep(_currentStepIndex - 1);
        }

        public void ExecuteOkCommand()
        {
            var step = CurrentStep;
            if (step.OkDelegate != null)
                step.OkDelegate();
            else
                Close(true);
        }

        public void ExecuteCancelCommand()
        {
            var step = CurrentStep;
            if (step.CancelDelegate != null)
                step.CancelDelegate();
            else if (step.OnCancel == null || step.OnCancel())
                Close(false);
        }

        protected void CreateHelpCommand()
        {
            HelpCommand = new HardCommand(ExecuteHelpCommand, CanExecuteHelpCommand);
            RegisterCommand(HelpCommand);
        }

        protected virtual bool CanExecuteHelpCommand()
        {
            return false;
        }

        protected virtual void ExecuteHelpCommand()
        {
        }

        /// <summary>Creates the navigation commands the wizard's steps may offer.</summary>
        protected void CreateNavigationCommands(Commands commands)
        {
            if ((commands & Commands.Next) != 0)
                RegisterCommand(NextCommand = new HardCommand(ExecuteNextCommand,
                    () => Offers(Commands.Next, CurrentStep?.CanExecuteNextStepDelegate) && (CurrentStep.NextDelegate != null || _currentStepIndex + 1 < _steps.Count)));
            if ((commands & Commands.Previous) != 0)
                RegisterCommand(PreviousCommand = new HardCommand(ExecutePreviousCommand,
                    () => Offers(Commands.Previous) && _currentStepIndex > 0));
            if ((commands & Commands.Ok) != 0)
                RegisterCommand(OkCommand = new HardCommand(ExecuteOkCommand, () => Offers(Commands.Ok)));
            if ((commands & Commands.Cancel) != 0)
                RegisterCommand(CancelCommand = new HardCommand(ExecuteCancelCommand, () => Offers(Commands.Cancel, CurrentStep?.CanExecuteCancelDelegate)));
        }

        /// <summary>Whether the current step offers the command and its check allows it.</summary>
        public bool Offers(Commands command, Func<bool> check = null)
        {
            var step = CurrentStep;
            return step != null && (step.Commands & command) != 0 && (check == null || check());
        }

        /// <summary>Leaves the current step and enters the one at the index.</summary>
        protected void GoToStep(int index)
        {
            var previous = CurrentStep;
            var step = _steps[index];
            RunStepDelegate(previous?.LeaveDelegate, step);
            _currentStepIndex = index;
            OnPropertyChanged("CurrentStep");
            OnPropertyChanged("DisplayStep");
            RunStepDelegate(step.EnterDelegate, previous);
            UpdateState();
        }

        protected override void OnRequestClose(ClosingEventArgs e)
        {
            Closing?.Invoke(this, e);
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty2(ref field, value, propertyName);
        }

        private void RunStepDelegate(Action<WizardStep> action, WizardStep other)
        {
            if (action == null)
                return;
            try
            {
                action(other);
            }
            catch (Exception exception) when (StepError != null)
            {
                StepError(this, new StepErrorEventArgs(exception));
            }
        }
    }
}
