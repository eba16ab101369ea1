using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.Views.Passwords
{
    /// <summary>
    /// The dialog that sets a password: the existing password (when it applies), the new one typed
    /// twice, and a hint. OK closes it only when every rule holds, else it tells why.
    /// </summary>
    public class SetPasswordDialogViewModel : ValidatableViewModel
    {
        public SetPasswordDialogViewModel()
        {
            ExistingPass = new StringProperty();
            Pass1 = new StringProperty();
            Pass2 = new StringProperty();
            Hint = new StringProperty();
            Description = new StringProperty();
            RegisterSubModel(ExistingPass, () => ExistingPass);
            RegisterSubModel(Pass1, () => Pass1);
            RegisterSubModel(Pass2, () => Pass2);
            RegisterSubModel(Hint, () => Hint);
            Pass2.AddValidationRule(() => Pass2.Value, () => Pass2.ValueT, x => (x ?? "") == (Pass1.ValueT ?? ""), x => Properties.Resources.SetPasswordDialogViewModel_Passwords_differ);
            Hint.AddValidationRule(() => Hint.Value, () => Hint.ValueT, x => Hint.MaxLength == 0 || (x ?? "").Length <= Hint.MaxLength,
                x => string.Format(Properties.Resources.SetPasswordDialogViewModel_Hint_too_long_Format, Hint.MaxLength));
            // The dialog is valid when each property that applies holds its own rules.
            AddValidationRule(() => ExistingPass, () => ExistingPass, x => !x.IsApplicable || x.Validate(), x => x.Error);
            AddValidationRule(() => Pass1, () => Pass1, x => !x.IsApplicable || x.Validate(), x => x.Error);
            AddValidationRule(() => Pass2, () => Pass2, x => !x.IsApplicable || x.Validate(), x => x.Error);
            AddValidationRule(() => Hint, () => Hint, x => !x.IsApplicable || x.Validate(), x => x.Error);
            OkCommand = new HardCommand(ExecuteOkCommand);
            RegisterCommand(OkCommand);
            CancelCommand = new HardCommand(() => Close(false));
            RegisterCommand(CancelCommand);
        }

        public string Heading { get; set; }

        public StringProperty Description { get; private set; }

        public StringProperty ExistingPass { get; private set; }

        public StringProperty Pass1 { get; private set; }

        /// <summary>The new password again.</summary>
        public StringProperty Pass2 { get; private set; }

        public StringProperty Hint { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        private void ExecuteOkCommand()
        {
            if (!Validate())
            {
                RaiseValidationError();
                return;
            }
            Close(true);
        }

        /// <summary>The owner keeps this view model and shows the dialog again later, so it opens anew once closed.</summary>
        protected override void OnClosed(ClosedEventArgs e)
        {
            base.OnClosed(e);
            Reopen();
        }
    }
}
