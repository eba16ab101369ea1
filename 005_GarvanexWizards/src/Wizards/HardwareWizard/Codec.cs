/*
 * Defines a two-member enum of codec choices, H264 and H265.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public enum Codec
    {
        /// <summary>
        /// Implicitly 0, so a default Codec is H264; H265 is 1.
        /// </summary>
        H264,
        H265
    }
}
