// Stand-in for the IDE shell's option metadata: the attributes that name, describe and group options by
// resource key, the plain named-value option group, and the user-settings registration attributes.
using System;
using System.Collections.Generic;

namespace Devart.Shell
{
  /// <summary>The display name of an option: a key of a resource class.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class StringResourceAttribute : Attribute
  {
    public StringResourceAttribute(Type resourceType, string key)
    {
      ResourceType = resourceType;
      Key = key;
    }

    public Type ResourceType { get; private set; }
    public string Key { get; private set; }

    /// <summary>The text of the key: the static property of that name.</summary>
    public string Text => (string)ResourceType.GetProperty(Key)?.GetValue(null, null) ?? Key;
  }

  /// <summary>Another form of StringResourceAttribute, as some option groups write it.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class NameAttribute : StringResourceAttribute
  {
    public NameAttribute(Type resourceType, string key) : base(resourceType, key)
    {
    }
  }

  /// <summary>The description of an option: a key of a resource class.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class FullDescriptionAttribute : StringResourceAttribute
  {
    public FullDescriptionAttribute(Type resourceType, string key) : base(resourceType, key)
    {
    }
  }

  /// <summary>A category of an option group: its name, the resource key of its caption, and its order.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class CategoryInfoAttribute : Attribute
  {
    public CategoryInfoAttribute(string name, Type resourceType, string key, int imageIndex, int order)
    {
      Name = name;
      Caption = new StringResourceAttribute(resourceType, key);
      ImageIndex = imageIndex;
      Order = order;
    }

    public string Name { get; private set; }
    public StringResourceAttribute Caption { get; private set; }
    public int ImageIndex { get; private set; }
    public int Order { get; private set; }
  }

  /// <summary>An option group of named values added one by one.</summary>
  public class SimpleOptionGroup : GenericOptionsBase
  {
    public void AddOption(string name, object value) => SetValue(name, value);
  }

  /// <summary>Named values in insertion order.</summary>
  public abstract class GenericOptionsBase : IOptionGroup
  {
    Dictionary<string, object> values = new Dictionary<string, object>();

    public virtual object GetValue(string name)
    {
      if (!values.TryGetValue(name, out object value))
        throw new ArgumentException(string.Format("Option '{0}' is not supported.", name), nameof(name));
      return value;
    }

    public T GetValue<T>(string name) => (T)GetValue(name);

    public virtual void SetValue(string name, object value) => values[name] = value;

    public virtual bool IsOptionSupported(string name) => values.ContainsKey(name);

    public void Save(System.Xml.XmlWriter writer)
    {
      foreach (var pair in values)
        if (pair.Value != null)
          writer.WriteElementString(pair.Key, System.ComponentModel.TypeDescriptor.GetConverter(pair.Value.GetType()).ConvertToInvariantString(pair.Value));
    }

    public void Load(System.Xml.XmlReader reader)
    {
      int depth = reader.Depth;
      while (!reader.EOF && reader.Depth >= depth)
      {
        if (reader.NodeType != System.Xml.XmlNodeType.Element)
        {
          reader.Read();
          continue;
        }
        string name = reader.Name;
        string text = reader.ReadElementContentAsString();
        if (values.TryGetValue(name, out object value) && value != null)
          values[name] = System.ComponentModel.TypeDescriptor.GetConverter(value.GetType()).ConvertFromInvariantString(text);
      }
    }

    public virtual object Clone()
    {
      var copy = (GenericOptionsBase)MemberwiseClone();
      copy.values = new Dictionary<string, object>(values);
      return copy;
    }

    public void CopyTo(IOptionGroup target)
    {
      foreach (var pair in values)
        target.SetValue(pair.Key, pair.Value);
    }

    /// <summary>Named values declare no default: the value held.</summary>
    public object GetDefaultValue(string name) => GetValue(name);
  }

  /// <summary>Marks a user-settings provider whose page goes under Options.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class OptionsUserSettingsCategoryAttribute : Attribute
  {
  }

  /// <summary>Names the option group a settings page edits, with its caption and description keys.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class UserSettingsOptionAttribute : Attribute
  {
    public UserSettingsOptionAttribute(string optionGroupName)
    {
      OptionGroupName = optionGroupName;
    }

    public string OptionGroupName { get; private set; }
    public string Category { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Order { get; set; }
    public Type Resource { get; set; }
  }

  /// <summary>The edition feature a user-settings provider needs.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class UserSettingsProviderAttribute : Attribute
  {
    public string Feature { get; set; }
  }
}

namespace Devart.Shell.Common
{
  /// <summary>A provider of user settings; its attributes say which option group it offers.</summary>
  public abstract class UserSettingsProvider
  {
  }
}
