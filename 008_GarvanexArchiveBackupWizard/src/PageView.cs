/*
 * Header part of a wizard page that shows a caption. While a view model is bound, it wires the
 * help button to HelpCommand, shows the caption with the step position, and reports property
 * errors. Unbinding clears those bindings and puts back the plain caption.
 */
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Garvanex.Controls;
using Garvanex.Controls.Controls;
using Garvanex.Controls.Helpers;
using Garvanex.Infrastructure;
using Garvanex.Infrastructure.Bindings;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Views.Wizards;

namespace Garvanex.ArchiveBackupWizard
{
  public partial class PageView : GarvanexXtraView
  {
    private string _caption;

    public PageView()
    {
      InitializeComponent();

      ViewModelType = typeof(WizardViewModelBase);
      ViewModelBinding += PageView_ViewModelBinding;
      ViewModelUnbinding += PageView_ViewModelUnbinding;
    }

    public ArchiveBackupViewModel ArchiveBackupViewModel
    {
      get { return (ArchiveBackupViewModel) ViewModel; }
    }

    [Localizable(true)]
    [Category("Appearance")]
    public string HeaderCaption
    {
      get { return _caption; }
      // Shows the caption exactly as set, without the step position.
      set
      {
        _caption = value;
        _header.Text = _caption;
      }
    }

    /// <summary>
    /// Counts index groups rather than steps: n is the number of distinct groups among indexed
    /// steps up to the current one, and m is the number over all steps. Both go into the format
    /// string with the caption. Example: groups 1, 1, 2, 3 with current index 2 give n = 2 and m =
    /// 3. A current step that is missing or unindexed gets the plain caption.
    /// </summary>
    private string GetIndexedCaption(ArchiveBackupViewModel model, string caption)
    {
      if (model.CurrentStep == null || !model.CurrentStep.IsIndexed)
        return caption.ToUi();

      var indexGroup =
        model.Steps.Take(model.CurrentStepIndex + 1)
          .Where(x => x.IsIndexed)
          .Select(x => x.IndexGroup)
          .Distinct()
          .Count();

      if (indexGroup == 0)
        return caption.ToUi();

      var indexCount =
        model.Steps.Where(x => x.IsIndexed)
          .Select(x => x.IndexGroup)
          .Distinct()
          .Count();

      return string.Format(Resources.WizardPageView_GetIndexedCaption_Format, indexGroup, indexCount, caption.ToUi());
    }

    private void PageView_ViewModelBinding(object sender, System.EventArgs e)
    {
      ControlBindings.AddCommandBinding(_help, ArchiveBackupViewModel, vm => vm.HelpCommand);

      // The converter ignores the DisplayStep value and rebuilds the caption from the model and
      // _caption.
      ControlBindings.AddOneWayBinding(
        _header,
        x => x.Text,
        ArchiveBackupViewModel,
        x => x.DisplayStep,
        x => GetIndexedCaption(ArchiveBackupViewModel, _caption));

      ControlBindings.Register(
        new DxPropertyErrorManager(this) {DataSource = ViewModel});
    }

    private void PageView_ViewModelUnbinding(object sender, System.EventArgs e)
    {
      ControlBindings.Clear();
      _header.Text = _caption;
    }
  }
}
