/*
 * First page of the wizard: the edition, then five radio choices, each of which sets
 * ActivationType when checked. Quick setup, Next and Exit follow in the bottom row.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The first page: the edition in force and the ways to get a licence.
	/// </summary>
	public class StartActivationView : StepView {
		public StartActivationView() {
			AddTitle("Activate your license");
			AddEdition();
			AddText("Choose how to license the server:");
			AddChoice("Activate online with a license key", ActivationType.ActivateOnline);
			AddChoice("Activate offline with a license file", ActivationType.ActivateOffline);
			AddChoice("Request a free Full HD license", ActivationType.RequestFreeFullHd);
			AddChoice("Request a trial license", ActivationType.RequestTrial);
			AddChoice("Request an evaluation license", ActivationType.RequestEvaluation);
			// The button is hidden unless IsStartQuickSetupWizardVisible is true when the bindings
			// are made; the value is read only at that moment.
			AddQuickSetupButton();
			AddButton("Next", x => x.NextCommand);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
