// Stand-in for the IDE's command-line settings editor window: lists the attributes a builder offers, each
// switched on or off with its value, and shows the command text the builder's model produces.
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.Shell;

namespace Devart.DbForge.UI.CommadLineSettingsEditor
{
  public class CmdSettingsEditorForm : Form
  {
    readonly TableLayoutPanel attributesPanel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
    readonly TextBox commandText = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    CmdEditorBuilder builder;

    public CmdSettingsEditorForm(IIocContainer container, int imageId, string caption)
    {
      Text = caption;
      Size = new Size(600, 450);
      StartPosition = FormStartPosition.CenterParent;
      var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
      Controls.Add(commandText);
      Controls.Add(attributesPanel);
      Controls.Add(close);
      AcceptButton = close;
    }

    /// <summary>The help topic of the window.</summary>
    public string HelpKeyword { get; private set; }

    /// <summary>The command text as it stands.</summary>
    public string CommandText => commandText.Text;

    public void SetHelpKeyword(string keyword) => HelpKeyword = keyword;

    /// <summary>Lists the visible attributes of the builder and shows its command text.</summary>
    public void Initialize(CmdEditorBuilder editorBuilder)
    {
      builder = editorBuilder;
      attributesPanel.Controls.Clear();
      foreach (CmdAttributeViewModel attribute in builder.Attributes)
      {
        if (!attribute.IsVisible)
          continue;
        CmdAttributeViewModel item = attribute;
        var check = new CheckBox { Text = item.Name, Checked = item.IsEnabled, AutoSize = true, Enabled = !item.IsRequired };
        var value = new TextBox { Text = Convert.ToString(item.Value?.Value), Width = 350, ReadOnly = !item.HasInput };
        check.CheckedChanged += (s, e) => { item.IsEnabled = check.Checked; UpdateCommandText(); };
        value.TextChanged += (s, e) => { if (item.HasInput && item.Value != null) { item.Value.Value = value.Text; UpdateCommandText(); } };
        attributesPanel.Controls.Add(check);
        attributesPanel.Controls.Add(value);
      }
      UpdateCommandText();
    }

    void UpdateCommandText() => commandText.Text = builder.Model.GetCmdText();
  }
}
