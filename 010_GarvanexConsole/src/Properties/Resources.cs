using System.Drawing;

namespace Garvanex.Console.Properties
{
    /// <summary>The console's resources, embedded in VMSConsole.exe.</summary>
    internal static class Resources
    {
        /// <summary>The console's icon (a blank placeholder: the art is missing).</summary>
        internal static Icon console_256x256 =>
            new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Garvanex.Console.Resources.console_256x256.ico"));
    }
}
