/*
 * Converts a System.Drawing color to a WPF color by copying its four 8-bit channels.
 */
using System.Windows.Media;

namespace CSM.Common.Extensions
{
	public static class DrawingColorExtensions
	{
		public static Color ToMediaColor(this System.Drawing.Color color)
		{
			return new Color
				{
					A = color.A,
					R = color.R,
					G = color.G,
					B = color.B,
				};
		}
	}
}
