using System;
using System.Linq.Expressions;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// One edited value as a sub-model: Value for the editor, ValueT typed, whether it applies (a view
    /// hides what doesn't), its longest length and its description, with rules of its own.
    /// </summary>
    public class Property<T> : ValidatableViewModel
    {
        private T _value;
        private bool _isApplicable = true;

        public object Value
        {
            get { return _value; }
            set { ValueT = value == null ? default(T) : (T)value; }
        }

        public T ValueT
        {
            get { return _value; }
            set
            {
                if (SetField2(ref _value, value))
                    OnPropertyChanged("Value");
            }
        }

        public bool IsApplicable
        {
            get { return _isApplicable; }
            set { SetField2(ref _isApplicable, value); }
        }

        /// <summary>The longest value, 0 for no limit.</summary>
        public int MaxLength { get; set; }

        public string Description { get; set; }

        public new void AddValidationRule<TProperty, TValue>(Expression<Func<TProperty>> property, Func<TValue> value, Func<TValue, bool> isValid, Func<TValue, string> message)
        {
            base.AddValidationRule(property, value, isValid, message);
        }
    }

    public class StringProperty : Property<string>
    {
    }

    public class DateTimeProperty : Property<DateTime>
    {
    }
}
