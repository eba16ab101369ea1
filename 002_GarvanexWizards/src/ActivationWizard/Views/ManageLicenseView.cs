/*
 * Shows the edition and license details, then four radio choices. Checking one sets the wizard's
 * ActivationType, and Next runs NextCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The installed license and what can be done with it.
	/// </summary>
	public class ManageLicenseView : StepView {
		public ManageLicenseView() {
			AddTitle("Manage your license");
			AddEdition();
			AddLabel(x => x.LicenseDetails);
			// Each choice shows checked only while ActivationType equals its own value.
			AddChoice("Upgrade online", ActivationType.UpgradeOnline);
			AddChoice("Upgrade offline with a license file", ActivationType.UpgradeOffline);
			AddChoice("Deactivate the license online", ActivationType.Deactivate);
			AddChoice("Remove the license offline", ActivationType.Remove);
			AddButton("Next", x => x.NextCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
