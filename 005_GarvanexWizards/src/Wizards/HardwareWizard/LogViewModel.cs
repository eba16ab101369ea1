/*
 * Keeps the test log as a BindingList of LogEvents, each stamped with the local clock when it is
 * created, so that a bound list view sees every added line and every clear.
 */
using System;
using System.ComponentModel;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public enum EventSeverity
    {
        Default,
        Info,
        Success,
        Warning,
        Error
    }

    public class LogEvent
    {
        public LogEvent(string text, EventSeverity severity)
        {
            Time = DateTime.Now;
            Text = text;
            Severity = severity;
        }

        public DateTime Time { get; }

        public string Text { get; }

        public EventSeverity Severity { get; }

        /// <summary>
        /// For example, a line added at 14:03:07 with the text "GPU passed" prints as "14:03:07 GPU
        /// passed", without the date.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:HH:mm:ss} {1}", Time, Text);
        }
    }

    /// <summary>The lines of the test log, in the order they came.</summary>
    public class LogViewModel
    {
        public BindingList<LogEvent> Events { get; } = new BindingList<LogEvent>();

        public void AddLine(string text, EventSeverity severity)
        {
            Events.Add(new LogEvent(text, severity));
        }

        public void Clear()
        {
            Events.Clear();
        }
    }
}
