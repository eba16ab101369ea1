/*
 * Tells whether a visual is currently hosted in a presentation source, such as a window.
 */
using System.Windows;
using System.Windows.Media;

namespace CSM.Common.Extensions
{
	public static class VisualExtensions
	{
		public static bool IsConnectedToPresentationSource(this Visual visual)
		{
			return PresentationSource.FromVisual(visual) != null;
		}
	}
}
