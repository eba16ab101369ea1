namespace Garvanex.Controls.Helpers
{
    /// <summary>What a control is for, which decides its look (GarvanexControlProperties.ControlStyle).</summary>
    public enum ControlStyleKind
    {
        Default,
        Label,
        ProgressBar,
        FooterPanel,
        FooterButton,
    }
}
