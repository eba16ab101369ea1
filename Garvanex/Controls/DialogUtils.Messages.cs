/*
 * Shows message boxes through a custom form that a CancellationToken can close. ShowConfirmation
 * joins the question and the info with a blank line and passes them to ShowMessageBox with Yes and
 * No. ShowMessageBox returns Cancel at once for a token already cancelled. Otherwise it shows
 * MessageForm modally while a token registration posts a Cancel result to it. MessageForm lays out
 * an icon, the text and one button per result of the MessageBoxButtons value.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Garvanex.Controls
{
    public static partial class DialogUtils
    {
        /// <summary>Asks the question (with the info below it) with Yes and No; a cancelled token closes it with Cancel.</summary>
        public static DialogResult ShowConfirmation(string question, string info, string caption, MessageBoxIcon icon, CancellationToken token = default(CancellationToken))
        {
            // Button2 makes No the AcceptButton, so Enter does not confirm by default.
            return ShowMessageBox(caption, question + Environment.NewLine + Environment.NewLine + info, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button2, token);
        }

        /// <summary>A message box that a cancelled token closes with Cancel (also when it is cancelled before it shows).</summary>
        public static DialogResult ShowMessageBox(string caption, string text, MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK, MessageBoxIcon messageBoxIcon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1, CancellationToken token = default(CancellationToken))
        {
            // Without this check, a token cancelled before the form exists would never close it.
            if (token.IsCancellationRequested)
                return DialogResult.Cancel;
            // Inner usings are disposed first, so the registration ends before the form is
            // disposed. The callback uses BeginInvoke to set DialogResult on the form's thread,
            // which closes the modal form and makes ShowDialog return Cancel.
            using (var form = new MessageForm(caption, text, messageBoxButtons, messageBoxIcon, defaultButton))
            using (token.Register(() => form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.Cancel))))
                return form.ShowDialog();
        }

        /// <summary>The form of ShowMessageBox: icon, text and a button for each result.</summary>
        public class MessageForm : Form
        {
            public MessageForm(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = MaximizeBox = ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                var table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12) };
                // Asterisk, Hand, Stop and Exclamation share the values of Information, Error and
                // Warning, so they map too. None gives null, and the PictureBox is hidden.
                var image = icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning : icon == MessageBoxIcon.Question ? SystemIcons.Question : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
                table.Controls.Add(new PictureBox { Image = image?.ToBitmap(), Size = new Size(40, 40), Visible = image != null }, 0, 0);
                // The 440-pixel maximum width wraps long text; the height of 0 leaves it
                // unbounded.
                table.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(440, 0), Margin = new Padding(6) }, 1, 0);
                var flow = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
                table.Controls.Add(flow, 0, 1);
                table.SetColumnSpan(flow, 2);
                // OK and any value not listed here fall through to a single OK button.
                var results = buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                    : buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
                    : buttons == MessageBoxButtons.YesNoCancel ? new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }
                    : buttons == MessageBoxButtons.AbortRetryIgnore ? new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }
                    : buttons == MessageBoxButtons.RetryCancel ? new[] { DialogResult.Retry, DialogResult.Cancel }
                    : new[] { DialogResult.OK };
                // Adding in reverse into a right-to-left flow puts the buttons in array order from
                // left to right, for example Yes, No, Cancel.
                for (var i = results.Length - 1; i >= 0; i--)
                {
                    // The button's DialogResult closes the modal form with that result; its
                    // caption is the enum name.
                    var button = new Button { Text = results[i].ToString(), DialogResult = results[i], Name = results[i].ToString() };
                    flow.Controls.Add(button);
                    // Shift binds tighter than ==, so Button1, Button2 and Button3 give indexes 0,
                    // 1 and 2. Button3 with only two buttons matches nothing, and no AcceptButton
                    // is set.
                    if (i == (int)defaultButton >> 8)
                        AcceptButton = button;
                }
                Controls.Add(table);
            }
        }
    }
}
