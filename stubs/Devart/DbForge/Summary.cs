// Stand-in for the IDE's summary window contracts and the SQL executor it runs previews with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Devart.Shell;

namespace Devart.DbForge
{
  [Flags]
  public enum SummaryTypes { None = 0, Text = 1, Data = 2, Properties = 4 }

  /// <summary>Anything the summary window can show.</summary>
  public interface ISummaryObject
  {
    SummaryTypes SupportedTypes { get; }
  }

  public interface ISummaryProperties
  {
    IList<SummaryPropertyColumn> Columns { get; }
    IList<IList> Values { get; }
  }

  public interface ISummaryInfo
  {
    string DatabaseName { get; }
    SummaryTypes SummaryType { get; }
    ISummaryProperties Properties { get; set; }
    DataTable Data { get; set; }
    string Text { get; set; }
  }

  public class SummaryPropertyColumn
  {
    public SummaryPropertyColumn(string name, Type type) : this(name, type, 0)
    {
    }

    public SummaryPropertyColumn(string name, Type type, int width)
    {
      Name = name;
      Type = type;
      Width = width;
    }

    public string Name { get; private set; }
    public Type Type { get; private set; }
    /// <summary>Width in pixels; 0 for the default.</summary>
    public int Width { get; private set; }
  }

  public class GetSummaryInfoEventArgs : AsyncCompletedEventArgs
  {
    public GetSummaryInfoEventArgs(ISummaryObject summaryObject, ISummaryInfo result, Exception error, bool cancelled, object userState)
      : base(error, cancelled, userState)
    {
      SummaryObject = summaryObject;
      Result = result;
    }

    public ISummaryObject SummaryObject { get; private set; }
    public ISummaryInfo Result { get; private set; }
  }

  public interface ISummaryController
  {
    event EventHandler<GetSummaryInfoEventArgs> GetSummaryInfoCompleted;
    bool IsBusy { get; }
    void GetSummaryInfoAsync(object userState, ISummaryObject summaryObject, SummaryTypes summaryType, bool forceRefresh);
    void CancelAsync(object userState);
  }

  public interface ISummaryWindowService
  {
    ISummaryController GetController(Type objectType);
    void RegisterController(Type objectType, Type controllerType);
  }

  public class ShowDataEventArgs : EventArgs
  {
    public ShowDataEventArgs(IList<DataTable> tables)
    {
      Tables = tables;
    }

    public IList<DataTable> Tables { get; private set; }
  }

  /// <summary>Runs SQL on a connection and hands out the result sets.</summary>
  public interface ISqlExecutor : IAsyncOperation, IAsyncSqlOperation
  {
    new void Cancel();
    bool NavigateToError { set; }
    bool ShowErrorMessages { set; }
    bool IsFragmentaryExecute { set; }
    OutputLevel OutputLevel { set; }
    event EventHandler<ShowDataEventArgs> ShowData;
    event EventHandler<AsyncOperationEventArgs> Done;
    string Sql { set; }
    string Moniker { set; }
    IErrorProvider ErrorProvider { set; }
    IDataConnectionSupport ConnectionSupport { set; }
    string Database { set; }
    int PageLength { set; }
    void SetProperty(string name, object value);
  }
}

namespace Devart.DbForge
{
  /// <summary>
  /// The summary window's controllers: one per registered object type, found for a type, its nearest base type,
  /// or else an interface it implements.
  /// </summary>
  public class SummaryWindowService : ISummaryWindowService
  {
    readonly Dictionary<Type, Type> controllerTypes = new Dictionary<Type, Type>();
    readonly Dictionary<Type, ISummaryController> controllers = new Dictionary<Type, ISummaryController>();

    public void RegisterController(Type objectType, Type controllerType)
    {
      lock (controllers)
      {
        controllerTypes[objectType] = controllerType;
        controllers.Remove(objectType);
      }
    }

    /// <summary>The controller of the type, created on first use; null when no type it derives from has one.</summary>
    public ISummaryController GetController(Type objectType)
    {
      lock (controllers)
      {
        foreach (Type type in BaseTypes(objectType).Concat(objectType.GetInterfaces()))
        {
          if (controllers.TryGetValue(type, out ISummaryController controller))
            return controller;
          if (controllerTypes.TryGetValue(type, out Type controllerType))
            return controllers[type] = (ISummaryController)Activator.CreateInstance(controllerType, true);
        }
        return null;
      }
    }

    static IEnumerable<Type> BaseTypes(Type type)
    {
      for (; type != null; type = type.BaseType)
        yield return type;
    }
  }
}
