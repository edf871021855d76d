using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Devart.DbForge.Compare;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.DbObjectControllers
{
  /// <summary>
  /// Base class for script generator.
  /// </summary>
  public abstract class SqlScriptGenerator : ISqlScriptGenerator
  {
    #region Constants

    /// <summary>
    /// DEFAULT keyword of SQL-language.
    /// </summary>
    protected const string DefaultValueKeyword = "DEFAULT";
    /// <summary>
    /// Indent of the value in the INSERT statement: value list, the first element.
    /// </summary>
    protected const string InsertStatementListIndentFirst = "  ";

    /// <summary>
    /// Indent of the value in the INSERT statement for the value list: following elements.
    /// </summary>
    protected const string InsertStatementListIndentNext = " ,";
    /// <summary>
    /// Format of the column comments.
    /// </summary>
    protected const string CommentsFormat = "-- {0} - {1}{2}";
    /// <summary>
    /// Format of the NOT NULL column tag.
    /// </summary>
    protected const string ColumnNotNullTag = "NOT NULL";
    /// <summary>
    /// Format of the insert script.
    /// </summary>
    protected const string InsertStatementPattern = @"INSERT INTO {0}
(
{1})
VALUES
(
{2});";

    /// <summary>
    /// Format of the update script.
    /// </summary>
    protected const string UpdateStatementPattern = @"UPDATE {0} 
SET
{2}
WHERE
{1}
;";
    /// <summary>
    /// Format of the delete script.
    /// </summary>
    protected const string DeleteStatementPattern = @"DELETE FROM {0}
WHERE
{1}
;";

    #endregion

    #region Fields

    private ISchemaComparisonOptions synchronizationOptions;
    
    private GenerateAsOptionGroup fOptions;
    private ISchemaObjectNameConverter fNameConverter;
    private IDmlGenerator generator;
    private ICodeFormatter codeFormatter;
    private IIocContainer fContainer;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the SqlScriptGenerator class.
    /// </summary>
    /// <param name="container">IoC-container</param>
    protected SqlScriptGenerator(IIocContainer container)
    {
      fContainer = container;
      codeFormatter = container.ResolveDbLanguage().CreateFormatter();
      fNameConverter = container.Resolve<ISchemaObjectNameConverter>();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the data manipulation language code generator.
    /// </summary>
    public IDmlGenerator DmlGenerator
    {
      get 
      {
        // Resolved on first use unless a generator was assigned through the setter.
        if (generator == null)
          generator = fContainer.Resolve<IDmlGenerator>();
        return generator; 
      }
      set { generator = value; }
    }

    /// <summary>
    /// Gets the IoC-container.
    /// </summary>
    protected IIocContainer Container
    {
      get { return fContainer; }
    }

    /// <summary>
    /// Gets the Name Converter.
    /// </summary>
    protected ISchemaObjectNameConverter NameConverter
    {
      get { return fNameConverter; }
    }

    /// <summary>
    /// Gets the Code Formatter.
    /// </summary>
    protected virtual ICodeFormatter CodeFormatter
    {
      get { return codeFormatter; }
    }

    /// <summary>
    /// Gets default value for Date/Time data type.
    /// </summary>
    protected virtual string DateTimeTypeDefaultValue
    {
      get { return "GETDATE()"; }
    }

    /// <summary>
    /// Gets or sets a value for compare-related options.
    /// </summary>
    protected ISchemaComparisonOptions SynchronizationOptions
    {
      get
      {
        // Options are built only once, and only when a comparison service is registered; otherwise
        // this stays null and callers must not depend on it.
        if (synchronizationOptions == null && (fContainer != null && fContainer.IsRegistered<IComparisonService>()))
        {
          synchronizationOptions = CreateSynchronizationOptions();
          TuneSynchronizationOptions(synchronizationOptions);
        }

        return synchronizationOptions;
      }
    }

    /// <summary>
    /// Gets the describe options.
    /// </summary>
    protected GenerateAsOptionGroup Options
    {
      get
      {
        if (fOptions == null)
          fOptions = new GenerateAsOptionGroup();
        return fOptions;
      }
    }

    /// <summary>
    /// Returns a string that separates one SQL statement from another.
    /// </summary>
    protected virtual string InterstatementSeparator
    {
      get
      {
        // Empty by default; derived classes return their dialect's batch separator.
        return string.Empty;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Generates script.
    /// </summary>
    /// <param name="dbObjects">Database objects collection.</param>
    /// <param name="contentType">Type of the script content.</param>
    /// <returns>Description of the object.</returns>
    public string Generate(ICollection<IDbObject> dbObjects, GenerateContentType contentType)
    {
      if (dbObjects == null)
        throw new ArgumentNullException("dbObjects");
      // An empty collection is rejected rather than producing an empty script.
      if (dbObjects.Count == 0)
        throw new ArgumentException("dbObjects");

      StringBuilder resultSB = new StringBuilder();
      PreGenerate(dbObjects, contentType, resultSB);
      foreach (IDbObject dbObject in dbObjects)
      {
        // A null element stops generation part way; nothing built so far is returned.
        if (dbObject == null)
          throw new ArgumentNullException("dbObject");

        // Objects after the first are separated by one blank line; text written by PreGenerate
        // also counts, so the first object gets a separator when a preamble exists.
        if (resultSB.Length > 0)
          resultSB.AppendLine().AppendLine();
        resultSB.Append(Generate(dbObject, contentType));
      }

      return resultSB.ToString();
    }

    /// <summary>
    /// Generates script before calling the objects generation.
    /// </summary>
    /// <param name="dbObjects">Database objects collection.</param>
    /// <param name="contentType">Type of the script content.</param>
    /// <param name="script">Script content buffer.</param>
    protected virtual void PreGenerate(ICollection<IDbObject> dbObjects, GenerateContentType contentType, StringBuilder script)
    {
    }

    /// <summary>
    /// Generates script.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <param name="contentType">Type of the script content.</param>
    /// <returns>Description of the object.</returns>
    protected virtual string Generate(IDbObject dbObject, GenerateContentType contentType)
    {
      if (dbObject == null)
        throw new ArgumentNullException("dbObject");

      DescribeDbObject(dbObject, contentType);

      switch (contentType)
      {
        case GenerateContentType.Create:
          // Create and Alter both produce the create text; NeedFormat lets derived classes skip
          // the slow formatter.
          return NeedFormat(dbObject) ? CodeFormatter.FormatText(GetCreateText(dbObject)) : GetCreateText(dbObject);

        case GenerateContentType.Alter:
          return NeedFormat(dbObject) ? CodeFormatter.FormatText(GetCreateText(dbObject)) : GetCreateText(dbObject);

        case GenerateContentType.Drop:
          return CodeFormatter.FormatText(GetDropText(dbObject));

        case GenerateContentType.DropAndCreate:
          return NeedFormat(dbObject) ? CodeFormatter.FormatText(GetDropAndCreateText(dbObject)) : GetDropAndCreateText(dbObject);

        case GenerateContentType.Select:
          IDbTable dbTableSelect = GetTable(dbObject, "Select");
          return CodeFormatter.FormatText(GenerateSelect(dbTableSelect));

        case GenerateContentType.Insert:
          IDbTable dbTableInsert = GetTable(dbObject, "Insert");
          // Insert, update, delete and stored procedure text is returned unformatted so its layout
          // and trailing column comments stay as built.
          return GenerateInsert(dbTableInsert);

        case GenerateContentType.InsertUpdateStoredProcedure:
          IDbTable dbTableInsertUpdate = GetTable(dbObject, "InsertUpdateStoredProcedure");
          return GenerateInsertUpdateStoredProcedure(dbTableInsertUpdate);

        case GenerateContentType.Update:
        case GenerateContentType.Delete:
          IDbTable dbTableUpdateOrDelete = GetTable(dbObject, "Update/Delete");
          return GenerateUpdateOrDelete(dbTableUpdateOrDelete, contentType == GenerateContentType.Delete);

        case GenerateContentType.Execute:
          return CodeFormatter.FormatText(GenerateExecute(dbObject));

        case GenerateContentType.Definition:
          // A null first argument asks for the object's definition without a comparison target.
          return CodeFormatter.FormatText(dbObject.GetAlterText(null, Options));

        default:
          throw new InvalidOperationException("Unknown the value of content type.");
      }
    }

    /// <summary>
    /// Checks whether a source code of a database object must be formatted.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <returns>True if a source code of the database object needs to be formatted.</returns>
    /// <remarks>Source code formatting slows down the script generation process. Therefore, skipping excess formatting improves performance.</remarks>
    protected virtual bool NeedFormat(IDbObject dbObject)
    {
      return true;
    }

    /// <summary>
    /// Create comparison options.
    /// </summary>
    protected virtual ISchemaComparisonOptions CreateSynchronizationOptions()
    {
      // Options are resolved from the comparison service's own container, not from this
      // generator's container.
      return (fContainer.Resolve<IComparisonService>().Container).Resolve<ISchemaComparisonOptions>();
    }

    /// <summary>
    /// Tune comparison options.
    /// </summary>
    protected virtual void TuneSynchronizationOptions(IOptionGroup options)
    {
      fContainer.Resolve<IDbObjectScriptGenerationHelper>().TuneSynchronizationOptions(options);
    }

    /// <summary>
    /// Generates Execute statement.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <returns>Script fot the Execute statement.</returns>
    protected virtual string GenerateExecute(IDbObject dbObject)
    {
      return string.Empty;
    }

    /// <summary>
    /// Describes the database object.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <param name="type">Description type.</param>
    protected virtual void DescribeDbObject(IDbObject dbObject, GenerateContentType type)
    {
      // Drop scripts need only the object's name, so no describe round trip is made.
      if (type == GenerateContentType.Drop)
        return;

      IDbObjectDescriber describer = fContainer.Resolve<IDbObjectDescriber>();

      if (dbObject is IDbTable)
      {
        switch (type)
        {
          case GenerateContentType.Select:
          case GenerateContentType.Insert:
          case GenerateContentType.InsertUpdateStoredProcedure:
          case GenerateContentType.Update:
          case GenerateContentType.Delete:
            // Describe columns only - to use in the dbTable.Columns collection
            describer.GroupDescribing += delegate(object s, GroupDescribingEventArgs e) { e.Cancel = e.GroupName != "Column" && e.GroupName != "IndexConstraint"; };
            break;
        }
      }
      else if (dbObject is IDbProcedure)
      {
        // Procedures are described with extended details, which the execute script may rely on.
        describer.Options = new GenericOptions(new KeyValuePair<string, object>("UseExtendedDescribe", true));
      }

      describer.DescribeSingleObject(dbObject);
    }

    /// <summary>
    /// Generates Select statement.
    /// </summary>
    /// <param name="dbTable">Database table.</param>
    /// <returns>Script for Select statement.</returns>
    protected virtual string GenerateSelect(IDbTable dbTable)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT ");
      for (int i = 0; i < dbTable.Columns.Count; i++)
      {
        if (i > 0)
          sb.Append(", ");
        sb.Append(NameConverter.Validate(dbTable.Columns[i].Name, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords));
      }

      sb.Append(" FROM ");
      sb.Append(GetDbObjectName((DbObject)dbTable));
      sb.Append(";");
      return sb.ToString();
    }

    /// <summary>
    /// Generates Insert\Update stored procedure.
    /// </summary>
    /// <param name="table">Database table.</param>
    /// <returns>Script for stored procedure.</returns>
    protected string GenerateInsertUpdateStoredProcedure(IDbTable table)
    {
      CultureInfo info = CultureInfo.InvariantCulture;
      string tableName = string.Format(info, "{0}.{1}", NameConverter.Validate(table.SchemaName, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords), NameConverter.Validate(table.Name, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords));
      string delimeter = string.Format(",{0}", Environment.NewLine);
      string script = @"CREATE PROCEDURE {0}
{1} AS
BEGIN
  {2}
    UPDATE {3} SET
{4}
    WHERE {5}
  ELSE
    INSERT INTO {6} (
{7})
    VALUES(
{8})
END";
      DbColumn[] columns = table.Columns.OfType<DbColumn>().ToArray();
      // Only the first primary key column is used, so a composite key is matched on one column
      // alone.
      DbColumn primaryKey = columns.FirstOrDefault(c => c.IsPrimary);

      StringBuilder parameters = new StringBuilder();
      StringBuilder updateBody = new StringBuilder();
      StringBuilder insertNames = new StringBuilder();
      StringBuilder insertValues = new StringBuilder();
      StringBuilder where = new StringBuilder();

      // With a primary key the existence check and update filter on that key only; without one
      // every column is compared, joined by AND.
      if (primaryKey != null)
        where.AppendFormat(info, "{0} = @{1}",
          NameConverter.Validate(primaryKey.Name),
          GetValidParameterName(primaryKey.Name)
        );

      for (int i = 0; i < columns.Length; i++)
      {
        string columnName = NameConverter.Validate(columns[i].Name);
        string parameterName = GetValidParameterName(columns[i].Name);
        // The last column gets no trailing comma and newline; setting delimeter to null makes the
        // Append calls add nothing from here on.
        if (i == columns.Length - 1)
          delimeter = null;

        parameters.AppendFormat(info, "  @{0} {1}", parameterName, columns[i].DataType.GetTypeString()).Append(delimeter);

        insertNames.Append("      ").Append(columnName).Append(delimeter);
        insertValues.AppendFormat(info, "      @{0}", parameterName).Append(delimeter);

        if (primaryKey == null) //search condition by all fields
        {
          where.Append(where.Length > 0 ? " AND " : string.Empty);
          where.AppendFormat(info, "{0} = @{1}", columnName, parameterName);
        }

        // The key column is never assigned in the UPDATE SET list. If the table has only the key
        // column, that list ends up empty.
        if (!ReferenceEquals(columns[i], primaryKey))
          updateBody.Append(updateBody.Length > 0 ? "," + Environment.NewLine : null).AppendFormat(info, "      {0} = @{1}", columnName, parameterName);

      }

      string selectFormatString = @"IF EXISTS
  (SELECT * FROM {0} WHERE {1})";

      // Example for table dbo.Orders with key Id and column Qty: procedure Orders_IU takes @Id and
      // @Qty, checks IF EXISTS on Id = @Id, then updates Qty or inserts both columns.
      return string.Format(info, script,
        NameConverter.Validate(string.Format("{0}_IU", table.Name), ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords),
        parameters.ToString(),
        string.Format(info, selectFormatString, tableName, where),
        tableName,
        updateBody.ToString(),
        where.ToString(),
        tableName,
        insertNames.ToString(),
        insertValues.ToString()
        );
    }

    /// <summary>
    /// Generates Insert statement.
    /// </summary>
    /// <param name="table">Database table.</param>
    /// <returns>Script for Insert statement.</returns>
    protected string GenerateInsert(IDbTable table)
    {
      StringBuilder names = new StringBuilder();
      StringBuilder values = new StringBuilder();
      bool hasColumns = false;
      foreach (IDbColumn column in table.Columns)
      {
        if (IsColumnAllowed(column))
        {
          // The first item gets a two-space indent and later items a leading comma, which keeps
          // the lists aligned.
          if (hasColumns)
          {
            names.Append(InsertStatementListIndentNext);
            values.Append(InsertStatementListIndentNext);
          }
          else
          {
            hasColumns = true;
            names.Append(InsertStatementListIndentFirst);
            values.Append(InsertStatementListIndentFirst);
          }

          names.AppendLine(NameConverter.Validate(column.Name, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords));
          // Each value line is the type's default plus a trailing "--" comment naming the column,
          // its type and NOT NULL, e.g. "0 -- Qty - int NOT NULL".
          values.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", GetColumnDefaultValue(column), GenerateColumnComment(column)));
        }
      }

      // If no column is allowed, both lists are empty and the statement has empty parentheses.
      return string.Format(CultureInfo.InvariantCulture, InsertStatementPattern,
        GetDbObjectName((DbObject)table), names, values);
    }

    /// <summary>
    /// Returns whether the database column will be used in the generated script or not.
    /// </summary>
    /// <param name="column">Database column.</param>
    /// <returns>True if the database column will be used in the generated script, otherwise False.</returns>
    protected virtual bool IsColumnAllowed(IDbColumn column)
    {
      return true;
    }

    /// <summary>
    /// Generates a column comment.
    /// </summary>
    /// <param name="column">Database column.</param>
    /// <returns>Column comment.</returns>
    protected virtual string GenerateColumnComment(IDbColumn column)
    {
      // Assumes every column is a DbColumn; another IDbColumn implementation throws
      // InvalidCastException here.
      DbColumn fromColumn = (DbColumn) column;

      string notNull = string.Empty;
      if (!fromColumn.Nullable)
        notNull = string.Format(CultureInfo.InvariantCulture, " {0}", ColumnNotNullTag);
      DbColumnType columnType = fromColumn.DataType;
      return string.Format(CultureInfo.InvariantCulture, CommentsFormat,
        column.Name, columnType.GetTypeString(), notNull);
    }
    /// <summary>
    /// Generates Update or Delete statement.
    /// </summary>
    /// <param name="table">Database table.</param>
    /// <param name="generateDelete">Value indicating whether generate delete script.</param>
    /// <returns>Script for Update or Delete statement.</returns>
    protected virtual string GenerateUpdateOrDelete(IDbTable table, bool generateDelete)
    {
      StringBuilder body = new StringBuilder();
      StringBuilder where = new StringBuilder();
      List<StringBuilder> updateAssignments = new List<StringBuilder>();
      foreach (DbColumn column in table.Columns)
      {
        // Primary key columns are always kept, even when IsColumnAllowed rejects them, because
        // they build the WHERE clause.
        if (IsColumnAllowed(column) || column.IsPrimary)
        {
          updateAssignments.Clear();
          if (column.IsPrimary)
          {
            // A key column goes into WHERE and, unless it is auto-increment, also into SET, so the
            // same column can appear in both lists.
            updateAssignments.Add(where);
            if (!column.IsAutoIncrement)
              updateAssignments.Add(body);
          }
          else
            updateAssignments.Add(body);

          foreach (StringBuilder sb in updateAssignments)
          {
            if (sb.Length == 0)
              sb.Append(InsertStatementListIndentFirst);
            else
            {
              sb.AppendLine();
              // SET items are joined with the comma indent and WHERE items with AND.
              sb.Append(ReferenceEquals(sb, body)
                ? InsertStatementListIndentNext
                : "  AND ");
            }

            sb.Append(NameConverter.Validate(column.Name, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords));
            sb.Append(" = ");
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0} {1}", GetColumnDefaultValue(column), GenerateColumnComment(column)));
          }
        }
      }

      // With no primary key the WHERE clause gets a placeholder search condition text, so the
      // statement is never emitted without a condition.
      if (where.Length == 0)
        where.Append(DbStringsRes.SearchCondition);

      // The update pattern puts SET text in {2} and the WHERE text in {1}; delete uses only {0}
      // and {1}.
      return string.Format(CultureInfo.InvariantCulture, generateDelete ? DeleteStatementPattern : UpdateStatementPattern,
        GetDbObjectName((DbObject)table), where, body);
    }

    /// <summary>
    /// Gets validate database object name.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <returns>Validate database object name.</returns>
    protected string GetDbObjectName(DbObject dbObject)
    {
      List<string> parts = new List<string>();

      bool useSchemaNamePrefix = false;
      // The schema prefix option comes from the comparison options when a service is registered,
      // otherwise from the local describe options.
      if (Container != null && Container.IsRegistered<IComparisonService>())
      {
        useSchemaNamePrefix = DbForgeUtils.GetOptionValue(SynchronizationOptions, "UseSchemaNamePrefix", true);
      }
      else
      {
        useSchemaNamePrefix = Options.UseSchemaNamePrefix;
      }

      if (useSchemaNamePrefix)
      {
        parts.Add(NameConverter.Validate(dbObject.Owner, ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords));
      }
      // The owner, when used, is prepended before the schema-qualified name, and the converter
      // joins the parts.
      parts.Add(dbObject.GetNameWithSchema(null));

      return NameConverter.Build(parts.ToArray());
    }

    /// <summary>
    /// Gets the script for Drop and subsequent Create statements.
    /// </summary>
    /// <param name="dbObject">DbObject.</param>
    /// <returns>Script for statements.</returns>
    protected virtual string GetDropAndCreateText(IDbObject dbObject)
    {
      if (fContainer.IsRegistered<IComparisonService>())
      {
        IComparisonService comparisonService = fContainer.Resolve<IComparisonService>();

        DbCheckConstraint checkConstraint = dbObject as DbCheckConstraint;
        if (checkConstraint != null)
          return GetCheckScriptText(checkConstraint, GenerateContentType.DropAndCreate, comparisonService);

        DbIndex index = dbObject as DbIndex;
        if (index != null)
          return GetIndexScriptText(index, GenerateContentType.DropAndCreate, comparisonService);

        // Each side pairs the object with an empty placeholder of the same name, owner, schema and
        // type, in opposite order, so one comparison yields a drop of the existing object followed
        // by a create of it.
        List<IDbObject> leftObjectCollection = new List<IDbObject>(2);
        EmptyDbObject emptyDbObject = new EmptyDbObject(Container, dbObject.Name, dbObject.Owner, dbObject.SchemaName, dbObject.ObjectType, dbObject.ConnectionSupport, dbObject.ServerInformation);
        leftObjectCollection.Add(dbObject);
        leftObjectCollection.Add(emptyDbObject);

        List<IDbObject> rightObjectCollection = new List<IDbObject>(2);
        rightObjectCollection.Add(emptyDbObject);
        rightObjectCollection.Add(dbObject);

        try
        {
          // Object types the comparison service cannot script raise NotSupportedException; the
          // catch falls through to the plain drop-then-create text below.
          return comparisonService.GetAlterScript(leftObjectCollection, rightObjectCollection, SynchronizationOptions, true, false, true);
        }
        catch (NotSupportedException)
        {
        }
      }
      // Fallback when no comparison service is registered or it does not support the object type.
      return string.Format(CultureInfo.InvariantCulture, "{0}\r\n{1}", GetDropText(dbObject), GetCreateText(dbObject));
    }
    private string GetValidParameterName(string name)
    {
      StringBuilder sb = new StringBuilder(name);
      for (int i = 0; i < sb.Length; i++)
      {
        char ch = sb[i];
        // Letters, '_' and '#' are kept anywhere; digits, '$' and '@' only after the first
        // character. Anything else becomes '_', so "Order Id" gives "Order_Id" and "1st" gives
        // "_st".
        if (char.IsLetter(ch) || ch == '_' || ch == '#' || i > 0 && (ch >= '0' && ch <= '9' || ch == '$' || ch == '@'))
          continue;
        sb[i] = '_';
      }
      return sb.ToString();
    }

    private static IDbTable GetTable(IDbObject dbObject, string generationName)
    {
      IDbTable dbTable = dbObject as IDbTable;
      if (dbTable == null)
        throw new ArgumentException(generationName + " generation not allowed for this object", "dbObject");
      return dbTable;
    }

    /// <summary>
    /// Gets the Default value for a column.
    /// </summary>
    /// <param name="column">Column.</param>
    /// <returns>Default value for the column.</returns>
    protected virtual string GetColumnDefaultValue(IDbColumn column)
    {
      // Date and time columns get the current-date expression instead of the type's literal
      // default.
      if (column.DataType.IsDateTime)
      {
        return DateTimeTypeDefaultValue;
      }
      return ((DbColumnType)column.DataType).DefaultValue;
    }

    /// <summary>
    /// Gets the default value for a parameter.
    /// </summary>
    /// <param name="parameter">DbParameter.</param>
    /// <returns>Default value for the parameter.</returns>
    protected string GetParamDefaultValue(DbParameter parameter)
    {
      DbColumnType columnType = GetColumnType(parameter.DataType);
      if (columnType.IsDateTime)
      {
        // Date and time parameters get a quoted literal of the current moment in the format the
        // subclass gives for that type.
        return string.Format(CultureInfo.InvariantCulture, "'{0}'", GetCurrentDateTime(parameter.DataType));
      }
      return columnType.DefaultValue;
    }

    /// <summary>
    /// Gets the current date and time string representation.
    /// </summary>
    /// <param name="dataType">Type of the date and time.</param>
    /// <returns>string representation.</returns>
    protected abstract string GetCurrentDateTime(string dataType);

    /// <summary>
    /// Gets the database column type.
    /// </summary>
    /// <param name="typeName">Type name.</param>
    /// <returns>Database column type.</returns>
    protected abstract DbColumnType GetColumnType(string typeName);

    #region Script texts

    /// <summary>
    /// Gets a create script text.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <returns>Create script text.</returns>
    protected virtual string GetCreateText(IDbObject dbObject)
    {
      if (fContainer.IsRegistered<IComparisonService>())
      {
        IComparisonService comparisonService = fContainer.Resolve<IComparisonService>();

        DbIndex dbIndex = dbObject as DbIndex;
        if (dbIndex != null)
          return GetIndexScriptText(dbIndex, GenerateContentType.Create, comparisonService);

        // The shared comparison options are changed for this call only; the previous
        // UseCreateOrReplace value is kept here and put back in the finally block, even when the
        // script call throws.
        bool? useCreateOrReplaceOldValue = null;
        if (SynchronizationOptions.IsOptionSupported("UseCreateOrReplace"))
        {
          useCreateOrReplaceOldValue = SynchronizationOptions.GetValue<bool>("UseCreateOrReplace");
          SynchronizationOptions.SetValue("UseCreateOrReplace", Options.UseCreateOrReplace);
        }

        try
        {
          // Inside the try, so the previous UseCreateOrReplace value is put back on this path too.
          DbCheckConstraint checkConstraint = dbObject as DbCheckConstraint;
          if (checkConstraint != null)
            return GetCheckScriptText(checkConstraint, GenerateContentType.Create, comparisonService);

          // A null right-hand side compares the object against nothing, which yields a create
          // script.
          return comparisonService.GetAlterScript(dbObject, null, SynchronizationOptions, true, false, true);
        }
        catch (NotSupportedException)
        {
        }
        finally
        {
          if (useCreateOrReplaceOldValue.HasValue)
            SynchronizationOptions.SetValue("UseCreateOrReplace", useCreateOrReplaceOldValue.Value);        
        }
      }

      // Used when no comparison service is registered or it rejected the object type.
      return dbObject.GetDdlText(Options);
    }

    /// <summary>
    /// Gets a drop script text.
    /// </summary>
    /// <param name="dbObject">Database object.</param>
    /// <returns>Drop script text.</returns>
    protected virtual string GetDropText(IDbObject dbObject)
    {
      try
      {
        if (fContainer.IsRegistered<IComparisonService>())
        {
          IComparisonService comparisonService = fContainer.Resolve<IComparisonService>();

          DbCheckConstraint checkConstraint = dbObject as DbCheckConstraint;
          if (checkConstraint != null)
            return GetCheckScriptText(checkConstraint, GenerateContentType.Drop, comparisonService);

          DbIndex index = dbObject as DbIndex;
          if (index != null)
            return GetIndexScriptText(index, GenerateContentType.Drop, comparisonService);

          // A null left-hand side compares nothing against the object, which yields a drop script.
          return fContainer.Resolve<IComparisonService>().GetAlterScript(null, dbObject, SynchronizationOptions, true, false, true);
        }
      }
      catch (NotSupportedException)
      {
      }

      // Reached when no comparison service is registered or it threw NotSupportedException
      // anywhere above, including from the index and check constraint paths.
      return dbObject.GetDropText(Options);
    }

    /// <summary>
    /// Gets the script text for an index.
    /// </summary>
    /// <param name="dbIndex">Index of the table.</param>
    /// <param name="generateType">Script generation type.</param>
    /// <param name="comparisonService">Object comparison service.</param>
    /// <returns>Script text for the index.</returns>
    /// <remarks>Since indexes cannot be modified using the ALTER TABLE statement, this method creates a modified copy of the table and executes the ALTER TABLE statement against it.</remarks>
    protected virtual string GetIndexScriptText(DbIndex dbIndex, GenerateContentType generateType, IComparisonService comparisonService)
    {
      // The index is removed from a clone of its owning table, so the comparison service sees two
      // tables that differ only by this index; comparing original to clone yields the create
      // script, clone to original the drop script.
      IDbTable dbTable = (IDbTable) dbIndex.OwnerObject;
      IDbTable cloned = (IDbTable) dbTable.CloneTo(null);
      // A clone that no longer holds an index by this name cannot produce a difference, so the
      // lookup failing is reported as a missing object instead of yielding an empty script.
      int indexPos = ((DbObjectCollection)cloned.Indexes).IndexOf(dbIndex.Name);
      if (indexPos == -1)
        throw new NotExistedException(dbIndex.Name);

      cloned.Indexes.RemoveAt(indexPos);

      ISchemaComparisonOptions options = SynchronizationOptions;
      switch (generateType)
      {
        case GenerateContentType.Create:
          return comparisonService.GetAlterScript(dbTable, cloned, options, true, false, true);

        case GenerateContentType.Drop:
          return comparisonService.GetAlterScript(cloned, dbTable, options, true, false, true);

        case GenerateContentType.DropAndCreate:
          StringBuilder sb = new StringBuilder();
          // Drop comes first (clone compared to original) and create second, so the pair recreates
          // the index in one run.
          sb.AppendLine(comparisonService.GetAlterScript(cloned, dbTable, options, true, false, true));
          sb.AppendLine();
          sb.AppendLine(comparisonService.GetAlterScript(dbTable, cloned, options, true, false, true));
          return sb.ToString();

        default:
          throw new ArgumentException("generateType " + generateType.ToString());
      }
    }

    /// <summary>
    /// Gets the script text for a check constraint.
    /// </summary>
    /// <param name="checkConstraint">Check constraint of the table.</param>
    /// <param name="generateType">Script generation type.</param>
    /// <param name="comparisonService">Object comparison service.</param>
    /// <returns>Script text for the check constraint.</returns>
    /// <remarks>Since check constraints cannot be modified using the ALTER TABLE statement, this method creates a modified copy of the table and executes the ALTER TABLE statement against it.</remarks>
    private string GetCheckScriptText(DbCheckConstraint checkConstraint, GenerateContentType generateType, IComparisonService comparisonService)
    {
      // Same technique as for indexes: the constraint is removed from a cloned table and the two
      // tables are compared in either direction.
      IDbTable dbTable = (IDbTable) checkConstraint.OwnerObject;
      IDbTable cloned = (IDbTable) dbTable.CloneTo(null);
      int indexPos = ((DbObjectCollection)cloned.Constraints).IndexOf(checkConstraint.Name);
      if (indexPos == -1)
        throw new NotExistedException(checkConstraint.Name);

      cloned.Constraints.RemoveAt(indexPos);

      ISchemaComparisonOptions options = SynchronizationOptions;
      switch (generateType)
      {
        case GenerateContentType.Create:
          return comparisonService.GetAlterScript(dbTable, cloned, options, true, false, true);

        case GenerateContentType.Drop:
          return comparisonService.GetAlterScript(cloned, dbTable, options, true, false, true);

        case GenerateContentType.DropAndCreate:
          StringBuilder sb = new StringBuilder();
          sb.AppendLine(comparisonService.GetAlterScript(cloned, dbTable, options, true, false, true));
          sb.AppendLine();
          sb.AppendLine(comparisonService.GetAlterScript(dbTable, cloned, options, true, false, true));
          return sb.ToString();

        default:
          throw new ArgumentException("generateType " + generateType.ToString());
      }
    }

    #endregion

    #endregion
  }
}
