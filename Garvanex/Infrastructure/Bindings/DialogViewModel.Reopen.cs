namespace Garvanex.Infrastructure.Bindings
{
    public partial class DialogViewModel
    {
        /// <summary>Lets a closed view model close a dialog again (for one that shows its dialog more than once).</summary>
        protected void Reopen()
        {
            _isClosed = false;
        }
    }
}
