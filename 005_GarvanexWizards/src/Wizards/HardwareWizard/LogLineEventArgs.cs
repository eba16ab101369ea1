/*
 * Event data for one log line: the text and the severity TestHandler assigns when it raises
 * LineLogged.
 */
using System;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public class LogLineEventArgs : EventArgs
    {
        public LogLineEventArgs(string text, EventSeverity severity)
        {
            Text = text;
            Severity = severity;
        }

        public EventSeverity Severity { get; private set; }

        public string Text { get; private set; }
    }
}
