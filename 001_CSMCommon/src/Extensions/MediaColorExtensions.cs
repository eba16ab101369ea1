/*
 * Converts a WPF color to a System.Drawing color with the same four channels.
 */
using System.Drawing;

namespace CSM.Common.Extensions
{
	public static class MediaColorExtensions
	{
		public static Color ToDrawingColor(this System.Windows.Media.Color color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
