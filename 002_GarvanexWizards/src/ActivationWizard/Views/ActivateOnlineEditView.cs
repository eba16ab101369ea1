/*
 * Builds the key entry page, with Activate and Cancel in the bottom row.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online activation: the license key.
	/// </summary>
	public class ActivateOnlineEditView : StepView {
		public ActivateOnlineEditView() {
			AddTitle("Activate online");
			AddText("Enter the license key that came with your purchase. The server must reach the license server.");
			// x => x makes the wizard view model itself the target, so the box is bound both ways
			// to its LicenseKey.
			AddTextBox("License key:", x => x, x => x.LicenseKey);
			AddButton("Activate", x => x.ActivateCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
