namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>Which validation errors a view shows for its view model.</summary>
    public enum ValidationType
    {
        /// <summary>None.</summary>
        None,
        /// <summary>The errors of the properties that changed since the view was bound.</summary>
        LiveDataError,
        /// <summary>The errors of every property, from the start.</summary>
        All,
    }
}
