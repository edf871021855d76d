// Stand-in for the IDE's object describer (reads object details from the server) and its event arguments.
using System;
using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// What to do after an error: Cancel stops the whole operation, Retry runs the failed step again, Ignore goes
  /// on past this error, IgnoreAll past this and every later one; a generator may Throw the error or decide
  /// itself (Intellectual).
  /// </summary>
  public enum ErrorAction { Throw, Retry, Ignore, IgnoreAll, Intellectual, Cancel }

  public interface IDbObjectDescriber : IAsyncOperation
  {
    event EventHandler<ObjectDescribingEventArgs> ObjectDescribing;
    event EventHandler<GroupDescribingEventArgs> GroupDescribing;
    event EventHandler<DescribeProgressEventArgs> Progress;
    event EventHandler<DbObjectErrorEventArgs> Error;
    IDataConnectionSupport ConnectionSupport { get; set; }
    IDbCommandExtension Command { get; set; }
    IOptionGroup Options { get; set; }
    bool ForceRefresh { get; set; }
    bool CacheObjects { get; set; }
    TextCache TextCache { get; set; }
    string DatabaseName { get; set; }
    string GroupName { get; set; }
    /// <summary>The schema whose objects are described; null for all.</summary>
    string SchemaCriteria { get; set; }
    /// <summary>The objects to describe; null for all.</summary>
    object[] Criteria { get; set; }
    bool CriteraContainsAllDatabaseObjects { get; set; }
    IList<IDbObject> DescribedObjects { get; }
    void Invoke();
    void DescribeSingleObject(IDbObject dbObject);
  }

  public class GroupDescribingEventArgs : EventArgs
  {
    public GroupDescribingEventArgs(string groupName, string previousInvalidGroupName)
    {
      GroupName = groupName;
      PreviousInvalidGroupName = previousInvalidGroupName;
    }

    public bool Cancel { get; set; }
    public string GroupName { get; private set; }
    public string PreviousInvalidGroupName { get; private set; }
  }

  public class ObjectDescribingEventArgs : EventArgs
  {
    public ObjectDescribingEventArgs(IDbObject dbObject)
    {
      DbObject = dbObject;
    }

    public bool Cancel { get; set; }
    public IDbObject DbObject { get; private set; }
  }

  public class DescribeProgressEventArgs : EventArgs
  {
    public DescribeProgressEventArgs(int position, string ownerName, string objectName, string groupName, string subGroupName, int indexFrom, int indexTo)
    {
      Position = position;
      OwnerName = ownerName;
      ObjectName = objectName;
      GroupName = groupName;
      SubGroupName = subGroupName;
      IndexFrom = indexFrom;
      IndexTo = indexTo;
    }

    public int Position { get; private set; }
    public string OwnerName { get; private set; }
    public string ObjectName { get; private set; }
    public string GroupName { get; private set; }
    public string SubGroupName { get; private set; }
    public int IndexFrom { get; private set; }
    public int IndexTo { get; private set; }
  }

  public class DbObjectErrorEventArgs : EventArgs
  {
    public DbObjectErrorEventArgs(bool handled, Exception exception, IDbObject[] dbObjects, ErrorAction action)
    {
      Handled = handled;
      Exception = exception;
      DbObjects = dbObjects;
      Action = action;
    }

    public IDbObject[] DbObjects { get; private set; }
    public Exception Exception { get; private set; }
    public string GroupName { get; set; }
    public ErrorAction Action { get; set; }
    public bool Handled { get; set; }
  }

  public class ObjectDdlGeneratedEventArgs : EventArgs
  {
    public ObjectDdlGeneratedEventArgs(IDbObject dbObject, string owner, string objectType, string schema, string name, string ddl, Exception exception)
    {
      DbObject = dbObject;
      Owner = owner;
      ObjectType = objectType;
      Schema = schema;
      Name = name;
      Ddl = ddl;
      Exception = exception;
    }

    public IDbObject DbObject { get; private set; }
    public string Owner { get; private set; }
    public string ObjectType { get; private set; }
    public string Schema { get; private set; }
    public string Name { get; private set; }
    public string Ddl { get; private set; }
    public Exception Exception { get; private set; }
  }

  public interface IProductInfo
  {
  }

  /// <summary>Object texts read during one describe, kept for reuse until cleared.</summary>
  public class TextCache
  {
    readonly Dictionary<string, string> texts = new Dictionary<string, string>();

    public TextCache(IProductInfo productInfo)
    {
      ProductInfo = productInfo;
    }

    public IProductInfo ProductInfo { get; private set; }

    /// <summary>The text cached under the key, or null.</summary>
    public string this[string key]
    {
      get { lock (texts) return texts.TryGetValue(key, out string text) ? text : null; }
      set { lock (texts) texts[key] = value; }
    }

    public void Clear()
    {
      lock (texts)
        texts.Clear();
    }
  }

  /// <summary>An option group holding the given values.</summary>
  public class GenericOptions : GenericOptionsBase
  {
    public GenericOptions(params KeyValuePair<string, object>[] values)
    {
      foreach (var pair in values)
        SetValue(pair.Key, pair.Value);
    }
  }
}
