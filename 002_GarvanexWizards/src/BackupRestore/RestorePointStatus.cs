/*
 * States of a restore point; each Display name gives its label, so the Unkonwn member still shows
 * as Unknown.
 */
using System.ComponentModel.DataAnnotations;

namespace Garvanex.Wizards.BackupRestore
{
    public enum RestorePointStatus
    {
        [Display(Name = "Unknown")]
        Unkonwn = 0,

        [Display(Name = "OK")]
        Ok,

        [Display(Name = "Incompatible")]
        Incompatible,

        [Display(Name = "Failed")]
        Failed
    }
}
