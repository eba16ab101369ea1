/*
 * Lays out the hardware wizard's pages on one StepView base. Each page passes its caption and GPU
 * table mode and adds its own controls to the row below the table. On binding, the table is given
 * the wizard's GpuTable. Button commands and combo box bindings are attached only when a view
 * model is bound, because they need the HardwareWizardViewModel the page is bound to.
 */
using System;
using System.Windows.Forms;

namespace Garvanex.Wizards.Wizards.HardwareWizard.Views
{
    /// <summary>A page of the hardware wizard: its caption, the GPU table in one mode and a row of controls below it.</summary>
    public class StepView : PageView
    {
        protected readonly GpuTableView _table = new GpuTableView { Dock = DockStyle.Fill };
        protected readonly FlowLayoutPanel _bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };

        protected StepView(string caption, GpuTableView.TableMode mode)
        {
            _header.Text = caption;
            _table.Mode = mode;
            _panel.Controls.Add(_table);
            // Docking runs from the last added control to the first, so the button row takes the
            // bottom edge and the table fills what remains.
            _panel.Controls.Add(_bottom);
            ViewModelBinding += (s, e) => _table.ViewModel = Wizard.GpuTable;
            ViewModelUnbinding += (s, e) => _table.ViewModel = null;
        }

        protected HardwareWizardViewModel Wizard
        {
            get { return (HardwareWizardViewModel)ViewModel; }
        }

        /// <summary>A button in the row below the table, bound to the wizard's command.</summary>
        protected void AddButton(string text, Func<HardwareWizardViewModel, Garvanex.Infrastructure.Bindings.Commands.ICommand> command)
        {
            var button = new Button { Text = text, AutoSize = true };
            _bottom.Controls.Add(button);
            // The command is fetched from the wizard each time a view model is bound, so a button
            // bound again to another wizard uses that wizard's command.
            ViewModelBinding += (s, e) => ControlBindings.AddCommandBinding(button, command(Wizard), Garvanex.Infrastructure.Bindings.BindingOptions.OneWay);
        }
    }

    /// <summary>The GPUs as they are set up; this user may not change them.</summary>
    public class ViewStepView : StepView
    {
        public ViewStepView() : base("GPU decoding setup", GpuTableView.TableMode.View)
        {
            AddButton("Run as administrator", x => x.ElevateCommand);
        }
    }

    /// <summary>Which GPUs decode, which one renders; Apply saves.</summary>
    public class ManageStepView : StepView
    {
        private readonly ComboBox _rendering = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, FormattingEnabled = true };

        public ManageStepView() : base("Choose the decoding and rendering GPUs", GpuTableView.TableMode.Status)
        {
            _bottom.Controls.Add(new Label { Text = "Rendering GPU:", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 8, 3, 3) });
            _bottom.Controls.Add(_rendering);
            AddButton("Apply", x => x.ApplyCommand);
            AddButton("Show log", x => x.ShowLogCommand);
            // The list holds GPU ids. Each is displayed as the wizard's name for it, or as the id
            // itself while no wizard is bound or the name is null.
            _rendering.Format += (s, e) => e.Value = Wizard?.GetGpuName((string)e.ListItem) ?? e.ListItem;
            // SelectionChangeCommitted fires only on a user's choice, not when the one-way binding
            // below sets SelectedItem, so the wizard's own update is not written back to it.
            _rendering.SelectionChangeCommitted += (s, e) => Wizard.RenderingDeviceId = (string)_rendering.SelectedItem;
            ViewModelBinding += (s, e) =>
            {
                _rendering.DataSource = Wizard.RenderingDevicesInterfaceIds;
                ControlBindings.AddOneWayBinding(_rendering, x => x.SelectedItem, Wizard, x => x.RenderingDeviceId, x => (object)x);
            };
            ViewModelUnbinding += (s, e) => _rendering.DataSource = null;
        }
    }

    /// <summary>Which GPUs to test.</summary>
    public class TestStepView : StepView
    {
        public TestStepView() : base("Choose the GPUs to test", GpuTableView.TableMode.Test)
        {
        }
    }

    /// <summary>The running test: each GPU's progress and the tester's log.</summary>
    public class TestProgressStepView : StepView
    {
        private readonly LogView _log = new LogView { Dock = DockStyle.Bottom, Height = 160 };

        public TestProgressStepView() : base("Testing the GPUs", GpuTableView.TableMode.TestProgress)
        {
            // Because it is added after the button row, the log is docked first and sits below
            // that row at the bottom edge.
            _panel.Controls.Add(_log);
            ViewModelBinding += (s, e) => _log.ViewModel = Wizard.LogViewModel;
            ViewModelUnbinding += (s, e) => _log.ViewModel = null;
        }
    }
}
