/*
 * Samples the color a gradient brush shows at an offset by interpolating between the neighbouring
 * stops.
 */
using System.Linq;
using System.Windows.Media;

namespace CSM.Common.Extensions
{
	public static class GradientBrushExtensions
	{
		public static Color GetRelativeColor(this GradientBrush brush, double offset)
		{
			var stops = brush.GradientStops;
			GradientStop before = null;
			GradientStop after = null;
			// Stops are scanned in collection order, so they need ascending offsets; before ends
			// as the last stop below offset.
			foreach (var gradientStop in stops)
			{
				if (gradientStop.Offset >= offset)
				{
					after = gradientStop;
					break;
				}
				before = gradientStop;
			}

			if (after == null)
			{
				return stops.Last().Color;
			}

			if (before == null)
			{
				return after.Color;
			}

			// Example: with stops at 0 and 1, offset 0.25 gives f = 0.25, mixed per scRGB channel.
			var f = (float) ((offset - before.Offset)/(after.Offset - before.Offset));
			return new Color
				{
					ScA = before.Color.ScA + (after.Color.ScA - before.Color.ScA)*f,
					ScR = before.Color.ScR + (after.Color.ScR - before.Color.ScR)*f,
					ScG = before.Color.ScG + (after.Color.ScG - before.Color.ScG)*f,
					ScB = before.Color.ScB + (after.Color.ScB - before.Color.ScB)*f,
				};
		}
	}
}
