using System.ComponentModel;
using Garvanex.Infrastructure.Bindings;

namespace Garvanex.Views.Grids
{
    /// <summary>The rows of a grid. Refresh makes the grid read every row again; a change of the rows updates the owner's state.</summary>
    public class GridViewModel<T>
    {
        public GridViewModel(ValidatableViewModel owner)
        {
            Owner = owner;
            Items = new BindingList<T>();
            Items.ListChanged += (s, e) => Owner?.UpdateState();
        }

        public ValidatableViewModel Owner { get; private set; }

        public BindingList<T> Items { get; private set; }

        public void Refresh()
        {
            Items.ResetBindings();
        }
    }
}
