using System;
using System.Collections;
using System.Collections.Generic;

using Devart.Shell;

using Devart.DbForge.DbObjects;

namespace Devart.DbForge.DbObjectControllers
{
  /// <summary>
  /// Class represents base helper for dml generators.
  /// </summary>
  /// <example>
  /// <code>
  /// DmlGeneratorHelper helper = new DmlGeneratorHelper(sqldocument.IoCContainer);
  /// IList listOfColumn = helper.CreateDmlColumns(true, source.Columns, scriptingObject.Table.Columns, null, true, false, true, refcomparisonoptions);
  /// DmlParameters dmlparameters = helper.CreateDmlParameters(scriptingObject.Table);
  /// dmlparameters.ObjectColumnsCount = 0;
  /// dmlparameters.IfCondition = optionssetting.IfCondition;
  /// </code>
  /// </example>
  public class DmlGeneratorHelper : IDmlGeneratorHelper
  {

    private IIocContainer container;
    private ISchemaObjectNameConverter nameConverter;
    private IServerInformation serverInformation;
     ///<param name="container">Container for dependency injection.</param>
    public DmlGeneratorHelper(IIocContainer container)
    {
      this.container = container;
      nameConverter = container.Resolve<ISchemaObjectNameConverter>();
    }

    /// <summary>
    /// Creates parameters for dml generators.
    /// </summary>
    /// <param name="table">Table for which will be created DML parameters.</param>
    /// <param name="isUseFullName">Specifies whether to use full table name or not.</param>
    public DmlParameters CreateDmlParameters(IDbObject table, bool isUseFullName = true)
    {
      DmlParameters dmlParameters = container.Resolve<DmlParameters>();
      dmlParameters.ObjectFullName = isUseFullName ? table.FullName : nameConverter.Validate(table.Name, ValidateOptions.QuoteIfNeeded | ValidateOptions.SchemaIncluded);
      dmlParameters.ObjectColumnsCount = 0;
      dmlParameters.ServerInformation = table.ServerInformation;
      return dmlParameters;
    }

    /// <summary>
    /// The connection on which the operation will be performed.
    /// </summary>
    public IServerInformation ServerInformation
    {
      get { return serverInformation; }
      set { serverInformation = value; }
    }

    protected ISchemaObjectNameConverter NameConverter
    {
      get { return nameConverter; }
    }

    /// <summary>
    /// Create DmlColumnInfo collection
    /// </summary>
    /// <param name="isSource">Specifies whether it is source or not.</param>
    /// <param name="columns">Collection of IDbColumns.</param>
    /// <param name="mappedColumns">Mapped collection of IDbColumns.</param>
    /// <param name="values">Collection the values for each DmlColumnInfo.</param>
    /// <param name="isConditional">Specifies the conditional flag.</param>
    /// <param name="isOrderable">Specifies the orderable flag.</param>
    /// <param name="isSelectable">Specifies the selectable flag.</param>
    /// <param name="options">Conversion options</param>
    public IList<DmlColumnInfo> CreateDmlColumns(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<object[]> values, bool isConditional, bool isOrderable,
      bool isSelectable, IOptionGroup options)
    {
      // A null values list is replaced by an empty one, so every column still gets an empty Values
      // list from UpdateValues rather than none.
      if (values == null)
        values = new List<object[]>();
      // The two lists are paired by index, so equal counts are required; a shorter mapped list
      // would otherwise fail partway with an index error.
      if (columns.Count != mappedColumns.Count)
      {
        throw new ArgumentException("Column and mappedColumn collection have different items count.");
      }
      List<DmlColumnInfo> addedGroupColumns = new List<DmlColumnInfo>();
      for (int i = 0; i < columns.Count; i++)
      {
        // Pairs are swapped when generating for the target, so the overload below always receives
        // the source-side column first and the target-side column second.
        DbColumn column = isSource ? (DbColumn) columns[i] : (DbColumn) mappedColumns[i];
        DbColumn mappedColumn = isSource ? (DbColumn) mappedColumns[i] : (DbColumn) columns[i];
        DmlColumnInfo dmlColumnItem = CreateDmlColumnInfo(isSource, column, mappedColumn, null, isConditional, isOrderable, isSelectable, options);
        // ColumnIndex records the position in the input lists, which is also the index of this
        // column's cell within each value row.
        dmlColumnItem.ColumnIndex = i;
        addedGroupColumns.Add(dmlColumnItem);
      }
      // Always true after the null check above, so values are always applied, even when the list
      // is empty.
      if (values != null)
        UpdateValues(isSource, columns, mappedColumns, addedGroupColumns, values);
      return addedGroupColumns;
    }
    public void UpdateValues(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<DmlColumnInfo> dmlColumns, IList<object[]> values)
    {
      // Columns, mappedColumns and dmlColumns must be index-aligned, and every row in values must
      // hold at least columns.Count cells.
      for (int i = 0; i < columns.Count; i++)
      {
        DbColumn column = isSource ? (DbColumn) columns[i] : (DbColumn) mappedColumns[i];
        DbColumn mappedColumn = isSource ? (DbColumn) mappedColumns[i] : (DbColumn) columns[i];
        DmlColumnInfo dmlColumnItem = dmlColumns[i];
        // Existing Values lists are reused and resized rather than replaced, so anything else
        // holding the list sees the update.
        if (dmlColumnItem.Values == null)
          dmlColumnItem.Values = new List<object>(values.Count);
        // Trimming or padding with nulls makes the list exactly values.Count long, so the indexed
        // assignment below never goes out of range; for 3 stored values and 5 rows, two nulls are
        // appended before all five are overwritten.
        if (dmlColumnItem.Values.Count != values.Count)
        {
          while (dmlColumnItem.Values.Count > values.Count)
          {
            dmlColumnItem.Values.RemoveAt(dmlColumnItem.Values.Count - 1);
          }
          while (dmlColumnItem.Values.Count < values.Count)
          {
            dmlColumnItem.Values.Add(null);
          }
        }
        for (int j = 0; j < values.Count; j++)
        {
          object[] row = values[j];
          // Cell i of row j belongs to column i, passed through ProcessValue so derived helpers
          // can convert it for the target.
          dmlColumnItem.Values[j] = ProcessValue(isSource, column, mappedColumn, row[i]);
        }
      }
    }
    /// <summary>
    /// Forms column type for each data column.
    /// </summary>
    /// <param name="forSource">Specifies whether it is source or not.</param>
    /// <param name="forSynchronization">Specifies whether it is used for synchronization or not.</param>
    /// <param name="sourceType">Source column type.</param>
    /// <param name="targetType">Target column type.</param>
    /// <param name="options">Conversion options</param>
    public virtual IDbColumnType FormColumnType(bool forSource, bool forSynchronization, IDbColumnType sourceType, IDbColumnType targetType, IOptionGroup options)
    {
      // The base returns the target type unchanged; derived helpers override it to fit the type
      // between source and target.
      return targetType;
    }
    /// <summary>
    /// Creating DML column info
    /// </summary>
    /// <param name="forSource">Specifies the forSource flag.</param>
    /// <param name="name">Specifies the column name.</param>
    /// <param name="columnType">Specifies the column type.</param>
    /// <param name="convertType">Specifies the convert type.</param>
    /// <param name="values">Valuse collection.</param>
    /// <param name="isConditional">Specifies the conditional flag.</param>
    /// <param name="isOrderable">Specifies the orderable flag.</param>
    /// <param name="isSelectable">Specifies the selectable flag.</param>
    /// <param name="options">Conversion options</param>
    public virtual DmlColumnInfo CreateDmlColumnInfo(bool forSource, string name, IDbColumnType columnType, IDbColumnType convertType, IList values, bool isConditional, bool isOrderable,
      bool isSelectable, IOptionGroup options)
    {
      // Calls from outside mark the column as not for synchronization; only the column-pair
      // overload passes true.
      return CreateDmlColumnInfo(forSource, false, name, columnType, convertType, values, isConditional, isOrderable, isSelectable, options);
    }

