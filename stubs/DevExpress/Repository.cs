// Stand-in for the DevExpress repository items (the Properties of the editors) and edit masks: the settings
// this project uses, each applied to the Windows Forms control that owns it.
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>Settings of an editor with buttons; BeginInit and EndInit are the owner's.</summary>
	public class RepositoryItem : ISupportInitialize
	{
		private readonly Control owner;

		internal RepositoryItem(Control owner)
		{
			this.owner = owner;
		}

		public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

		public void BeginInit() => (owner as ISupportInitialize)?.BeginInit();

		public void EndInit() => (owner as ISupportInitialize)?.EndInit();
	}

	/// <summary>Items and style of a combo box; DisableTextEditor makes it a drop-down list.</summary>
	public class RepositoryItemComboBox : RepositoryItem
	{
		private readonly ComboBox owner;

		internal RepositoryItemComboBox(ComboBox owner) : base(owner)
		{
			this.owner = owner;
		}

		public ComboBox.ObjectCollection Items => owner.Items;

		public TextEditStyles TextEditStyle
		{
			get { return owner.DropDownStyle == ComboBoxStyle.DropDownList ? TextEditStyles.DisableTextEditor : TextEditStyles.Standard; }
			set { owner.DropDownStyle = value == TextEditStyles.DisableTextEditor ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
		}

		/// <summary>Completes the typed text from the items.</summary>
		public bool AutoComplete
		{
			get { return owner.AutoCompleteMode != AutoCompleteMode.None; }
			set
			{
				owner.AutoCompleteSource = AutoCompleteSource.ListItems;
				owner.AutoCompleteMode = value ? AutoCompleteMode.Append : AutoCompleteMode.None;
			}
		}
	}

	/// <summary>Settings of a text box with buttons.</summary>
	public class RepositoryItemButtonEdit : RepositoryItem
	{
		private readonly ButtonEdit owner;
		private string nullValuePrompt;
		private bool nullValuePromptShowForEmptyValue;

		internal RepositoryItemButtonEdit(ButtonEdit owner) : base(owner)
		{
			this.owner = owner;
		}

		public bool UseSystemPasswordChar
		{
			get { return owner.UseSystemPasswordChar; }
			set { owner.UseSystemPasswordChar = value; }
		}

		/// <summary>Fixed height when false, so that the editor takes the height it is given.</summary>
		public bool AutoHeight
		{
			get { return owner.AutoSize; }
			set { owner.AutoSize = value; }
		}

		/// <summary>Grey text shown while the editor is empty and not focused.</summary>
		public string NullValuePrompt
		{
			get { return nullValuePrompt; }
			set { nullValuePrompt = value; owner.UpdatePrompt(); }
		}

		public bool NullValuePromptShowForEmptyValue
		{
			get { return nullValuePromptShowForEmptyValue; }
			set { nullValuePromptShowForEmptyValue = value; owner.UpdatePrompt(); }
		}
	}

	/// <summary>Settings of a check box; a RadioGroupIndex of 0 or more makes it one of a radio group.</summary>
	public class RepositoryItemCheckEdit
	{
		private readonly CheckEdit owner;
		private CheckStyles checkStyle;
		private int radioGroupIndex = -1;

		internal RepositoryItemCheckEdit(CheckEdit owner)
		{
			this.owner = owner;
		}

		public bool AutoWidth
		{
			get { return owner.AutoSize; }
			set { owner.AutoSize = value; }
		}

		/// <summary>Radio draws a round box in place of the square one.</summary>
		public CheckStyles CheckStyle
		{
			get { return checkStyle; }
			set { checkStyle = value; owner.Invalidate(); }
		}

		/// <summary>A click never unchecks a member of a radio group; checking one unchecks the others.</summary>
		public int RadioGroupIndex
		{
			get { return radioGroupIndex; }
			set { radioGroupIndex = value; owner.AutoCheck = value < 0; }
		}
	}

	/// <summary>Settings of a spin editor.</summary>
	public class RepositoryItemSpinEdit : RepositoryItem
	{
		private readonly NumericUpDown owner;

		internal RepositoryItemSpinEdit(NumericUpDown owner) : base(owner)
		{
			this.owner = owner;
		}

		/// <summary>Two decimal places when true, whole numbers only when false.</summary>
		public bool IsFloatValue
		{
			get { return owner.DecimalPlaces > 0; }
			set { owner.DecimalPlaces = value ? 2 : 0; }
		}

		public decimal MaxValue
		{
			get { return owner.Maximum; }
			set { owner.Maximum = value; }
		}

		public MaskProperties Mask { get; } = new MaskProperties();
	}

	/// <summary>Settings of a multiline text box.</summary>
	public class RepositoryItemMemoEdit
	{
		private readonly TextBox owner;

		internal RepositoryItemMemoEdit(TextBox owner)
		{
			this.owner = owner;
		}

		public bool ReadOnly
		{
			get { return owner.ReadOnly; }
			set { owner.ReadOnly = value; }
		}

		public ScrollBars ScrollBars
		{
			get { return owner.ScrollBars; }
			set { owner.ScrollBars = value; }
		}

		public bool WordWrap
		{
			get { return owner.WordWrap; }
			set { owner.WordWrap = value; }
		}
	}
}

namespace DevExpress.XtraEditors.Mask
{
	public enum MaskType
	{
		None,
		RegEx
	}

	/// <summary>An input mask: with RegEx, the text typed must match EditMask as a whole.</summary>
	public class MaskProperties
	{
		public string EditMask { get; set; }

		public MaskType MaskType { get; set; }
	}
}
