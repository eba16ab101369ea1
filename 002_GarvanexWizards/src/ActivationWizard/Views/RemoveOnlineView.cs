/*
 * Confirmation page for online deactivation, with the license details shown above Deactivate and
 * Cancel.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online deactivation of the installed license.
	/// </summary>
	public class RemoveOnlineView : StepView {
		public RemoveOnlineView() {
			AddTitle("Deactivate the license");
			AddText("The license is returned to the license server, so it can be activated on another server.");
			AddLabel(x => x.LicenseDetails);
			// Deactivate is bound to the same ActivateCommand as the activation pages.
			AddButton("Deactivate", x => x.ActivateCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
