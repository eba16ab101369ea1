using System.Windows.Forms;
using Garvanex.Controls.Controls;
using Garvanex.Controls.Layouts;
using Garvanex.Controls.UserControls;
using Garvanex.ArchiveBackupWizard.Properties;

namespace Garvanex.ArchiveBackupWizard
{
  partial class PageView
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    protected GarvanexViewHeaderControl _header;
    protected GarvanexPanel _panel;
    private GarvanexFlowLayoutPanel _headerCommandFlow;
    private GarvanexHeaderIconButton _help;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageView));
      this._header = new Garvanex.Controls.UserControls.GarvanexViewHeaderControl();
      this._headerCommandFlow = new Garvanex.Controls.Layouts.GarvanexFlowLayoutPanel();
      this._help = new Garvanex.Controls.Controls.GarvanexHeaderIconButton();
      this._panel = new Garvanex.Controls.Controls.GarvanexPanel();
      this._header.ControlPanel.SuspendLayout();
      this._headerCommandFlow.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._panel)).BeginInit();
      this.SuspendLayout();
      // 
      // _header
      // 
      resources.ApplyResources(this._header, "_header");
      // 
      // _header.Panel
      // 
      resources.ApplyResources(this._header.ControlPanel, "_header.Panel");
      this._header.ControlPanel.Controls.Add(this._headerCommandFlow);
      this._header.ControlPanel.Name = "Panel";
      this._header.HeaderMode = Garvanex.Controls.UserControls.GarvanexViewHeaderControl.ViewHeaderControlMode.FormHeader;
      this._header.IsFormHeader = true;
      this._header.Name = "_header";
      this._header.TabStop = false;
      // 
      // _headerCommandFlow
      // 
      resources.ApplyResources(this._headerCommandFlow, "_headerCommandFlow");
      this._headerCommandFlow.Controls.Add(this._help);
      this._headerCommandFlow.Name = "_headerCommandFlow";
      // 
      // _help
      // 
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
      // 
      // _panel
      // 
      resources.ApplyResources(this._panel, "_panel");
      this._panel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this._panel.ContentImage = ((System.Drawing.Image)(resources.GetObject("_panel.ContentImage")));
      this._panel.ContentImageAlignment = System.Drawing.ContentAlignment.TopLeft;
      this._panel.ContentImageOffset = new System.Drawing.Point(20, 20);
      this._panel.Name = "_panel";
      // 
      // PageView
      // 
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

    #endregion
  }
}
