using System;

namespace Garvanex.Views.Wizards
{
    /// <summary>The step a wizard moved to.</summary>
    public class StepChangedEventArgs : EventArgs
    {
        public StepChangedEventArgs(WizardStep previousStep, WizardStep step)
        {
            PreviousStep = previousStep;
            Step = step;
        }

        public WizardStep PreviousStep { get; }

        public WizardStep Step { get; }
    }

    /// <summary>An exception that a step's delegate threw.</summary>
    public class StepErrorEventArgs : EventArgs
    {
        public StepErrorEventArgs(WizardStep step, Exception exception)
        {
            Step = step;
            Exception = exception;
        }

        public WizardStep Step { get; }

        public Exception Exception { get; }
    }
}
