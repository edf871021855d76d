// Stand-in for the IDE's script-generation contracts and the plain DML types they pass around.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Devart.DbForge.Compare;
using Devart.Shell;

namespace Devart.DbForge
{
  public enum DmlType { None, Insert, Update, Delete, DeleteTable, Replace, Missing }

  public enum ScriptType { Schema, Dml, Script }

  public enum GenerateContentType
  {
    Create,
    Alter,
    Drop,
    DropAndCreate,
    /// <summary>Another name of DropAndCreate; both mean the same content.</summary>
    DropAndCreateObject = DropAndCreate,
    Select,
    Insert,
    InsertUpdateStoredProcedure,
    Update,
    Delete,
    Execute,
    Definition
  }

  public interface IDdlGenerator
  {
    event EventHandler<DescribeProgressEventArgs> Progress;
    event EventHandler<ObjectDdlGeneratedEventArgs> ObjectDdlGenerated;
    event EventHandler<DbObjectErrorEventArgs> Error;
    IOptionGroup Options { get; set; }
    IDataConnectionSupport ConnectionSupport { get; set; }
    IDbCommandExtension Command { get; set; }
    bool AnalyseDependencies { get; set; }
    bool UseDefaultErrorHandler { get; set; }
    bool ForceRefresh { get; set; }
    void GenerateDdl();
    void Abort();
    void AddObjectInfo(string owner, string objectType, ICollection<string> names);
  }

  public interface IDmlGenerator
  {
    IOptionGroup Options { get; set; }
    ICodeFormatter Formatter { get; set; }
    string GenerateSelect(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues);
  }

  public interface IScriptBuilder
  {
    event EventHandler RecordProcessed;
    event EventHandler<StatementReadyEventArgs> StatementReady;
    TextWriter Output { get; set; }
    bool DirectWrite { get; set; }
    IOptionGroup Options { get; set; }
    /// <summary>True when the caller opens and ends the transactions itself.</summary>
    bool ExternalTransactionHandling { get; set; }
    bool SessionChangedIrreversibly { get; }
    long RecordsProcessed { get; }
    void BeginScript(ScriptType scriptType, IServerInformation information, bool prepareSession = true);
    void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams, IList<DmlColumnInfo> dmlColumns, object table);
    void ProcessDmlValues(IList<object> values);
    void ProcessDdlStatement(string statement);
    void ProcessComment(string comment, bool format = false);
    void BuildNewLine();
    void EndDmlForObject();
    void EndDml();
    void EndScript();
    void StartTransaction();
    void Commit();
    void Rollback();
  }

  /// <summary>An object taking part in a dependency sort.</summary>
  public interface IDependencySortProvider
  {
    IDbObject SortEntity { get; }
  }

  public interface IObjectInfo
  {
    string Owner { get; }
    string ObjectType { get; }
    string Schema { get; }
    string Name { get; }
    string Ddl { get; set; }
  }

  public interface IDependencySorter
  {
    IDictionary<IDependencySortProvider, IList<IObjectInfo>> Appendices { get; }
    List<IDependencySortProvider> SortByDependencies(IDictionary<string, IList<IDependencySortProvider>> objectsByTypes);
  }

  public interface ISqlScriptGenerator
  {
    string Generate(ICollection<IDbObject> dbObjects, GenerateContentType contentType);
  }

  public interface IDmlGeneratorHelper
  {
    DmlParameters CreateDmlParameters(IDbObject table, bool isUseFullName = true);
    IList<DmlColumnInfo> CreateDmlColumns(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<object[]> values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options);
  }

  public interface IDbObjectScriptGenerationHelper
  {
    ISchemaComparisonOptions CreateMinimalSynchronizationOptions();
    void TuneSynchronizationOptions(IOptionGroup options);
  }

  /// <summary>Scripts of objects by owner, type, schema and name.</summary>
  public interface IDdlCollection
  {
    string this[int index] { get; }
    string Script { get; }
    void GetObjectInfo(int index, out string owner, out string objectType, out string schema, out string name);
    string GetObjectDdl(string owner, string objectType, string schema, string name);
    void AddObject(string owner, string objectType, string schema, string name, string ddl);
  }

  /// <summary>The target of a DML statement.</summary>
  public class DmlParameters : ICloneable
  {
    public string ObjectFullName { get; set; }
    /// <summary>Columns of the object; -1 when unknown.</summary>
    public int ObjectColumnsCount { get; set; } = -1;
    public IServerInformation ServerInformation { get; set; }
    public bool EnforceColumnList { get; set; }
    public bool EnforceDeleteStatement { get; set; }
    public bool UseFormatter { get; set; }
    public bool UseSelectDistinct { get; set; }
    public string CustomValuesClause { get; set; }
    public string CustomWhereClause { get; set; }

    public object Clone() => MemberwiseClone();
  }

  /// <summary>A column of a DML statement with its values.</summary>
  public class DmlColumnInfo
  {
    public DmlColumnInfo(string columnName, string originalType, string type, IList values)
    {
      ColumnName = columnName;
      OriginalType = originalType;
      Type = type;
      Values = values;
      IsSelectable = true;
    }

    public string ColumnName { get; set; }
    public string OriginalType { get; set; }
    public string Type { get; set; }
    public IList Values { get; set; }
    public bool IsConditional { get; set; }
    public bool IsOrderable { get; set; }
    public bool IsSelectable { get; set; }
    public bool IsExpression { get; set; }
    public string Expression { get; set; }
    public int ColumnIndex { get; set; }
    public int ColumnLength { get; set; }
    public int ColumnPrecision { get; set; }
    public int ColumnScale { get; set; }
    public string ColumnCollation { get; set; }
    /// <summary>The values are already SQL literals and are written as they are.</summary>
    public bool IsAlreadyFormatted { get; set; }

    /// <summary>Columns are the same column when their names are.</summary>
    public override bool Equals(object obj) => obj is DmlColumnInfo other && other.ColumnName == ColumnName;

    public override int GetHashCode() => ColumnName == null ? 0 : ColumnName.GetHashCode();
  }

  public class StatementReadyEventArgs : EventArgs
  {
    public StatementReadyEventArgs(string statementText)
    {
      StatementText = statementText;
    }

    public string StatementText { get; set; }
    public bool Ignore { get; set; }
  }

  /// <summary>A writer into a growing character buffer.</summary>
  public class CharListWriter : StringWriter
  {
    readonly CharList list;

    public CharListWriter()
    {
    }

    /// <summary>A writer appending to the given list instead of its own buffer.</summary>
    public CharListWriter(CharList list)
    {
      this.list = list;
    }

    public override void Write(char value)
    {
      if (list == null)
        base.Write(value);
      else
        list.Add(value);
    }

    public override void Write(string value)
    {
      if (list == null)
        base.Write(value);
      else
        list.AddRange(value);
    }

    public override void Write(char[] buffer, int index, int count)
    {
      if (list == null)
        base.Write(buffer, index, count);
      else
        list.AddRange(buffer, index, count);
    }

    public override string ToString() => list == null ? base.ToString() : list.ToString();

    /// <summary>Makes room for the given number of characters ahead of writing them.</summary>
    public void PrePlace(int charCount)
    {
      var sb = GetStringBuilder();
      sb.EnsureCapacity(sb.Length + charCount);
    }
  }
}

namespace Devart.DbForge.Repository.Obsolete
{
  public interface IDbDeclarationRepository
  {
    IDataConnectionSupport ConnectionSupport { set; }
  }
}
