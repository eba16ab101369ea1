/*
 * Confirmation page for offline removal, showing the license details, with Cancel bound to
 * CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline removal of the installed license.
	/// </summary>
	public class RemoveOfflineView : StepView {
		public RemoveOfflineView() {
			AddTitle("Remove the license");
			AddText("The license is removed from this server without contacting the license server.");
			AddLabel(x => x.LicenseDetails);
			// Remove runs the same ActivateCommand that the activation pages use.
			AddButton("Remove", x => x.ActivateCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
