/*
 * Builds the dialog view of SetPasswordDialogViewModel from controls created once with the view.
 * Each BindViewModel empties and refills a two-column table: the heading and description span both
 * columns, then a labelled row is added for each password or hint property whose IsApplicable is
 * true. Each text box is then bound to its property's ValueT, and OK and Cancel are bound one way
 * to the view model's commands. UnbindViewModel drops every binding, so the next view model bound
 * starts from an empty set. The same two buttons are exposed as the dialog's accept and cancel
 * buttons.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanex.Controls.Controls;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Views.Passwords
{
    /// <summary>The view of SetPasswordDialogViewModel: its heading and description, the password fields that apply, the hint, OK and Cancel.</summary>
    public class SetPasswordView : GarvanexXtraView, IDialogView
    {
        private readonly Label _heading = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f) };
        /// <summary>
        /// A maximum height of 0 places no limit on height, so this auto-sized label wraps a long
        /// description at 380 pixels and grows downward.
        /// </summary>
        private readonly Label _description = new Label { AutoSize = true, MaximumSize = new Size(380, 0) };
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
        private readonly TextBox _existingPass = new TextBox { UseSystemPasswordChar = true, Width = 240 };
        private readonly TextBox _pass1 = new TextBox { UseSystemPasswordChar = true, Width = 240 };
        private readonly TextBox _pass2 = new TextBox { UseSystemPasswordChar = true, Width = 240 };
        /// <summary>
        /// Only the hint is shown in plain text; the three password boxes mask what is typed.
        /// </summary>
        private readonly TextBox _hint = new TextBox { Width = 240 };
        private readonly Button _ok = new Button { Text = "OK" };
        private readonly Button _cancel = new Button { Text = "Cancel" };

        public SetPasswordView()
        {
            ViewModelType = typeof(SetPasswordDialogViewModel);
            Size = new Size(420, 260);
            // Right-to-left flow puts the first button added (_cancel) at the far right, with OK
            // to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(_cancel);
            buttons.Controls.Add(_ok);
            Controls.Add(_table);
            Controls.Add(buttons);
        }

        private SetPasswordDialogViewModel SetPasswordDialogViewModel
        {
            // A view model of another type makes this cast throw.
            get { return (SetPasswordDialogViewModel)ViewModel; }
        }

        public IDialogViewModel DialogViewModel
        {
            get { return SetPasswordDialogViewModel; }
        }

        public IButtonControl AcceptButton
        {
            get { return _ok; }
        }

        public IButtonControl CancelButton
        {
            get { return _cancel; }
        }

        protected override void BindViewModel()
        {
            var viewModel = SetPasswordDialogViewModel;
            _heading.Text = viewModel.Heading;
            // Joins the view model's own description (only when it applies) with Pass1's
            // Description, one per line, skipping null or empty parts; with a single non-empty
            // part no blank line appears.
            _description.Text = string.Join(System.Environment.NewLine, new[] { viewModel.Description.IsApplicable ? viewModel.Description.ValueT : null, viewModel.Pass1.Description }.Where(x => !string.IsNullOrEmpty(x)));
            // Only the fields that apply show.
            _table.Controls.Clear();
            _table.Controls.Add(_heading, 0, 0);
            _table.SetColumnSpan(_heading, 2);
            _table.Controls.Add(_description, 0, 1);
            _table.SetColumnSpan(_description, 2);
            // The table was cleared above, so binding again does not duplicate rows; a field that
            // does not apply gets no row at all.
            if (viewModel.ExistingPass.IsApplicable)
                AddRow("Existing password", _existingPass);
            if (viewModel.Pass1.IsApplicable)
                AddRow("Password", _pass1);
            if (viewModel.Pass2.IsApplicable)
                AddRow("Confirm password", _pass2);
            if (viewModel.Hint.IsApplicable)
                AddRow("Hint", _hint);
            // A view model MaxLength of 0 means no limit, as in the view model's hint rule, so the
            // text box falls back to 32767, the TextBox default.
            _hint.MaxLength = viewModel.Hint.MaxLength == 0 ? 32767 : viewModel.Hint.MaxLength;
            ControlBindings.AddBinding(_existingPass, x => x.Text, viewModel.ExistingPass, x => x.ValueT);
            ControlBindings.AddBinding(_pass1, x => x.Text, viewModel.Pass1, x => x.ValueT);
            ControlBindings.AddBinding(_pass2, x => x.Text, viewModel.Pass2, x => x.ValueT);
            ControlBindings.AddBinding(_hint, x => x.Text, viewModel.Hint, x => x.ValueT);
            ControlBindings.AddCommandBinding(_ok, viewModel.OkCommand, BindingOptions.OneWay);
            ControlBindings.AddCommandBinding(_cancel, viewModel.CancelCommand, BindingOptions.OneWay);
        }

        protected override void UnbindViewModel()
        {
            // Removes the bindings added in BindViewModel, so a later bind does not add a second
            // set on top of them.
            ControlBindings.Clear();
        }

        private void AddRow(string text, Control editor)
        {
            // The heading and description fill row 0 and row 1 and each row adds two controls.
            // With 2 controls in the table the first editor goes to row 2, and with 4 controls the
            // next goes to row 3.
            var row = _table.Controls.Count / 2 + 1;
            _table.Controls.Add(new Label { Text = text, AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, row);
            _table.Controls.Add(editor, 1, row);
        }
    }
}
