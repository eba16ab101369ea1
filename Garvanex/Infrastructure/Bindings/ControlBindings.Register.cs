using System;

namespace Garvanex.Infrastructure.Bindings
{
    public partial class ControlBindings
    {
        /// <summary>Keeps a helper of the bindings (an error manager...) until Clear, which disposes it.</summary>
        public void Register(IDisposable item)
        {
            _removers.Add(item.Dispose);
        }
    }
}
