/*
 * Final page of online deactivation: the edition (or the no-license text when there is none), the
 * license details and Exit.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The license is deactivated.
	/// </summary>
	public class RemoveOnlineRemovedView : StepView {
		public RemoveOnlineRemovedView() {
			AddTitle("License deactivated");
			AddEdition();
			AddLabel(x => x.LicenseDetails);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
