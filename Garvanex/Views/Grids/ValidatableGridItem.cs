using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Views.Grids
{
    /// <summary>A grid row with validation rules of its own (a grid shows their errors in the row's cells).</summary>
    public class ValidatableGridItem : ValidatableViewModel
    {
        public ValidatableGridItem(ValidatableViewModel owner)
        {
            Owner = owner;
        }

        [NotifyPropertyChanged(false)]
        public ValidatableViewModel Owner { get; private set; }
    }
}
