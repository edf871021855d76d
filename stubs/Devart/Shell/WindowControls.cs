// Stand-in for the IDE shell's small window pieces: the scalable user control, the list box with images,
// the value prompt dialog, the shell's images, the recent-files list and the registry helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Devart.Shell.Controls
{
  /// <summary>A user control that lays its children out again in AdjustControls whenever its size changes.</summary>
  public class ScalableControl : UserControl
  {
    protected virtual void AdjustControls()
    {
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout(e);
      AdjustControls();
    }
  }

  /// <summary>An item of an ImageListBox: its text, the index of its image and the value it stands for.</summary>
  public class ImageListBoxItem
  {
    public ImageListBoxItem(string text, int imageIndex, object value)
    {
      Text = text;
      ImageIndex = imageIndex;
      Value = value;
    }

    public string Text { get; }
    public int ImageIndex { get; }
    public object Value { get; }

    public override string ToString() => Text;
  }

  /// <summary>A list box drawing each ImageListBoxItem with its image from ImageList before the text.</summary>
  public class ImageListBox : ListBox
  {
    public ImageListBox()
    {
      DrawMode = DrawMode.OwnerDrawFixed;
      ItemHeight = 18;
    }

    public ImageList ImageList { get; set; }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      e.DrawBackground();
      if (e.Index >= 0 && e.Index < Items.Count)
      {
        var item = Items[e.Index] as ImageListBoxItem;
        int left = e.Bounds.Left + 2;
        if (item != null && ImageList != null && item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count)
          e.Graphics.DrawImage(ImageList.Images[item.ImageIndex], left, e.Bounds.Top + 1, 16, 16);
        TextRenderer.DrawText(e.Graphics, Convert.ToString(Items[e.Index]), e.Font, new Point(left + 20, e.Bounds.Top + 2), e.ForeColor);
      }
      e.DrawFocusRectangle();
    }
  }

  /// <summary>
  /// A small dialog asking for one value: a text (optionally hidden as a password) or a positive count.
  /// Result holds what was entered once the dialog ends with OK.
  /// </summary>
  public class CustomValueEditor : Form
  {
    readonly TextBox edText;
    readonly NumericUpDown edNumber;

    public CustomValueEditor(string value, string prompt, string caption, string okText)
      : this(caption, prompt, okText)
    {
      edText = new TextBox { Text = value, Dock = DockStyle.Top };
      AddEditor(edText);
    }

    public CustomValueEditor(short value, string caption)
      : this(caption, caption, "OK")
    {
      edNumber = new NumericUpDown { Minimum = 0, Maximum = short.MaxValue, Value = Math.Max((short)0, value), Dock = DockStyle.Top };
      AddEditor(edNumber);
    }

    CustomValueEditor(string caption, string prompt, string okText)
    {
      Text = caption;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = ShowInTaskbar = false;
      ClientSize = new Size(340, 100);
      Padding = new Padding(10);
      var ok = new Button { Text = okText, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(170, 68) };
      var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(255, 68) };
      ok.Click += (s, e) => { if (!AllowZeroValue && edNumber != null && edNumber.Value == 0) DialogResult = DialogResult.None; };
      Controls.Add(ok);
      Controls.Add(cancel);
      Controls.Add(new Label { Text = prompt, Dock = DockStyle.Top, AutoSize = true });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    void AddEditor(Control editor)
    {
      Controls.Add(editor);
      editor.BringToFront();
    }

    public bool UsePasswordChar
    {
      get { return edText != null && edText.UseSystemPasswordChar; }
      set { if (edText != null) edText.UseSystemPasswordChar = value; }
    }

    public bool AllowZeroValue { get; set; } = true;

    /// <summary>The text entered, or the count as a short.</summary>
    public object Result => edText != null ? (object)edText.Text : (short)edNumber.Value;
  }
}

namespace Devart.Shell.Images
{
  /// <summary>Ids of the shell's vector images.</summary>
  public static class ShellImages
  {
    public static readonly object Warning = "Warning";
  }

  public static class XamlImage
  {
    /// <summary>The image of the id at the size; images are blank placeholders.</summary>
    public static Image Load(object id, int width, int height, bool scale) => new Bitmap(width, height);
  }
}

namespace Devart.Shell.Common.Utils
{
  /// <summary>A most-recently-used list of at most MaxCount names, the newest first, kept in the registry.</summary>
  public class MruList
  {
    readonly List<string> items = new List<string>();

    public int MaxCount { get; set; } = 10;

    /// <summary>The prefix of the registry value names: ItemName1, ItemName2, ...</summary>
    public string ItemName { get; set; } = "Item";

    public IList<string> ItemList => items.AsReadOnly();

    public void AddItem(string item)
    {
      items.RemoveAll(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
      items.Insert(0, item);
      if (items.Count > MaxCount)
        items.RemoveRange(MaxCount, items.Count - MaxCount);
    }

    public void LoadFromRegistry(RegistryKey key, string subKeyName)
    {
      items.Clear();
      using (RegistryKey subKey = key.OpenSubKey(subKeyName))
        for (int i = 1; subKey != null && i <= MaxCount; i++)
          if (subKey.GetValue(ItemName + i) is string item && item.Length > 0)
            items.Add(item);
    }

    public void SaveToRegistry(RegistryKey key, string subKeyName)
    {
      key.DeleteSubKeyTree(subKeyName, false);
      using (RegistryKey subKey = key.CreateSubKey(subKeyName))
        for (int i = 0; i < items.Count; i++)
          subKey.SetValue(ItemName + (i + 1), items[i]);
    }
  }

  /// <summary>Folders the user chose last, kept by name under the shell's registry key.</summary>
  public static class RegUtils
  {
    const string FoldersKey = @"Software\Back end\Folders";

    /// <summary>The user's documents folder, created when asked to.</summary>
    public static string GetApplicationDocumentsDirectory(bool create)
    {
      string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      if (create && !string.IsNullOrEmpty(directory))
        Directory.CreateDirectory(directory);
      return directory;
    }

    public static void SetDirectoryToRegistry(string directory, string name)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FoldersKey))
        key.SetValue(name, directory ?? string.Empty);
    }

    /// <summary>The folder stored under the name when it still exists (or existence is not checked), else the default.</summary>
    public static string GetDirectoryFromRegistry(string defaultDirectory, string name, bool checkExists)
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FoldersKey))
      {
        string directory = key?.GetValue(name) as string;
        return string.IsNullOrEmpty(directory) || checkExists && !Directory.Exists(directory) ? defaultDirectory : directory;
      }
    }
  }
}
