using System;

namespace Garvanex.Views.Wizards
{
    /// <summary>
    /// One page of a wizard: the view kind that names its view (an enum value with a View attribute),
    /// the navigation commands it offers and the delegates that decide and do what they do. A
    /// delegate left null allows the command and leaves the default action to the wizard.
    /// </summary>
    public class WizardStep
    {
        public object ViewKind { get; set; }

        public Commands Commands { get; set; }

        /// <summary>Steps with the same group count as one in the "step N of M" caption; only indexed steps count.</summary>
        public bool IsIndexed { get; set; }

        public int IndexGroup { get; set; }

        public Func<bool> CanExecuteNextStepDelegate { get; set; }

        public Func<bool> CanExecuteCancelDelegate { get; set; }

        /// <summary>Runs in place of going to the next step.</summary>
        public Action NextDelegate { get; set; }

        /// <summary>Runs in place of closing the wizard with success.</summary>
        public Action OkDelegate { get; set; }

        /// <summary>Runs in place of closing the wizard on Cancel.</summary>
        public Action CancelDelegate { get; set; }

        /// <summary>Asked before Cancel closes the wizard; false keeps it open.</summary>
        public Func<bool> OnCancel { get; set; }

        /// <summary>Runs when the step is entered; it gets the step that was left (null at the start).</summary>
        public Action<WizardStep> EnterDelegate { get; set; }

        /// <summary>Runs when the step is left; it gets the step that comes next.</summary>
        public Action<WizardStep> LeaveDelegate { get; set; }
    }
}
