using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Controls.Controls
{
    /// <summary>
    /// The base of the product's views: a user control that shows a view model. Setting ViewModel
    /// unbinds the old one (ViewModelUnbinding, UnbindViewModel) and binds the new one
    /// (ViewModelBinding, BindViewModel, ViewModelBound). ViewModelType, when set, is the type the
    /// view accepts.
    /// </summary>
    public class GarvanexXtraView : UserControl, IView
    {
        private object _viewModel;

        public GarvanexXtraView()
        {
            ControlBindings = new ControlBindings();
        }

        public event EventHandler ViewModelBinding;

        public event EventHandler ViewModelBound;

        public event EventHandler ViewModelUnbinding;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (ReferenceEquals(_viewModel, value))
                    return;
                if (value != null && ViewModelType != null && !ViewModelType.IsInstanceOfType(value))
                    throw new ArgumentException(string.Format("{0} shows {1}, not {2}.", GetType().Name, ViewModelType.Name, value.GetType().Name));
                if (_viewModel != null)
                {
                    ViewModelUnbinding?.Invoke(this, EventArgs.Empty);
                    UnbindViewModel();
                }
                _viewModel = value;
                if (_viewModel != null)
                {
                    ViewModelBinding?.Invoke(this, EventArgs.Empty);
                    BindViewModel();
                    ViewModelBound?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Type ViewModelType { get; set; }

        protected ControlBindings ControlBindings { get; private set; }

        /// <summary>A form that shows this view (with its dialog view model when the view is an IDialogView).</summary>
        public DialogViewForm CreateDialog()
        {
            return new DialogViewForm(this);
        }

        protected virtual void BindViewModel()
        {
        }

        protected virtual void UnbindViewModel()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // A disposed view lets go of its view model.
            if (disposing)
            {
                ViewModel = null;
                ControlBindings.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
