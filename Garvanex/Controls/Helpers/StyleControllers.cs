namespace Garvanex.Controls.Helpers
{
    public static class StyleControllers
    {
        /// <summary>The look of a control within its kind: a hint is grey, a cancel button is the dialog's Esc button.</summary>
        public enum Style
        {
            Default,
            Hint,
            CancelButton,
        }
    }
}
