using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The license is active: its edition and details.
	/// </summary>
	public class LicenseActivatedView : StepView {
		public LicenseActivatedView() {
			AddTitle("License activated");
			AddEdition();
			AddLabel(x => x.LicenseDetails);
			AddQuickSetupButton();
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
