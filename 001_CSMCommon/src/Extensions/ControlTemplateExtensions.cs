/*
 * Looks up a named part of a control template applied to a templated parent, throwing when the
 * part is absent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CSM.Common.Extensions
{
	public static class ControlTemplateExtensions
	{
		public static T GetByName<T>(this ControlTemplate template, string name, FrameworkElement templateParent)
			where T : UIElement
		{
			var child = template.FindName(name, templateParent);
			if (child == null)
			{
				throw new System.Exception(string.Format("Template child {0} not found", name));
			}
			return (T) child;
		}
	}
}
