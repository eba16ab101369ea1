/*
 * Shown while the key is being activated: a title, a wait message, a marquee progress bar and a
 * Cancel button bound to CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online activation in progress.
	/// </summary>
	public class ActivateOnlineActivatingView : StepView {
		public ActivateOnlineActivatingView() {
			AddTitle("Activating online");
			AddText("The license server is activating the license key. Please wait.");
			AddProgress();
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
