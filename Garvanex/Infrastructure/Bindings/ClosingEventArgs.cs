using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>Asks a dialog view model whether the user may close its dialog; Cancel keeps it open.</summary>
    public class ClosingEventArgs : CancelEventArgs
    {
    }
}
