/*
 * Wait page during online deactivation: a message, a marquee progress bar and a Cancel button
 * bound to the wizard's CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online deactivation in progress.
	/// </summary>
	public class RemoveOnlineRemovingView : StepView {
		public RemoveOnlineRemovingView() {
			AddTitle("Deactivating the license");
			AddText("The license server is deactivating the license. Please wait.");
			AddProgress();
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
