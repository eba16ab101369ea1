/*
 * Lets the user pick a finish option with one radio button per FinishOption value, the value being
 * kept in the button's Tag. Each button is checked from the view model's Option, and when the user
 * checks it, it writes its value back. Buttons in one container uncheck each other, so only one
 * option shows at a time.
 */
using System.Windows.Forms;
using Garvanex.ArchiveBackupWizard.Properties;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>Finish options page: what to do with the stopped download.</summary>
    public class FinishOptionView : PageView
    {
        private readonly FlowLayoutPanel _options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };

        public FinishOptionView()
        {
            HeaderCaption = Resources.FinishOptionView_Caption;
            // BindViewModel reads each button's Tag as its FinishOption, so adding an option here
            // needs nothing more in the binding.
            _options.Controls.Add(new RadioButton { Text = Resources.FinishOptionView_Continue, Tag = FinishOption.Continue, AutoSize = true });
            _options.Controls.Add(new RadioButton { Text = Resources.FinishOptionView_SaveSession, Tag = FinishOption.SaveSession, AutoSize = true });
            _options.Controls.Add(new RadioButton { Text = Resources.FinishOptionView_SaveFiles, Tag = FinishOption.SaveFiles, AutoSize = true });
            _options.Controls.Add(new RadioButton { Text = Resources.FinishOptionView_Cleanup, Tag = FinishOption.Cleanup, AutoSize = true });
            _panel.Controls.Add(_options);
        }

        protected override void BindViewModel()
        {
            var viewModel = ArchiveBackupViewModel.FinishOption;
            foreach (RadioButton option in _options.Controls)
            {
                // Each button captures its own value, so its handler and its binding compare and
                // write that button's option.
                var value = (FinishOption)option.Tag;
                ControlBindings.AddOneWayBinding(option, x => x.Checked, viewModel, x => x.Option, x => x == value);
                option.CheckedChanged += (sender, e) =>
                {
                    // CheckedChanged also fires on the button being unchecked. Only the newly
                    // checked one writes, so the old choice never overwrites the new one.
                    if (option.Checked)
                        viewModel.Option = value;
                };
            }
        }
    }
}
