using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Online deactivation failed, with the reason.
	/// </summary>
	public class RemoveOnlineFailedView : StepView {
		public RemoveOnlineFailedView() {
			AddTitle("Deactivation failed");
			AddLabel(x => x.FailureReason);
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
