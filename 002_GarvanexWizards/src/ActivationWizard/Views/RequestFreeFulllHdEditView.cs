/*
 * Request form page: three captioned text boxes, each bound both ways to a property of the
 * wizard's RequestFormViewModel, above Activate and Cancel.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The request form of a free Full HD or trial license.
	/// </summary>
	public class RequestFreeFulllHdEditView : StepView {
		public RequestFreeFulllHdEditView() {
			AddTitle("Request a license");
			AddText("Fill in the form; the license server sends the license for this server. A name and a valid e-mail address are required.");
			// target(x) is evaluated once, when the view model is bound, so the boxes bind to the
			// RequestFormViewModel instance that exists then.
			AddTextBox("Name:", x => x.RequestFormViewModel, x => x.Name);
			AddTextBox("Company:", x => x.RequestFormViewModel, x => x.Company);
			AddTextBox("E-mail:", x => x.RequestFormViewModel, x => x.Email);
			AddButton("Activate", x => x.ActivateCommand);
			AddButton("Cancel", x => x.CancelCommand);
		}
	}
}
