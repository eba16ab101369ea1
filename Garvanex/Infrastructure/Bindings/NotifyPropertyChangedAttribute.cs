using System;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>Says whether a view model property raises PropertyChanged when it is set.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotifyPropertyChangedAttribute : Attribute
    {
        public NotifyPropertyChangedAttribute(bool notify = true)
        {
            Notify = notify;
        }

        public bool Notify { get; }
    }
}
