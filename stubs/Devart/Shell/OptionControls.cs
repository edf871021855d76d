// Stand-in for the IDE shell's option pages and the option editor: an option group's [Persistent] members
// shown as editors by category, named and described by their resource attributes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.Shell.Common.OptionGroup;

namespace Devart.Shell
{
  /// <summary>Marks a control as a page of the options dialog.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class OptionPageAttribute : Attribute
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Category { get; set; }
    public Type Resource { get; set; }
    public string Feature { get; set; }
  }
}

namespace Devart.DbForge.Common.SqlServer
{
  /// <summary>Puts an options page under the Generate Script category.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class GenerateScriptOptionPageCategoryAttribute : Attribute
  {
  }
}

namespace Devart.Shell.Controls
{
  /// <summary>A page of the options dialog: loads the options into its controls, applies or discards the changes.</summary>
  public class BaseOptionsControl : UserControl
  {
    public virtual string HelpKeyword => null;

    public virtual void LoadToControls()
    {
    }

    public virtual void ApplyChanges()
    {
    }

    public virtual void DiscardChanges()
    {
    }
  }

  public static class OptionsEditGrid
  {
    public class SelectedItemChangedEventArgs : EventArgs
    {
      public SelectedItemChangedEventArgs(bool isOption, string id)
      {
        IsOption = isOption;
        ID = id;
      }

      public bool IsOption { get; private set; }
      public string ID { get; private set; }
    }
  }

  /// <summary>
  /// Edits an option group: one editor per browsable [Persistent] member (check box, list, number or text), grouped by
  /// category, labelled by its StringResource or Name attribute, described by its FullDescription attribute.
  /// A change is written to the group at once and raises ValueChanged; Defaults sets the [DefaultValue]s.
  /// </summary>
  public class OptionsEditControl : UserControl
  {
    public enum DefaultButtons { None, Defaults }

    readonly Panel items = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
    readonly Label description = new Label { Dock = DockStyle.Bottom, Height = 60, BorderStyle = BorderStyle.FixedSingle };
    readonly Button btnDefaults = new Button { Text = "Restore &Defaults", AutoSize = true, Dock = DockStyle.Bottom };
    bool loading;

    public OptionsEditControl()
    {
      btnDefaults.Click += (s, e) => RestoreDefaults();
      Controls.Add(items);
      Controls.Add(btnDefaults);
      Controls.Add(description);
      Size = new Size(400, 300);
    }

    public string OptionsId { get; set; }
    public IOptionGroup OptionGroup { get; private set; }
    public bool HideSingleCategory { get; set; }

    public bool ShowDefaultButtons
    {
      get { return btnDefaults.Visible; }
      set { btnDefaults.Visible = value; }
    }

    public bool EnableDefaultButtons
    {
      get { return btnDefaults.Enabled; }
      set { btnDefaults.Enabled = value; }
    }

    public DefaultButtons VisibleButtons
    {
      get { return ShowDefaultButtons ? DefaultButtons.Defaults : DefaultButtons.None; }
      set { ShowDefaultButtons = value != DefaultButtons.None; }
    }

    public bool ShowDescription
    {
      get { return description.Visible; }
      set { description.Visible = value; }
    }

    public int DescriptionHeight
    {
      get { return description.Height; }
      set { description.Height = value; }
    }

    public event EventHandler<OptionsEditGrid.SelectedItemChangedEventArgs> ValueChanged;

    public void LoadOptionsGroup(IOptionGroup group, object context)
    {
      OptionGroup = group;
      items.SuspendLayout();
      items.Controls.Clear();
      if (group != null)
      {
        var members = group.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
          .Where(m => (m is FieldInfo || m is PropertyInfo) && m.IsDefined(typeof(PersistentAttribute), true) && (m.GetCustomAttribute<BrowsableAttribute>(true)?.Browsable ?? true)).ToList();
        var categories = members.GroupBy(m => m.GetCustomAttribute<CategoryAttribute>(true)?.Category ?? string.Empty).ToList();
        int top = 4;
        foreach (var category in categories)
        {
          if (!(HideSingleCategory && categories.Count == 1) && category.Key.Length > 0)
          {
            items.Controls.Add(new Label { Text = category.Key, Font = new Font(Font, FontStyle.Bold), Location = new Point(4, top), AutoSize = true });
            top += 22;
          }
          foreach (MemberInfo member in category)
            top = AddEditor(member, top);
        }
      }
      items.ResumeLayout();
    }

    int AddEditor(MemberInfo member, int top)
    {
      Type type = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
      string name = member.Name;
      string text = ResourceText(member, "StringResourceAttribute") ?? ResourceText(member, "NameAttribute") ?? name;
      object value = OptionGroup.GetValue(name);
      Control editor;
      loading = true;
      if (type == typeof(bool))
      {
        var box = new CheckBox { Text = text, AutoSize = true, Checked = (bool)value };
        box.CheckedChanged += (s, e) => Changed(name, box.Checked);
        editor = box;
      }
      else
      {
        items.Controls.Add(new Label { Text = text, Location = new Point(12, top + 3), AutoSize = true });
        top += 20;
        if (type.IsEnum)
        {
          var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
          list.Items.AddRange(Enum.GetValues(type).Cast<object>().ToArray());
          list.SelectedItem = value;
          list.SelectedIndexChanged += (s, e) => Changed(name, list.SelectedItem);
          editor = list;
        }
        else if (type == typeof(int) || type == typeof(short) || type == typeof(long) || type == typeof(decimal))
        {
          var number = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, Value = Convert.ToDecimal(value), Width = 100 };
          number.ValueChanged += (s, e) => Changed(name, Convert.ChangeType(number.Value, type));
          editor = number;
        }
        else
        {
          var box = new TextBox { Text = Convert.ToString(value), Width = 300 };
          box.TextChanged += (s, e) => Changed(name, box.Text);
          editor = box;
        }
      }
      loading = false;
      editor.Location = new Point(12, top);
      string help = ResourceText(member, "FullDescriptionAttribute");
      editor.Enter += (s, e) => description.Text = help ?? text;
      items.Controls.Add(editor);
      return top + editor.Height + 6;
    }

    /// <summary>The text of a (Type resource, string key) attribute: the static property of that name on the resource class.</summary>
    static string ResourceText(MemberInfo member, string attributeName)
    {
      foreach (CustomAttributeData data in member.GetCustomAttributesData())
      {
        if (data.AttributeType.Name != attributeName || data.ConstructorArguments.Count < 2)
          continue;
        var resource = data.ConstructorArguments[0].Value as Type;
        string key = data.ConstructorArguments[1].Value as string;
        PropertyInfo property = resource?.GetProperty(key ?? string.Empty, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        if (property == null)
          throw new MissingMemberException(resource?.FullName, key);
        return (string)property.GetValue(null, null);
      }
      return null;
    }

    void Changed(string name, object value)
    {
      if (loading)
        return;
      OptionGroup.SetValue(name, value);
      ValueChanged?.Invoke(this, new OptionsEditGrid.SelectedItemChangedEventArgs(true, name));
    }

    void RestoreDefaults()
    {
      foreach (MemberInfo member in OptionGroup.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
      {
        var value = member.GetCustomAttribute<DefaultValueAttribute>(true);
        if (value != null && member.IsDefined(typeof(PersistentAttribute), true))
          OptionGroup.SetValue(member.Name, value.Value);
      }
      LoadOptionsGroup(OptionGroup, null);
    }
  }
}
