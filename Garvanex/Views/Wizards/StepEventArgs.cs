using System;

namespace Garvanex.Views.Wizards
{
    /// <summary>An exception that a step's delegate threw.</summary>
    public class StepErrorEventArgs : EventArgs
    {
        public StepErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
