/*
 * Hosts a wizard view model: when one binds, the four footer buttons are bound to its navigation
 * commands, its PropertyChanged is watched, and the current step is shown. ShowStep sets each
 * button's visibility from the current step's offered commands. It then finds the step's view type
 * through the View attribute of its ViewKind and swaps that view into the content panel. A view is
 * created the first time its type is needed, bound to the whole wizard and kept in _views for
 * later steps. Unbinding detaches the handler and clears the bindings, and Dispose unbinds and
 * disposes every cached view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garvanex.Controls.Controls;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Views.Wizards
{
    /// <summary>
    /// The dialog view of a wizard: the view of the displayed step (the View attribute of its view
    /// kind names it; one view per type, bound to the wizard) above a row with a button for each
    /// navigation command the step offers.
    /// </summary>
    public class WizardView : GarvanexXtraView, IDialogView
    {
        /// <summary>
        /// One view per view type; a view that is swapped out stays here, so returning to a step of
        /// that type reuses the same instance.
        /// </summary>
        private readonly Dictionary<Type, GarvanexXtraView> _views = new Dictionary<Type, GarvanexXtraView>();
        private readonly Panel _content = new Panel { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel _footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
        private readonly Button _cancel = new Button { Text = "Cancel", AutoSize = true };
        private readonly Button _ok = new Button { Text = "OK", AutoSize = true };
        private readonly Button _next = new Button { Text = "Next >", AutoSize = true };
        private readonly Button _previous = new Button { Text = "< Back", AutoSize = true };

        public WizardView()
        {
            ViewModelType = typeof(WizardViewModelBase);
            Size = new Size(720, 520);
            // Right-to-left flow places Cancel at the far right, then OK and Next, with Back at
            // the left.
            _footer.Controls.AddRange(new Control[] { _cancel, _ok, _next, _previous });
            Controls.Add(_content);
            Controls.Add(_footer);
            ViewModelBinding += (s, e) =>
            {
                ControlBindings.AddCommandBinding(_previous, Wizard, x => x.PreviousCommand);
                ControlBindings.AddCommandBinding(_next, Wizard, x => x.NextCommand);
                ControlBindings.AddCommandBinding(_ok, Wizard, x => x.OkCommand);
                ControlBindings.AddCommandBinding(_cancel, Wizard, x => x.CancelCommand);
                // This subscription is removed when unbinding; otherwise a wizard that was
                // replaced would still drive this view.
                Wizard.PropertyChanged += Wizard_PropertyChanged;
                ShowStep();
            };
            ViewModelUnbinding += (s, e) =>
            {
                Wizard.PropertyChanged -= Wizard_PropertyChanged;
                ControlBindings.Clear();
            };
        }

        public WizardViewModelBase Wizard
        {
            get { return (WizardViewModelBase)ViewModel; }
        }

        public IDialogViewModel DialogViewModel
        {
            get { return Wizard; }
        }

        public IButtonControl AcceptButton
        {
            // The wizard gives no accept button, only a cancel button.
            get { return null; }
        }

        public IButtonControl CancelButton
        {
            get { return _cancel; }
        }

        /// <summary>The view of the displayed step.</summary>
        public GarvanexXtraView StepView { get; private set; }

        private void Wizard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null property name means every property may have changed, so the step is
            // shown again then too.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "DisplayStep")
            {
                // Controls may only be touched on the thread that created them, so a change raised
                // on another thread is queued to that thread with BeginInvoke, which does not
                // wait.
                if (InvokeRequired)
                    BeginInvoke(new Action(ShowStep));
                else
                    ShowStep();
            }
        }

        private void ShowStep()
        {
            var wizard = Wizard;
            if (wizard == null)
                return;
            // A button shows only if the wizard created that command (CreateNavigationCommands can
            // skip it) and the current step offers it.
            _previous.Visible = wizard.PreviousCommand != null && wizard.Offers(Commands.Previous);
            _next.Visible = wizard.NextCommand != null && wizard.Offers(Commands.Next);
            _ok.Visible = wizard.OkCommand != null && wizard.Offers(Commands.Ok);
            _cancel.Visible = wizard.CancelCommand != null && wizard.Offers(Commands.Cancel);
            // Before Start there is no DisplayStep, so no view type is found and the content is
            // left as it is; a ViewKind that is not an enum makes the cast throw.
            var viewType = wizard.DisplayStep == null ? null : ViewAttribute.GetViewType((Enum)wizard.DisplayStep.ViewKind);
            // The buttons were already updated above; only the view swap is skipped when the new
            // step uses the view type already shown.
            if (viewType == null || StepView?.GetType() == viewType)
                return;
            GarvanexXtraView view;
            if (!_views.TryGetValue(viewType, out view))
            {
                // The view type needs a public parameterless constructor for
                // Activator.CreateInstance.
                _views.Add(viewType, view = (GarvanexXtraView)Activator.CreateInstance(viewType));
                view.Dock = DockStyle.Fill;
                view.ViewModel = wizard;
            }
            // The old view is taken off the panel but not disposed; it stays cached in _views.
            _content.Controls.Clear();
            _content.Controls.Add(view);
            StepView = view;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ViewModel = null;
                // Cached views that are not on display are not child controls, so base.Dispose
                // would not reach them; each one is unbound and disposed here.
                foreach (var view in _views.Values)
                {
                    view.ViewModel = null;
                    view.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
