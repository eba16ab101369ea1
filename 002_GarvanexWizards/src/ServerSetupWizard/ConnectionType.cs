/*
 * How the server can be reached, with Display names as labels; LanInternet is zero, the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Garvanex.Wizards.ServerSetupWizard
{
    public enum ConnectionType
    {
        [Display(Name = "Lan/Internet")]
        LanInternet = 0,

        [Display(Name = "Internet only")]
        Internet,

        [Display(Name = "Lan only")]
        Lan
    }
}
