using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using Garvanex.Controls.Controls;
using Garvanex.Infrastructure.Bindings.Commands;
using Garvanex.Wizards.ActivationWizard;
using Garvanex.Wizards.Properties;

namespace Garvanex.Wizards.Auxiliary {
	/// <summary>
	/// A page of the licence activation wizard: texts, fields and choices stacked from the top, its
	/// command buttons in a row at the bottom. A page declares its content in its constructor; the
	/// bindings are made when the wizard's view model is set.
	/// </summary>
	public class StepView : GarvanexXtraView {
		const int TextWidth = 500;
		readonly FlowLayoutPanel _buttons;
		readonly FlowLayoutPanel _content;
		Action<LicenseActivationWizardViewModel> _bind;

		public StepView() {
			ViewModelType = typeof(LicenseActivationWizardViewModel);
			_content = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(16, 12, 16, 0) };
			_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(8) };
			Controls.Add(_content);
			Controls.Add(_buttons);
			Size = new Size(560, 360);
		}

		protected LicenseActivationWizardViewModel Wizard {
			get { return (LicenseActivationWizardViewModel)ViewModel; }
		}

		/// <summary>A command button: in the bottom row, or in the page's content where the text tells of it.</summary>
		protected void AddButton(string text, Expression<Func<LicenseActivationWizardViewModel, ICommand>> command, bool inContent = false) {
			var button = new Button { Text = text, AutoSize = true, MinimumSize = new Size(90, 0) };
			if (inContent) {
				_content.Controls.Add(button);
			} else {
				_buttons.Controls.Add(button);
				// The row flows right to left: the newest button goes first, so buttons read in the order they are added.
				_buttons.Controls.SetChildIndex(button, 0);
			}
			_bind += x => ControlBindings.AddCommandBinding(button, x, command);
		}

		/// <summary>The Quick setup button, shown only when the caller made it visible.</summary>
		protected void AddQuickSetupButton() {
			AddButton("Quick setup", x => x.StartQuickSetupWizard);
			var button = _buttons.Controls[0];
			_bind += x => button.Visible = x.IsStartQuickSetupWizardVisible;
		}

		protected void AddChoice(string text, ActivationType activationType) {
			var radio = new RadioButton { Text = text, AutoSize = true };
			_content.Controls.Add(radio);
			radio.CheckedChanged += (s, e) => {
				if (radio.Checked && ViewModel != null) {
					Wizard.ActivationType = activationType;
				}
			};
			_bind += x => ControlBindings.AddOneWayBinding(radio, r => r.Checked, x, vm => vm.ActivationType, t => t == activationType);
		}

		/// <summary>The edition in force: no license until the wizard has read one.</summary>
		protected void AddEdition() {
			var label = AddText(string.Empty);
			_bind += x => ControlBindings.AddOneWayBinding(label, l => l.Text, x, vm => vm.Edition, t => "Edition: " + (t ?? Resources.License_NoLicesne));
		}

		/// <summary>A text of the view model, kept up to date.</summary>
		protected void AddLabel(Expression<Func<LicenseActivationWizardViewModel, string>> property) {
			var label = AddText(string.Empty);
			_bind += x => ControlBindings.AddOneWayBinding(label, l => l.Text, x, property, t => t ?? string.Empty);
		}

		protected void AddProgress() {
			_content.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Width = TextWidth, Margin = new Padding(3, 12, 3, 12) });
		}

		protected Label AddText(string text) {
			var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(TextWidth, 0), Margin = new Padding(3, 6, 3, 6) };
			_content.Controls.Add(label);
			return label;
		}

		/// <summary>A captioned text box bound both ways to a property of the object that target gives.</summary>
		protected void AddTextBox<T>(string caption, Func<LicenseActivationWizardViewModel, T> target, Expression<Func<T, string>> property) where T : INotifyPropertyChanged {
			AddText(caption).Margin = new Padding(3, 6, 3, 0);
			var textBox = new TextBox { Width = 360 };
			textBox.AccessibleName = caption;
			_content.Controls.Add(textBox);
			_bind += x => ControlBindings.AddBinding(textBox, t => t.Text, target(x), property);
		}

		protected void AddTitle(string text) {
			var label = AddText(text);
			label.Font = new Font(Font.FontFamily, Font.Size * 1.3f, FontStyle.Bold);
		}

		protected override void BindViewModel() {
			if (_bind != null) {
				_bind(Wizard);
			}
		}

		protected override void UnbindViewModel() {
			ControlBindings.Clear();
		}
	}
}
