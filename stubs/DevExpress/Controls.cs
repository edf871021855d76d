// Stand-in for the DevExpress label, group and button controls: thin Windows Forms subclasses with the
// members this project uses.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
	public enum LabelAutoSizeMode
	{
		Default,
		None,
		Horizontal,
		Vertical
	}

	public enum ImageLocation
	{
		Default,
		MiddleCenter
	}

	/// <summary>
	/// A label. Default and Horizontal fit the width to the text unless the text wraps (then the size is kept);
	/// Vertical keeps the width and fits the height; None keeps the size. LineVisible draws a line after the text.
	/// </summary>
	public class LabelControl : Label
	{
		private LabelAutoSizeMode autoSizeMode;
		private bool lineVisible;

		public LabelControl()
		{
			Appearance = new AppearanceObject(UpdateSize);
			UpdateSize();
		}

		public AppearanceObject Appearance { get; }

		public LabelAutoSizeMode AutoSizeMode
		{
			get { return autoSizeMode; }
			set { autoSizeMode = value; UpdateSize(); }
		}

		public bool LineVisible
		{
			get { return lineVisible; }
			set { lineVisible = value; Invalidate(); }
		}

		private void UpdateSize()
		{
			bool wrap = Appearance.Options.UseTextOptions && Appearance.TextOptions.WordWrap == WordWrap.Wrap;
			AutoSize = !wrap && (autoSizeMode == LabelAutoSizeMode.Default || autoSizeMode == LabelAutoSizeMode.Horizontal);
			if (autoSizeMode == LabelAutoSizeMode.Vertical)
				Height = TextRenderer.MeasureText(Text, Font, new Size(Width, int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (autoSizeMode == LabelAutoSizeMode.Vertical)
				UpdateSize();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (lineVisible)
			{
				int left = TextRenderer.MeasureText(Text, Font).Width + 4, middle = Height / 2;
				e.Graphics.DrawLine(SystemPens.ControlDark, left, middle, Width, middle);
			}
		}
	}

	public class GroupControl : GroupBox
	{
	}

	/// <summary>A button; ImageLocation MiddleCenter centres the image, Default puts it left of the text.</summary>
	public class SimpleButton : Button
	{
		public ImageLocation ImageLocation
		{
			get { return ImageAlign == ContentAlignment.MiddleCenter ? ImageLocation.MiddleCenter : ImageLocation.Default; }
			set { ImageAlign = value == ImageLocation.MiddleCenter ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft; }
		}
	}
}
