using System;
using System.Windows.Forms;
using Garvanex.Controls;
using Garvanex.Wizards.ActivationWizard;
using Garvanex.Wizards.ActivationWizard.Views;

namespace Garvanex.Wizards.Example {
	/// <summary>
	/// Opens the licence activation wizard as the console does on its first run: the view model in
	/// its dialog view, with Quick setup offered.
	/// </summary>
	static class Program {
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			var viewModel = new LicenseActivationWizardViewModel { IsStartQuickSetupWizardVisible = true };
			var view = new LicenseActivationWizardView { ViewModel = viewModel };
			DialogUtils.ShowDialogView(view, null);
		}
	}
}
