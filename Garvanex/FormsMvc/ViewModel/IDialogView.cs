using System.Windows.Forms;

namespace Garvanex.FormsMvc.ViewModel
{
    /// <summary>A view that the dialog host shows in a form: its view model and its Enter and Esc buttons.</summary>
    public interface IDialogView
    {
        IDialogViewModel DialogViewModel { get; }

        IButtonControl AcceptButton { get; }

        IButtonControl CancelButton { get; }
    }
}
