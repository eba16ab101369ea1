using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline activation failed, with the reason.
	/// </summary>
	public class ActivateOfflineFailedView : StepView {
		public ActivateOfflineFailedView() {
			AddTitle("Offline activation failed");
			AddLabel(x => x.FailureReason);
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
