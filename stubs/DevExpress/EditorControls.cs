// Stand-in for the DevExpress editor helper types (DevExpress.XtraEditors.Controls): editor buttons, their
// event, the editor styles and the image combo box item this project uses.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines
	{
		Ellipsis,
		Combo
	}

	public enum TextEditStyles
	{
		Standard,
		DisableTextEditor
	}

	public enum CheckStyles
	{
		Standard,
		Radio
	}

	/// <summary>A button of an editor; an Ellipsis button unless given another kind.</summary>
	public class EditorButton
	{
		public EditorButton() : this(ButtonPredefines.Ellipsis)
		{
		}

		public EditorButton(ButtonPredefines kind)
		{
			Kind = kind;
		}

		public ButtonPredefines Kind { get; }
	}

	/// <summary>The buttons of an editor; the editor is told of each one added.</summary>
	public class EditorButtonCollection : Collection<EditorButton>
	{
		internal Action<EditorButton> Added;

		public void AddRange(EditorButton[] buttons)
		{
			foreach (EditorButton button in buttons)
				Add(button);
		}

		protected override void InsertItem(int index, EditorButton item)
		{
			base.InsertItem(index, item);
			Added?.Invoke(item);
		}
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	public class ButtonPressedEventArgs : EventArgs
	{
	}

	/// <summary>An item of an image combo box: the text shown.</summary>
	public class ImageComboBoxItem
	{
		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
		}

		public string Description { get; }

		public override string ToString() => Description;
	}
}
