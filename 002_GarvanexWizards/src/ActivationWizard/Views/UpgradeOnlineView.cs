/*
 * Shows the installed license's details. The forward button is Next, bound to NextCommand rather
 * than ActivateCommand, with Cancel beside it.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online upgrade with the installed license's key.
	/// </summary>
	public class UpgradeOnlineView : StepView {
		public UpgradeOnlineView() {
			AddTitle("Upgrade online");
			AddText("The license server upgrades the installed license with the purchases made for its key.");
			AddLabel(x => x.LicenseDetails);
			AddButton("Next", x => x.NextCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
