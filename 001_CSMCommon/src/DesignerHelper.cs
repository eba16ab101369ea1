/*
 * Tells whether the code runs inside a visual designer, asking WPF once on first read and caching
 * the answer.
 */
using System.ComponentModel;
using System.Windows;

namespace CSM.Common
{
	public static class DesignerHelper
	{
		private static bool? _designMode;

		public static bool IsDesignMode
		{
			get
			{
				if (_designMode == null)
				{
					_designMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
				}
				return _designMode.Value;
			}
		}
	}
}
