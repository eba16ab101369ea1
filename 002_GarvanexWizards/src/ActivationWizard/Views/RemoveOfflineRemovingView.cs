/*
 * Wait page during offline removal: a message, a marquee progress bar and a Cancel button bound to
 * CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline removal in progress.
	/// </summary>
	public class RemoveOfflineRemovingView : StepView {
		public RemoveOfflineRemovingView() {
			AddTitle("Removing the license");
			AddText("The license is being removed. Please wait.");
			AddProgress();
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
