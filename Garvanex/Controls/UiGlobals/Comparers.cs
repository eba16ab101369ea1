using System;
using System.Collections.Generic;

namespace Garvanex.Controls.UiGlobals
{
    public static class Comparers
    {
        /// <summary>Compares texts as the user reads them: by the current culture, ignoring case.</summary>
        public static readonly IComparer<string> DefaultStringComparer = StringComparer.CurrentCultureIgnoreCase;
    }
}
