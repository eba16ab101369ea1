/*
 * Stacks a title, a wait message and a marquee progress bar, with a single Cancel button in the
 * bottom row bound to CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline activation in progress.
	/// </summary>
	public class ActivateOfflineActivatingView : StepView {
		public ActivateOfflineActivatingView() {
			AddTitle("Activating offline");
			AddText("The license file is being activated. Please wait.");
			AddProgress();
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