    /// <summary>
    /// Creating DML column info.
    /// </summary>
    /// <param name="forSource">Specifies the forSource flag.</param>
    /// <param name="sourceColumn">Specifies the source column.</param>
    /// <param name="targetColumn">Specifies the target column.</param>
    /// <param name="values">Valuse collection.</param>
    /// <param name="isConditional">Specifies the conditional flag.</param>
    /// <param name="isOrderable">Specifies the orderable flag.</param>
    /// <param name="isSelectable">Specifies the selectable flag.</param>
    /// <param name="options">Conversion options</param>
    protected virtual DmlColumnInfo CreateDmlColumnInfo(bool forSource, DbColumn sourceColumn, DbColumn targetColumn, IList values, bool isConditional, bool isOrderable,
      bool isSelectable, IOptionGroup options)
    {
      string name = sourceColumn.Name;
      if (!forSource)
      {
        // The name follows the side being generated for: the source name for source scripts, the
        // target name otherwise.
        name = targetColumn.Name;
      }
      DmlColumnInfo result = CreateDmlColumnInfo(forSource, true, name, sourceColumn.DataType, targetColumn.DataType, null, isConditional, isOrderable, isSelectable, options);
      // A collation is attached only when the source has one and it differs from the target's, so
      // matching or empty collations add nothing.
      if (!string.IsNullOrEmpty(sourceColumn.Collation) && sourceColumn.Collation != targetColumn.Collation)
      {
        result.ColumnCollation = targetColumn.Collation;
      }
      return result;
    }

    /// <summary>
    /// Identity in the base class; overrides convert a single cell value between the source and
    /// target columns.
    /// </summary>
    protected virtual object ProcessValue(bool isSource, DbColumn sourceColumn, DbColumn targetColumn, object value)
    {
      return value;
    }

    private DmlColumnInfo CreateDmlColumnInfo(bool forSource, bool forSynchronization, string name, IDbColumnType columnType, IDbColumnType convertType, IList values, bool isConditional, bool isOrderable,
      bool isSelectable, IOptionGroup options)
    {
      // Length, precision and scale come from the formed type, while the original type string is
      // the source or target type depending on forSource.
      DbColumnType resultType = (DbColumnType) FormColumnType(forSource, forSynchronization, columnType, convertType, options);
      // Names are bracketed only where needed and may carry a schema; the type strings come from
      // explicit conversions of DbColumnType to string.
      return new DmlColumnInfo(NameConverter.Validate(name, ValidateOptions.QuoteIfNeeded | ValidateOptions.SchemaIncluded), (string) (forSource ? (DbColumnType) columnType : (DbColumnType) convertType), (string) resultType, values)
      {
        IsConditional = isConditional,
        IsOrderable = isOrderable,
        IsSelectable = isSelectable,
        ColumnLength = resultType.Length,
        ColumnPrecision = resultType.Precision,
        ColumnScale = resultType.Scale
      };
    }
  }
}
