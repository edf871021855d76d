// Stand-in for the IDE shell's option groups: named options read and written through the [Persistent] members.
using System;
using System.Reflection;

namespace Devart.Shell
{
  public interface IOptionGroup
  {
    object GetValue(string name);
    T GetValue<T>(string name);
    void SetValue(string name, object value);
    bool IsOptionSupported(string name);
    /// <summary>Writes the options as elements named after them.</summary>
    void Save(System.Xml.XmlWriter writer);
    /// <summary>Reads the option elements from the reader's position to the end of the enclosing element.</summary>
    void Load(System.Xml.XmlReader reader);
    object Clone();
    /// <summary>Writes the options this group holds into the target.</summary>
    void CopyTo(IOptionGroup target);
    object GetDefaultValue(string name);
  }

  /// <summary>An option group whose options are its public fields and properties marked [Persistent].</summary>
  public class OptionGroup : IOptionGroup, ICloneable
  {
    /// <summary>A new group starts with the values its members' [DefaultValue] attributes name.</summary>
    public OptionGroup()
    {
      foreach (MemberInfo member in GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
      {
        var value = member.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>(true)?.Value;
        if (member is FieldInfo field && !field.IsInitOnly && field.FieldType.IsInstanceOfType(value))
          field.SetValue(this, value);
        else if (member is PropertyInfo property && property.CanWrite && property.GetIndexParameters().Length == 0 && property.PropertyType.IsInstanceOfType(value))
          property.SetValue(this, value, null);
      }
    }

    MemberInfo Find(string name)
    {
      foreach (MemberInfo member in GetType().GetMember(name, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance))
        if (member.IsDefined(typeof(Common.OptionGroup.PersistentAttribute), true))
          return member;
      return null;
    }

    MemberInfo Get(string name)
    {
      MemberInfo member = Find(name);
      if (member == null)
        throw new ArgumentException(string.Format("Option '{0}' is not supported by {1}.", name, GetType().Name), nameof(name));
      return member;
    }

    public virtual bool IsOptionSupported(string name) => Find(name) != null;

    public virtual object GetValue(string name)
    {
      MemberInfo member = Get(name);
      return member is FieldInfo field ? field.GetValue(this) : ((PropertyInfo)member).GetValue(this, null);
    }

    public T GetValue<T>(string name) => (T)GetValue(name);

    public virtual void SetValue(string name, object value)
    {
      MemberInfo member = Get(name);
      if (member is FieldInfo field)
        field.SetValue(this, value);
      else
        ((PropertyInfo)member).SetValue(this, value, null);
    }

    public virtual object Clone() => MemberwiseClone();

    /// <summary>Writes each [Persistent] option as an element holding its invariant text.</summary>
    public virtual void Save(System.Xml.XmlWriter writer)
    {
      foreach (MemberInfo member in GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
      {
        if (!(member is FieldInfo || member is PropertyInfo) || !member.IsDefined(typeof(Common.OptionGroup.PersistentAttribute), true))
          continue;
        object value = GetValue(member.Name);
        if (value == null)
          continue;
        writer.WriteStartElement(member.Name);
        writer.WriteString(System.ComponentModel.TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value));
        writer.WriteEndElement();
      }
    }

    /// <summary>Reads option elements until the enclosing element ends; unknown ones are skipped.</summary>
    public virtual void Load(System.Xml.XmlReader reader)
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
        MemberInfo member = Find(name);
        if (member == null)
          continue;
        Type type = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
        SetValue(name, System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text));
      }
    }

    public virtual void CopyTo(IOptionGroup target)
    {
      foreach (MemberInfo member in GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
        if ((member is FieldInfo || member is PropertyInfo) && member.IsDefined(typeof(Common.OptionGroup.PersistentAttribute), true) && target.IsOptionSupported(member.Name))
          target.SetValue(member.Name, GetValue(member.Name));
    }

    /// <summary>The option's [DefaultValue]; the default of its type when it has none.</summary>
    public virtual object GetDefaultValue(string name)
    {
      MemberInfo member = Get(name);
      var attribute = (System.ComponentModel.DefaultValueAttribute)Attribute.GetCustomAttribute(member, typeof(System.ComponentModel.DefaultValueAttribute), true);
      if (attribute != null)
        return attribute.Value;
      Type type = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
      return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
  }
}

namespace Devart.Shell.Common.OptionGroup
{
  /// <summary>Marks a member of an option group as an option that is saved and restored.</summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class PersistentAttribute : Attribute
  {
  }
}
