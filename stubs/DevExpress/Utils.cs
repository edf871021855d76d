// Stand-in for the DevExpress appearance settings (DevExpress.Utils) and the bar manager (DevExpress.XtraBars)
// this project uses.
using System;
using System.ComponentModel;

namespace DevExpress.Utils
{
	public enum WordWrap
	{
		Default,
		Wrap
	}

	/// <summary>Appearance of a control; the control is told when a setting changes.</summary>
	public class AppearanceObject
	{
		internal AppearanceObject(Action changed)
		{
			Options = new AppearanceOptions(changed);
			TextOptions = new TextOptions(Options);
		}

		public TextOptions TextOptions { get; }

		public AppearanceOptions Options { get; }
	}

	/// <summary>Which settings apply; setting a text option turns UseTextOptions on.</summary>
	public class AppearanceOptions
	{
		private readonly Action changed;
		private bool useTextOptions;

		internal AppearanceOptions(Action changed)
		{
			this.changed = changed;
		}

		public bool UseTextOptions
		{
			get { return useTextOptions; }
			set { useTextOptions = value; changed(); }
		}
	}

	public class TextOptions
	{
		private readonly AppearanceOptions options;
		private WordWrap wordWrap;

		internal TextOptions(AppearanceOptions options)
		{
			this.options = options;
		}

		public WordWrap WordWrap
		{
			get { return wordWrap; }
			set { wordWrap = value; options.UseTextOptions = true; }
		}
	}
}

namespace DevExpress.XtraBars
{
	/// <summary>The bar manager of a form; this project only declares one.</summary>
	public class BarManager : Component
	{
	}
}
