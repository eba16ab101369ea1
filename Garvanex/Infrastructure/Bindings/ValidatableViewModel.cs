using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// A view model with validation rules whose view shows their errors (which ones, Validation
    /// says). Update raises Updating and then updates the state; a sub-model registered with
    /// RegisterSubModel updates its owner when it changes.
    /// </summary>
    public class ValidatableViewModel : DialogViewModel
    {
        public event EventHandler Updating;

        [NotifyPropertyChanged(false)]
        public ValidationType Validation { get; set; }

        /// <summary>Whether every rule holds now.</summary>
        [NotifyPropertyChanged(false)]
        public bool IsValid
        {
            get { return Validate(); }
        }

        /// <summary>Tells the owner that this view model changed: Updating, then UpdateState.</summary>
        public void Update()
        {
            Updating?.Invoke(this, EventArgs.Empty);
            UpdateState();
        }

        /// <summary>Makes a changed sub-model raise PropertyChanged for the property that holds it, and Update.</summary>
        public void RegisterSubModel<TSubModel>(TSubModel subModel, Expression<Func<TSubModel>> property)
            where TSubModel : INotifyPropertyChanged
        {
            var name = ReflectionHelpers.GetMember(property).Name;
            subModel.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(name);
                Update();
            };
        }

        protected bool SetField2<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty2(ref field, value, propertyName);
        }
    }
}
