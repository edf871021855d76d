// Stand-in for the IDE's database wizard base: a shell wizard with a provider, a connection, the object it
// was started on and the objects selected, and the properties "ConnectionSupport", "InitialObject", "Provider".
using System;
using System.Collections;
using System.Collections.Generic;
using Devart.Shell;
using Devart.Shell.Wizards;

namespace Devart.DbForge.Wizards
{
  public abstract class DbForgeWizard : Wizard
  {
    readonly ArrayList selectedObjects = new ArrayList();
    object initialObject;
    int connectionTrackingSuppressed;

    public virtual IDataConnectionSupport ConnectionSupport { get; set; }

    public Guid Provider { get; set; }

    /// <summary>The provider's container, the shell's while no provider is set.</summary>
    public IIocContainer Container => Provider == Guid.Empty ? ServiceManager.Container : ServiceManager.GetContainer(Provider);

    /// <summary>The object the wizard was started on; one that is not a database is the single object selected.</summary>
    protected virtual object InitialObject
    {
      get { return initialObject; }
      set
      {
        initialObject = value;
        selectedObjects.Clear();
        if (value is IDbObject && !(value is IDatabase))
          selectedObjects.Add(value);
      }
    }

    public bool SingleObjectSelected => selectedObjects.Count == 1;

    public IList SelectedObjects => selectedObjects;

    /// <summary>While suppressed, changes of the connection list are not followed.</summary>
    public bool IsConnectionTracked => connectionTrackingSuppressed == 0;

    public void SuppressConnectionTracking() => connectionTrackingSuppressed++;

    public void ResumeConnectionTracking() => connectionTrackingSuppressed = Math.Max(0, connectionTrackingSuppressed - 1);

    /// <summary>The database names of the connection; empty without one.</summary>
    public ICollection GetDatabases(bool force)
    {
      var names = new List<string>();
      if (ConnectionSupport != null)
        foreach (object name in ConnectionSupport.GetDatabaseNames(force))
          names.Add(Convert.ToString(name));
      return names;
    }

    public override bool IsPropertySupported(string propertyName)
    {
      return propertyName == "ConnectionSupport" || propertyName == "InitialObject" || propertyName == "Provider" || base.IsPropertySupported(propertyName);
    }

    public override object GetProperty(string propertyName)
    {
      switch (propertyName)
      {
        case "ConnectionSupport":
          return ConnectionSupport;
        case "InitialObject":
          return InitialObject;
        case "Provider":
          return Provider;
      }
      return base.GetProperty(propertyName);
    }

    public override void SetProperty(string propertyName, object value)
    {
      switch (propertyName)
      {
        case "ConnectionSupport":
          ConnectionSupport = (IDataConnectionSupport)value;
          break;
        case "InitialObject":
          InitialObject = value;
          break;
        case "Provider":
          Provider = (Guid)value;
          break;
        default:
          base.SetProperty(propertyName, value);
          break;
      }
    }
  }
}
