using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// Offline removal failed, with the reason.
	/// </summary>
	public class RemoveOfflineFailedView : StepView {
		public RemoveOfflineFailedView() {
			AddTitle("Removal failed");
			AddLabel(x => x.FailureReason);
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
