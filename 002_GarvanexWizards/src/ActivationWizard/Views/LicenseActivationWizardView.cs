using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garvanex.Controls.Controls;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Wizards.ActivationWizard.Views {
	/// <summary>
	/// The licence activation wizard's dialog view: a header with the step number and, below it, the
	/// page that the View attribute of the current StepKind names. The page is swapped whenever the
	/// view model's state changes to another step.
	/// </summary>
	public class LicenseActivationWizardView : GarvanexXtraView, IDialogView {
		readonly Label _header;
		readonly Panel _page;
		GarvanexXtraView _stepView;
		ActivationWizardStepViewKind? _shownStep;

		public LicenseActivationWizardView() {
			ViewModelType = typeof(LicenseActivationWizardViewModel);
			_header = new Label { Dock = DockStyle.Top, Height = 28, Padding = new Padding(16, 6, 16, 0), BackColor = SystemColors.ControlLightLight };
			_page = new Panel { Dock = DockStyle.Fill };
			Controls.Add(_page);
			Controls.Add(_header);
			Size = new Size(560, 400);
		}

		public IButtonControl AcceptButton {
			get { return null; }
		}

		public IButtonControl CancelButton {
			get { return null; }
		}

		public IDialogViewModel DialogViewModel {
			get { return (DialogViewModel)ViewModel; }
		}

		LicenseActivationWizardViewModel Wizard {
			get { return (LicenseActivationWizardViewModel)ViewModel; }
		}

		protected override void BindViewModel() {
			Wizard.PropertyChanged += Wizard_PropertyChanged;
			ShowStep();
		}

		protected override void UnbindViewModel() {
			Wizard.PropertyChanged -= Wizard_PropertyChanged;
			RemoveStepView();
		}

		void RemoveStepView() {
			if (_stepView == null) {
				return;
			}
			_page.Controls.Remove(_stepView);
			_stepView.ViewModel = null;
			_stepView.Dispose();
			_stepView = null;
			_shownStep = null;
		}

		void ShowStep() {
			var wizard = Wizard;
			if (wizard == null || IsDisposed) {
				return;
			}
			_header.Text = string.Format("Step {0}", wizard.Step);
			if (_shownStep == wizard.StepKind) {
				return;
			}
			RemoveStepView();
			_stepView = (GarvanexXtraView)Activator.CreateInstance(ViewAttribute.GetViewType(wizard.StepKind));
			_stepView.Dock = DockStyle.Fill;
			_stepView.ViewModel = wizard;
			_page.Controls.Add(_stepView);
			_shownStep = wizard.StepKind;
		}

		void Wizard_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "StepKind" && e.PropertyName != "Step") {
				return;
			}
			// The page is swapped after the current event: a page's own button may have started the change.
			if (IsHandleCreated) {
				BeginInvoke(new Action(ShowStep));
			} else {
				ShowStep();
			}
		}
	}
}
