// Stand-in for the DevExpress editors (text, button, combo box, check, spin and memo editors): thin Windows
// Forms subclasses with the members this project uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class TextEdit : TextBox
	{
	}

	/// <summary>
	/// A text box with a small button beside the text for each of Properties.Buttons: pressing one raises
	/// ButtonPressed, clicking it ButtonClick. EditValue is the text.
	/// </summary>
	public class ButtonEdit : TextEdit, ISupportInitialize
	{
		private Label prompt;

		public ButtonEdit()
		{
			Properties = new RepositoryItemButtonEdit(this);
			Properties.Buttons.Added = AddButton;
		}

		public RepositoryItemButtonEdit Properties { get; }

		public object EditValue
		{
			get { return Text; }
			set { Text = Convert.ToString(value); }
		}

		public event ButtonPressedEventHandler ButtonClick;

		public event ButtonPressedEventHandler ButtonPressed;

		private void AddButton(EditorButton button)
		{
			var view = new Button { Text = button.Kind == ButtonPredefines.Combo ? "v" : "...", Dock = DockStyle.Right, Width = 20, TabStop = false, Cursor = Cursors.Default };
			// Small enough for the text to show in the button's height.
			view.Padding = Padding.Empty;
			view.Font = new Font(Font.FontFamily, 6f);
			view.MouseDown += (sender, e) => ButtonPressed?.Invoke(this, new ButtonPressedEventArgs());
			view.Click += (sender, e) => ButtonClick?.Invoke(this, new ButtonPressedEventArgs());
			Controls.Add(view);
		}

		/// <summary>Shows Properties.NullValuePrompt over the text area while the editor is empty and not focused.</summary>
		internal void UpdatePrompt()
		{
			string text = Properties.NullValuePromptShowForEmptyValue ? Properties.NullValuePrompt : null;
			if (prompt == null && !string.IsNullOrEmpty(text))
			{
				prompt = new Label { Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText, BackColor = SystemColors.Window, Cursor = Cursors.IBeam };
				prompt.Click += (sender, e) => Focus();
				Controls.Add(prompt);
				prompt.BringToFront();
			}
			if (prompt != null)
			{
				prompt.Text = text;
				prompt.Visible = !string.IsNullOrEmpty(text) && TextLength == 0 && !Focused;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			UpdatePrompt();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			UpdatePrompt();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			UpdatePrompt();
		}

		void ISupportInitialize.BeginInit() => SuspendLayout();

		void ISupportInitialize.EndInit() => ResumeLayout();
	}

	/// <summary>
	/// A combo box whose Properties.Items are its items. EditValue is the selected item, or the text when no
	/// item is selected; EditValueChanged follows it.
	/// </summary>
	public class ComboBoxEdit : ComboBox, ISupportInitialize
	{
		private object editValue;

		public ComboBoxEdit()
		{
			Properties = new RepositoryItemComboBox(this);
		}

		public RepositoryItemComboBox Properties { get; }

		public object EditValue
		{
			get { return SelectedIndex >= 0 ? SelectedItem : Text; }
			set
			{
				if (value != null && Items.Contains(value))
					SelectedItem = value;
				else
				{
					SelectedIndex = -1;
					Text = Convert.ToString(value);
				}
			}
		}

		public event EventHandler EditValueChanged;

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			CheckEditValue();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			CheckEditValue();
		}

		private void CheckEditValue()
		{
			object value = EditValue;
			if (!Equals(value, editValue))
			{
				editValue = value;
				EditValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		void ISupportInitialize.BeginInit() => BeginUpdate();

		void ISupportInitialize.EndInit() => EndUpdate();
	}

	/// <summary>
	/// A check box. One with a Properties.RadioGroupIndex of 0 or more is a radio button among the sibling
	/// check editors of the same index: a click checks it, and checking it unchecks them.
	/// </summary>
	public class CheckEdit : CheckBox
	{
		public CheckEdit()
		{
			Properties = new RepositoryItemCheckEdit(this);
		}

		public RepositoryItemCheckEdit Properties { get; }

		protected override void OnClick(EventArgs e)
		{
			if (Properties.RadioGroupIndex >= 0)
				Checked = true;
			base.OnClick(e);
		}

		protected override void OnCheckedChanged(EventArgs e)
		{
			if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
			{
				foreach (Control control in Parent.Controls)
				{
					if (control != this && control is CheckEdit other && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex)
						other.Checked = false;
				}
			}
			base.OnCheckedChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Properties.CheckStyle == CheckStyles.Radio)
			{
				var box = new Rectangle(0, (Height - 13) / 2, 13, 13);
				using (var brush = new SolidBrush(BackColor))
					e.Graphics.FillRectangle(brush, box);
				ControlPaint.DrawRadioButton(e.Graphics, box, Checked ? ButtonState.Checked : ButtonState.Normal);
			}
		}
	}

	/// <summary>
	/// A numeric up-down box. A value set is brought within Minimum and Maximum; EditValue is the value; a RegEx
	/// mask limits what can be typed.
	/// </summary>
	public class SpinEdit : NumericUpDown
	{
		public SpinEdit()
		{
			Properties = new RepositoryItemSpinEdit(this);
		}

		public RepositoryItemSpinEdit Properties { get; }

		public new decimal Value
		{
			get { return base.Value; }
			set { base.Value = Math.Min(Math.Max(value, Minimum), Maximum); }
		}

		public object EditValue
		{
			get { return Value; }
			set { Value = Convert.ToDecimal(value); }
		}

		protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
		{
			base.OnTextBoxKeyPress(source, e);
			if (!e.Handled && !char.IsControl(e.KeyChar) && source is TextBoxBase box && Properties.Mask.MaskType == MaskType.RegEx)
			{
				string text = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.KeyChar.ToString());
				e.Handled = !Regex.IsMatch(text, "^(?:" + Properties.Mask.EditMask + ")$");
			}
		}
	}

	/// <summary>A multiline text box.</summary>
	public class MemoEdit : TextBox
	{
		public MemoEdit()
		{
			Multiline = true;
			Properties = new RepositoryItemMemoEdit(this);
		}

		public RepositoryItemMemoEdit Properties { get; }
	}
}
