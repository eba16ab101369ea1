/*
 * Base view for a hardware wizard page. It shows a form-style header whose command strip holds a
 * help button, above a borderless panel that draws a content image 20 pixels in from its top-left
 * corner. Binding a view model ties the help button to its HelpCommand, and unbinding clears all
 * control bindings, so the view can later be bound to another view model.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Garvanex.Controls.UserControls;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public class PageView : Garvanex.Controls.Controls.GarvanexXtraView
    {
        public PageView()
        {
            InitializeComponent();
            ViewModelBinding += PageView_ViewModelBinding;
            ViewModelUnbinding += PageView_ViewModelUnbinding;
        }

        private void PageView_ViewModelUnbinding(object sender, System.EventArgs e)
        {
            ControlBindings.Clear();
        }

        private void PageView_ViewModelBinding(object sender, System.EventArgs e)
        {
            // The cast throws if the bound view model is not a HardwareWizardViewModel.
            var viewModel = (HardwareWizardViewModel)ViewModel;
            ControlBindings.AddCommandBinding(_help, viewModel, x => x.HelpCommand);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Garvanex.Wizards.Wizards.HardwareWizard.PageView));
            this._header = new Garvanex.Controls.UserControls.GarvanexViewHeaderControl();
            this._headerCommandFlow = new Garvanex.Controls.Layouts.GarvanexFlowLayoutPanel();
            this._help = new Garvanex.Controls.Controls.GarvanexHeaderIconButton();
            this._panel = new Garvanex.Controls.Controls.GarvanexPanel();
            this._header.ControlPanel.SuspendLayout();
            this._headerCommandFlow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._panel)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this._header, "_header");
            resources.ApplyResources(this._header.ControlPanel, "_header.Panel");
            this._header.ControlPanel.Controls.Add(((System.Windows.Forms.Control)(this._headerCommandFlow)));
            this._header.ControlPanel.Name = "Panel";
            this._header.HeaderMode = Garvanex.Controls.UserControls.GarvanexViewHeaderControl.ViewHeaderControlMode.FormHeader;
            this._header.IsFormHeader = true;
            this._header.Name = "_header";
            this._header.TabStop = false;
            resources.ApplyResources(this._headerCommandFlow, "_headerCommandFlow");
            this._headerCommandFlow.Controls.Add(this._help);
            this._headerCommandFlow.Name = "_headerCommandFlow";
            this._help.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("_help.Appearance.DisabledImage")));
            this._help.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("_help.Appearance.HoverImage")));
            this._help.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("_help.Appearance.Image")));
            this._help.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("_help.Appearance.PressedImage")));
            this._help.DialogResult = System.Windows.Forms.DialogResult.None;
            this._help.Image = ((System.Drawing.Image)(resources.GetObject("_help.Image")));
            this._help.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this._help.Inflate = 0;
            this._help.IsRounded = false;
            resources.ApplyResources(this._help, "_help");
            this._help.Name = "_help";
            resources.ApplyResources(this._panel, "_panel");
            this._panel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._panel.ContentImage = ((System.Drawing.Image)(resources.GetObject("_panel.ContentImage")));
            this._panel.ContentImageAlignment = System.Drawing.ContentAlignment.TopLeft;
            this._panel.ContentImageOffset = new System.Drawing.Point(20, 20);
            this._panel.Name = "_panel";
            this.Controls.Add(this._panel);
            this.Controls.Add(this._header);
            resources.ApplyResources(this, "$this");
            this.Name = "PageView";
            this._header.ControlPanel.ResumeLayout(false);
            this._header.ControlPanel.PerformLayout();
            this._headerCommandFlow.ResumeLayout(false);
            this._headerCommandFlow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._panel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Components
        private IContainer components;
        protected Garvanex.Controls.UserControls.GarvanexViewHeaderControl _header;
        protected Garvanex.Controls.Controls.GarvanexPanel _panel;
        private Garvanex.Controls.Layouts.GarvanexFlowLayoutPanel _headerCommandFlow;
        private Garvanex.Controls.Controls.GarvanexHeaderIconButton _help;
        #endregion

        #region Disposing
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
}
