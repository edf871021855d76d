// Stand-in for the IDE shell's module registrations into a provider's IoC container, and the controller
// an option group may have for the options editor.
using System;
using System.Collections.Generic;

namespace Devart.Shell
{
  /// <summary>Marks a class whose Register the shell calls with the provider container's builder.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class IocRegistrationAttribute : Attribute
  {
  }

  public interface IIocContainerBuilder
  {
    void Register<TImplementation, TService>() where TImplementation : TService;
    void Register<TImplementation, TService>(string name) where TImplementation : TService;
  }

  public interface IIocModuleRegistration
  {
    void Register(IIocContainerBuilder builder);
  }

  /// <summary>Registers into an IocContainer.</summary>
  public class IocContainerBuilder : IIocContainerBuilder
  {
    readonly IocContainer container;

    public IocContainerBuilder(IocContainer container)
    {
      this.container = container;
    }

    public void Register<TImplementation, TService>() where TImplementation : TService => container.Register<TService, TImplementation>();

    public void Register<TImplementation, TService>(string name) where TImplementation : TService => container.Register<TService, TImplementation>(name);
  }

  /// <summary>How the options editor shows and edits an option group's options.</summary>
  public interface IOptionGroupController
  {
    bool Edit(object context, IOptionGroup group, string name, IList<string> optionsToRefresh);
    object GetDefaultValue(object context, IOptionGroup group, string name);
    string GetDescription(object context, IOptionGroup group, string name);
    string GetDisplayText(object context, IOptionGroup group, string name);
    string GetName(object context, IOptionGroup group, string name);
    object GetValue(object context, IOptionGroup group, string name);
    bool HasSpecialEditor(object context, IOptionGroup group, string name);
    bool IsEnabled(object context, IOptionGroup group, string name);
    bool IsVisible(object context, IOptionGroup group, string name);
    bool OnValueChanging(object context, IOptionGroup group, string name, object newValue, IList<string> optionsToRefresh);
    bool SetValue(object context, IOptionGroup group, string name, object value, IList<string> optionsToRefresh);
  }
}

namespace Devart.Shell
{
  public interface IImageRepository
  {
    System.Windows.Forms.ImageList ImageList { get; }
  }
}
