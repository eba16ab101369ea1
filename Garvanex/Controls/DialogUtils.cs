using System;
using System.Windows.Forms;

namespace Garvanex.Controls
{
    public static class DialogUtils
    {
        /// <summary>
        /// Shows the exception's message and details; Abort ends the program, Retry and Ignore go on.
        /// </summary>
        public static DialogResult ShowExceptionDialog(Exception exception, string caption)
        {
            return MessageBox.Show(exception.Message + Environment.NewLine + Environment.NewLine + exception,
                caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
        }
    }
}
