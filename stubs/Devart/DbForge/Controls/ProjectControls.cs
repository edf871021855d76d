// Stand-in for the IDE's small editor controls of the export pages: a group box with a check box, a popup
// memo editor and the project (template) loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Devart.Shell.Controls
{
  /// <summary>A group box whose check box in the caption enables its controls; CheckedChanged follows it.</summary>
  public class CheckGroupControl : GroupBox
  {
    readonly CheckBox check = new CheckBox { AutoSize = true, Left = 8, Top = 0 };

    public CheckGroupControl()
    {
      check.CheckedChanged += (s, e) => { UpdateChildren(); CheckedChanged?.Invoke(this, e); };
      Controls.Add(check);
    }

    public bool Checked
    {
      get { return check.Checked; }
      set { check.Checked = value; }
    }

    public override string Text
    {
      get { return check?.Text ?? base.Text; }
      set { if (check != null) check.Text = value; }
    }

    public event EventHandler CheckedChanged;

    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);
      UpdateChildren();
    }

    void UpdateChildren()
    {
      foreach (Control control in Controls)
        if (control != check)
          control.Enabled = check.Checked;
    }
  }
}

namespace Devart.DbForge.Editors
{
  /// <summary>A text editor whose button opens a larger multiline editor; EditValue is the text.</summary>
  public class MemoPopupEdit : DevExpress.XtraEditors.ButtonEdit
  {
    public MemoPopupEdit()
    {
      Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo));
      ButtonClick += (s, e) => Popup();
    }

    void Popup()
    {
      using (var form = new Form { Text = Name, StartPosition = FormStartPosition.CenterParent, Width = 400, Height = 250 })
      {
        var memo = new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = Text, ScrollBars = ScrollBars.Vertical };
        var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
        form.Controls.Add(memo);
        form.Controls.Add(ok);
        form.AcceptButton = ok;
        if (form.ShowDialog(this) == DialogResult.OK)
          Text = memo.Text;
      }
    }
  }
}

namespace Devart.DbForge.Controls
{
  /// <summary>
  /// Loads a project file: the recent projects list and a browse button. Choosing a file raises LoadTemplate
  /// with its name; SelectTemplate gets the file's XML when the file was loaded. TemplateText shows the XML.
  /// </summary>
  public class LoadProjectControl : UserControl
  {
    readonly ComboBox cbProjects = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDown };
    readonly Button btnOpen = new Button { Text = "...", Dock = DockStyle.Right, Width = 28 };
    readonly TextBox tbText = new TextBox { Dock = DockStyle.Bottom, Multiline = true, ReadOnly = true, Height = 60, Visible = false };

    public LoadProjectControl()
    {
      var row = new Panel { Dock = DockStyle.Top, Height = 24 };
      row.Controls.Add(cbProjects);
      row.Controls.Add(btnOpen);
      Controls.Add(tbText);
      Controls.Add(row);
      Height = 30;
      cbProjects.SelectionChangeCommitted += (s, e) => Load(cbProjects.SelectedItem as string);
      btnOpen.Click += (s, e) =>
      {
        using (var dialog = new OpenFileDialog { Filter = "Generate script projects (*.gsp)|*.gsp|All files (*.*)|*.*" })
          if (dialog.ShowDialog(this) == DialogResult.OK)
            Load(dialog.FileName);
      };
    }

    public event Func<string, bool> LoadTemplate;
    public event Action<string> SelectTemplate;

    public string TemplateText
    {
      set { tbText.Text = value; tbText.Visible = !string.IsNullOrEmpty(value); }
    }

    public void LoadTemplateList(IEnumerable<string> fileNames)
    {
      cbProjects.Items.Clear();
      foreach (string name in fileNames)
        cbProjects.Items.Add(name);
    }

    /// <summary>Loads the project file as the user would pick it.</summary>
    public void Load(string fileName)
    {
      if (string.IsNullOrEmpty(fileName) || LoadTemplate == null || !LoadTemplate(fileName))
        return;
      cbProjects.Text = fileName;
      SelectTemplate?.Invoke(File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty);
    }
  }
}
