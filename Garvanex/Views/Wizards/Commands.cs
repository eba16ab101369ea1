using System;

namespace Garvanex.Views.Wizards
{
    /// <summary>The navigation commands a wizard step offers; the wizard view shows a button for each.</summary>
    [Flags]
    public enum Commands
    {
        None = 0,
        Previous = 1,
        Next = 2,
        Ok = 4,
        Cancel = 8
    }
}
