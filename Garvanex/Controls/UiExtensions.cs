namespace Garvanex.Controls
{
    public static class UiExtensions
    {
        /// <summary>The text with the product's names in place of its [ProductName...] tokens.</summary>
        public static string ToUi(this string text)
        {
            return global::Garvanex.UiGlobals.ToUi(text);
        }
    }
}
