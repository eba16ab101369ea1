/*
 * States of a GPU's decoder test, each with a Display attribute whose Name is a resource key in
 * Resources. Only Unknown has an explicit value; the others take 1 to 6 in declaration order, so
 * reordering members changes their numeric values.
 */
using System.ComponentModel.DataAnnotations;
using Garvanex.Wizards.Properties;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    /// <summary>A GPU's decoder test status; Unknown (0) means never tested. Display names come from the resources.</summary>
    public enum GpuStatus
    {
        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Unknown")]
        Unknown = 0,

        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Passed")]
        Passed,

        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Failed")]
        Failed,

        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Unsupported")]
        Unsupported,

        /// <summary>
        /// The member is TestQueued but its resource key is GpuStatus_Queued; the key, not the
        /// member name, selects the display text.
        /// </summary>
        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Queued")]
        TestQueued,

        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Testing")]
        Testing,

        [Display(ResourceType = typeof(Resources), Name = "GpuStatus_Cancelled")]
        Cancelled
    }
}
