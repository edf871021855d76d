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
  }

  /// <summary>An option group whose options are its public fields and properties marked [Persistent].</summary>
  public class OptionGroup : IOptionGroup, ICloneable
  {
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
