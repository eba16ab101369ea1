/*
 * Result page after removal: the edition label falls back to the no-license text when Edition is
 * null, followed by the details and Exit.
 */
using Garvanex.Wizards.Auxiliary;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The license is removed.
	/// </summary>
	public class RemoveOfflineRemovedView : StepView {
		public RemoveOfflineRemovedView() {
			AddTitle("License removed");
			AddEdition();
			AddLabel(x => x.LicenseDetails);
			AddButton("Exit", x => x.ExitCommand);
		}
	}
}
