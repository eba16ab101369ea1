using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The license request failed, with the reason.
	/// </summary>
	public class RequestFreeFulllHdFailedView : StepView {
		public RequestFreeFulllHdFailedView() {
			AddTitle("License request failed");
			AddLabel(x => x.FailureReason);
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
