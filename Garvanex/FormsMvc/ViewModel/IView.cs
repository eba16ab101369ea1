namespace Garvanex.FormsMvc.ViewModel
{
    /// <summary>A view that shows a view model.</summary>
    public interface IView
    {
        object ViewModel { get; set; }
    }
}
