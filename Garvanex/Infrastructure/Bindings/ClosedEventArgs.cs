using System;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>How a dialog view model closed: with success (OK) or not (cancelled).</summary>
    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }
}
