// Stand-in for DevExpress.Utils (appearances and shared enums) of the DevExpress WinForms suite,
// which no registry serves: only the members the Garvanex views call.
using System.Drawing;

namespace DevExpress.Utils
{
	public enum DefaultBoolean
	{
		Default,
		True,
		False
	}

	public enum HorzAlignment
	{
		Default,
		Center
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseForeColor { get; set; }
		public bool UseFont { get; set; }
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
	}

	/// <summary>Colours and font of one element; each is used only when its Options flag is set.</summary>
	public class AppearanceObject
	{
		public Color BackColor { get; set; }
		public Color ForeColor { get; set; }
		public Font Font { get; set; }
		public AppearanceOptions Options { get; } = new AppearanceOptions();
		public TextOptions TextOptions { get; } = new TextOptions();

		public Color GetBackColor(Color defaultColor)
		{
			return Options.UseBackColor ? BackColor : defaultColor;
		}

		public Color GetForeColor(Color defaultColor)
		{
			return Options.UseForeColor ? ForeColor : defaultColor;
		}

		public Font GetFont(Font defaultFont)
		{
			return Options.UseFont && Font != null ? Font : defaultFont;
		}
	}
}

namespace DevExpress.Utils.Drawing
{
	public enum ObjectState
	{
		Normal = 0,
		Disabled = 4
	}
}
