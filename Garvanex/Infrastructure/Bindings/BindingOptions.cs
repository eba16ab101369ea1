namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// Which way a binding carries values. TwoWay also writes the control's changes back to the view
    /// model; OneWay only shows the view model in the control. A command binding always enables the
    /// control from the command and runs the command on click.
    /// </summary>
    public enum BindingOptions
    {
        TwoWay = 0,
        OneWay = 1,
    }
}
