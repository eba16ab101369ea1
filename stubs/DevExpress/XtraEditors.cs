// Stand-in for DevExpress.XtraEditors (panel, in-place cell editors and their view infos) of the
// DevExpress WinForms suite, which no registry serves: a small WinForms replacement with only the
// members the Garvanex views and the grid stand-in call. The view infos really paint their cells.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
	public enum ImageAlignToText
	{
		None,
		LeftCenter,
		TopCenter,
		RightCenter,
		BottomCenter
	}

	public class PanelControl : Panel, ISupportInitialize
	{
		BorderStyles _borderStyle = BorderStyles.Default;

		public new BorderStyles BorderStyle
		{
			get { return _borderStyle; }
			set
			{
				_borderStyle = value;
				base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
			}
		}

		public void BeginInit() { }

		public void EndInit() { }
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum BorderStyles
	{
		Default,
		NoBorder,
		Simple
	}
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>The settings of an in-place editor; CreateViewInfo gives the object that paints one cell.</summary>
	public abstract class RepositoryItem : Component
	{
		public abstract BaseEditViewInfo CreateViewInfo();
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		public override BaseEditViewInfo CreateViewInfo()
		{
			return new TextEditViewInfo(this);
		}
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public override BaseEditViewInfo CreateViewInfo()
		{
			return new CheckEditViewInfo(this);
		}
	}

	public class RepositoryItemProgressBar : RepositoryItem
	{
		public override BaseEditViewInfo CreateViewInfo()
		{
			return new ProgressBarViewInfo(this);
		}
	}
}

namespace DevExpress.XtraEditors.ViewInfo
{
	using DevExpress.XtraEditors.Repository;

	public abstract class BaseEditViewInfo
	{
		protected BaseEditViewInfo(RepositoryItem item)
		{
			Item = item;
		}

		public RepositoryItem Item { get; }
		public Rectangle Bounds { get; set; }
		public object EditValue { get; set; }
		public string DisplayText { get; set; }
		public AppearanceObject Appearance { get; set; } = new AppearanceObject();
		public Font Font { get; set; }
		public bool AllowOverridedState { get; set; }
		public ObjectState OverridedState { get; set; }
		public ObjectState State { get; private set; }

		/// <summary>
		/// The Graphics argument is ignored and only State is set, from OverridedState when
		/// allowed; DevExpress view infos also work out the bounds of the editor's inner elements
		/// here, which this stub never does.
		/// </summary>
		public void CalcViewInfo(Graphics g)
		{
			State = AllowOverridedState ? OverridedState : ObjectState.Normal;
		}

		public abstract void Draw(Graphics g);

		protected void DrawText(Graphics g, string text, Rectangle bounds, HorzAlignment alignment)
		{
			var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine |
				(alignment == HorzAlignment.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
			var color = (State & ObjectState.Disabled) != 0 ? SystemColors.GrayText : Appearance.GetForeColor(SystemColors.WindowText);
			TextRenderer.DrawText(g, text ?? "", Font ?? Control.DefaultFont, Rectangle.Inflate(bounds, -3, 0), color, flags);
		}
	}

	public class TextEditViewInfo : BaseEditViewInfo
	{
		public TextEditViewInfo(RepositoryItem item) : base(item) { }

		public override void Draw(Graphics g)
		{
			DrawText(g, DisplayText, Bounds, Appearance.TextOptions.HAlignment);
		}
	}

	public class CheckEditViewInfo : BaseEditViewInfo
	{
		public CheckEditViewInfo(RepositoryItem item) : base(item) { }

		public bool Checked
		{
			get { return EditValue is bool && (bool)EditValue; }
		}

		public override void Draw(Graphics g)
		{
			var size = Math.Min(14, Math.Min(Bounds.Width, Bounds.Height) - 2);
			var box = new Rectangle(Bounds.X + (Bounds.Width - size) / 2, Bounds.Y + (Bounds.Height - size) / 2, size, size);
			var state = (Checked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat |
				((State & ObjectState.Disabled) != 0 ? ButtonState.Inactive : 0);
			ControlPaint.DrawCheckBox(g, box, state);
		}
	}

	public class ProgressBarViewInfo : BaseEditViewInfo
	{
		public ProgressBarViewInfo(RepositoryItem item) : base(item) { }

		public override void Draw(Graphics g)
		{
			var value = EditValue == null ? 0 : Convert.ToDouble(EditValue);
			var part = Math.Max(0, Math.Min(1, value / 100));
			var bar = Rectangle.Inflate(Bounds, -3, -3);
			g.FillRectangle(SystemBrushes.Window, bar);
			g.FillRectangle(SystemBrushes.Highlight, bar.X, bar.Y, (int)(bar.Width * part), bar.Height);
			g.DrawRectangle(SystemPens.ControlDark, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
			DrawText(g, string.Format("{0:0}%", part * 100), bar, HorzAlignment.Center);
		}
	}
}
