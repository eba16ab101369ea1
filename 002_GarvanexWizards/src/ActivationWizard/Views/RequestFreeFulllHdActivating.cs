/*
 * Wait page while the license server handles the request: a message, a marquee progress bar and a
 * Cancel button bound to CancelCommand.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The license request in progress.
	/// </summary>
	public class RequestFreeFulllHdActivating : StepView {
		public RequestFreeFulllHdActivating() {
			AddTitle("Requesting the license");
			AddText("The license server is handling the request. Please wait.");
			AddProgress();
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
