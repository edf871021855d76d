// Stand-in for the IDE shell's IoC container: typed and named registrations, resolution by constructor arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Devart.Shell
{
  public interface IIocContainer
  {
    T Resolve<T>();
    T Resolve<T>(params object[] args);
    T Resolve<T>(string name, params object[] args);
    bool IsRegistered<T>();
    IIocDependency<T> CreateDependency<T>();
    /// <summary>The container of a database provider.</summary>
    IIocContainer this[Guid providerId] { get; }
  }

  public interface IIocDependency<T>
  {
    T Value { get; }
  }

  public class IocContainer : IIocContainer
  {
    // A registration is either a ready instance or a type built on each resolve.
    readonly Dictionary<string, object> registrations = new Dictionary<string, object>();

    static string Key(Type type, string name) => type.FullName + "|" + name;

    public void Register<TService, TImplementation>(string name = null) where TImplementation : TService
    {
      registrations[Key(typeof(TService), name)] = typeof(TImplementation);
    }

    public void RegisterInstance<TService>(TService instance, string name = null)
    {
      registrations[Key(typeof(TService), name)] = instance;
    }

    public void Unregister<TService>(string name = null) => registrations.Remove(Key(typeof(TService), name));

    public bool IsRegistered<T>() => registrations.ContainsKey(Key(typeof(T), null));

    public T Resolve<T>() => Resolve<T>((string)null, new object[0]);

    public T Resolve<T>(params object[] args) => Resolve<T>((string)null, args);

    public T Resolve<T>(string name, params object[] args)
    {
      return (T)Resolve(typeof(T), name, args ?? new object[0]);
    }

    public IIocDependency<T> CreateDependency<T>() => new Dependency<T>(this);

    public IIocContainer this[Guid providerId] => ServiceManager.GetContainer(providerId);

    object Resolve(Type type, string name, object[] args)
    {
      object registered;
      if (registrations.TryGetValue(Key(type, name), out registered))
      {
        Type implementation = registered as Type;
        if (implementation == null)
          return registered;
        type = implementation;
      }
      else if (type.IsInterface || type.IsAbstract)
        throw new InvalidOperationException(string.Format("Type {0} is not registered{1}.", type.FullName, name == null ? "" : " as \"" + name + "\""));

      foreach (ConstructorInfo ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
      {
        object[] values;
        if (TryMatch(ctor.GetParameters(), args, out values))
          return ctor.Invoke(values);
      }
      throw new InvalidOperationException("No constructor of " + type.FullName + " matches the given arguments.");
    }

    // Given arguments fill the parameters in order; the rest are the container itself or registered services.
    bool TryMatch(ParameterInfo[] parameters, object[] args, out object[] values)
    {
      values = new object[parameters.Length];
      int next = 0;
      for (int i = 0; i < parameters.Length; i++)
      {
        Type type = parameters[i].ParameterType;
        if (next < args.Length && (args[next] == null ? !type.IsValueType : type.IsInstanceOfType(args[next])))
          values[i] = args[next++];
        else if (type.IsAssignableFrom(typeof(IocContainer)))
          values[i] = this;
        else if (registrations.ContainsKey(Key(type, null)))
          values[i] = Resolve(type, null, new object[0]);
        else if (parameters[i].IsOptional)
          values[i] = parameters[i].DefaultValue;
        else
          return false;
      }
      return next == args.Length;
    }

    class Dependency<T> : IIocDependency<T>
    {
      readonly IIocContainer container;
      T value;
      bool resolved;

      public Dependency(IIocContainer container)
      {
        this.container = container;
      }

      public T Value
      {
        get
        {
          if (!resolved)
          {
            value = container.Resolve<T>();
            resolved = true;
          }
          return value;
        }
      }
    }
  }

  public static class IocContainerExtensions
  {
    public static T Resolve<T>(IIocContainer container, params object[] args) => container.Resolve<T>(args);

    public static Devart.DbForge.IDbLanguageService ResolveDbLanguage(this IIocContainer container)
    {
      return container.Resolve<Devart.DbForge.IDbLanguageService>();
    }
  }
}
