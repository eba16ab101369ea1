using Garvanex.Infrastructure.Bindings;
using Garvanex.Wizards.Wizards.HardwareWizard.Views;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    /// <summary>The pages of the hardware wizard; the View attribute names the view of each.</summary>
    public enum HardwareWizardStepKind
    {
        [View(typeof(ViewStepView))]
        View,

        [View(typeof(ManageStepView))]
        Manage,

        [View(typeof(TestStepView))]
        Test,

        [View(typeof(TestProgressStepView))]
        TestProgress
    }
}
