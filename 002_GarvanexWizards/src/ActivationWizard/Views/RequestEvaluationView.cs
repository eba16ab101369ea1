using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// An evaluation license is asked for outside the wizard.
	/// </summary>
	public class RequestEvaluationView : StepView {
		public RequestEvaluationView() {
			AddTitle("Request an evaluation license");
			AddText("Evaluation licenses are given by your vendor. Contact your vendor to request one.");
			AddButton("Back", x => x.CancelCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
