/*
 * Lays out the two-step offline activation form. Activate and Cancel sit in the bottom row in that
 * order, bound to ActivateCommand and CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline activation: the system file to send, the license file received.
	/// </summary>
	public class ActivateOfflineEditView : StepView {
		public ActivateOfflineEditView() {
			AddTitle("Activate offline");
			AddText("1. Save this machine's system file and send it to your vendor.");
			// The true argument puts this button and the next into the content, between the
			// numbered steps, instead of the bottom row.
			AddButton("Generate system file...", x => x.GenerateSystemActivationFileCommand, true);
			AddText("2. Select the license file you received, then activate it.");
			AddButton("Select license file...", x => x.SelectLicenseFileCommand, true);
			// Shows the chosen file's path, or blank while it is null.
			AddLabel(x => x.LicenseFilePath);
			AddButton("Activate", x => x.ActivateCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
