using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online activation failed, with the reason.
	/// </summary>
	public class ActivateOnlineFailedView : StepView {
		public ActivateOnlineFailedView() {
			AddTitle("Online activation failed");
			AddLabel(x => x.FailureReason);
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
