using System;
using System.Windows.Forms;
using Garvanex.FormsMvc.ViewModel;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Properties;

namespace Garvanex.Controls
{
    public static partial class DialogUtils
    {
        /// <summary>
        /// Shows the exception's message and details; Abort ends the program, Retry and Ignore go on.
        /// </summary>
        public static DialogResult ShowExceptionDialog(Exception exception, string caption)
        {
            return MessageBox.Show(exception.Message + Environment.NewLine + Environment.NewLine + exception,
                caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
        }

        /// <summary>Shows the view in a modal dialog until its view model closes it; returns how it closed.</summary>
        public static ClosedEventArgs ShowDialogView(IDialogView view, IWin32Window owner)
        {
            using (var form = new DialogViewForm((Control)view))
            {
                form.ShowDialog(owner);
                return form.Result;
            }
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, Resources.Dialog_Caption_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
