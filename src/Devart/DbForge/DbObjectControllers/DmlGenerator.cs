/*
 * Builds SQL INSERT, UPDATE, DELETE or TRUNCATE, SELECT and VALUES-list text from DmlParameters
 * and a list of DmlColumnInfo descriptors. Each public entry point points the one shared
 * OutputProvider at a fresh buffer, a StringBuilder or a TextWriter, runs a protected generator,
 * optionally passes buffered text through the lazily resolved formatter, and releases the output
 * in a finally block. The generators record the statement kind in clauseType, which FormatColumns
 * reads to decide whether a column list may collapse to "*". Columns flagged IsConditional feed
 * the WHERE clause, non-conditional ones the SET clause, and IsOrderable ones the ORDER BY clause.
 * Literal and column-name text go through the virtual FormatValue and FormatColumn, which
 * subclasses override for their SQL dialect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Devart.Data;
using Devart.Shell.Common.Utils;
using Devart.Shell;
using Devart.DbForge.DbObjects.Options;
using Devart.DbForge.Interfaces.Data.ComponentModel;

namespace Devart.DbForge.DbObjectControllers
{
    public partial class DmlGenerator : IDmlGenerator
    {

        /// <summary>
        /// Creates the OutputProvider that every public method of this instance reuses. A null
        /// container is accepted.
        /// </summary>
        public DmlGenerator(IIocContainer container)
        {
            Output = new OutputProvider();

            // With no container, NameConverter stays null, so subclasses that read it must allow
            // for that case.
            if (container != null)
            {
                NameConverter = container.Resolve<ISchemaObjectNameConverter>();
            }
        }

        /// <summary>
        /// The base version returns null rather than a list of statements. Overrides supply
        /// statements built from the option group and server information.
        /// </summary>
        public virtual List<string> SetSessionOptions(IOptionGroup optinos, IServerInformation serverInformation)
        {
            return null;
        }

        /// <summary>
        /// Separator placed between columns, values and VALUES rows.
        /// </summary>
        static string sComma = ", ";

        /// <summary>
        /// Column list used when FormatColumns collapses a SELECT to all columns.
        /// </summary>
        static string sColumnsList = "*";
        protected static string LeftBracket = "(";
        protected static string RightBracket = ")";
        protected static string RoundFormat = "ROUND({0}, {1})";

        static string sInsert = "INSERT INTO ";
        static string sDelete = "DELETE FROM ";
        static string sSelect = "SELECT ";
        static string sSelectDistinct = " DISTINCT ";
        static string sOrderBy = " ORDER BY {0}";
        static string sWhere = " WHERE ";
        static string sUpdate = "UPDATE ";
        static string sSet = " SET ";
        /// <summary>
        /// The trailing CRLF puts the value tuples on their own line after the keyword.
        /// </summary>
        static string sValues = " VALUES\r\n";
        static string sIn = " IN";
        static string sAnd = " AND ";
        static string sOr = " OR ";
        static string sIsNull = " IS NULL";

        /// <summary>
        /// Key passed to ServiceManager.GetContainer when Formatter is first read and no formatter
        /// has been assigned.
        /// </summary>
        private Guid provider = Guid.Empty;
        private ICodeFormatter formatter;
        private IOptionGroup options;
        /// <summary>
        /// Set by each generator before it writes anything. FormatColumns only returns "*" while
        /// this is Select, and GenerateOrderBy leaves it at OrderBy.
        /// </summary>
        private ClauseType clauseType;
        /// <summary>
        /// One buffer shared by all public methods. Each public method calls Initialize, writes,
        /// and calls DeInitialize in a finally block, so one generation runs on this instance at a
        /// time.
        /// </summary>
        private OutputProvider Output;
        private ISchemaObjectNameConverter nameConverter;

        /// <summary>
        /// A protected instance field, so a subclass can replace the TRUNCATE text. GenerateDelete
        /// fills {0} with the object's full name.
        /// </summary>
        protected string TruncateClauseFormat = "TRUNCATE TABLE {0}";

        public virtual IOptionGroup Options
        {
            get { return options; }
            set { options = value; }
        }

        /// <summary>
		/// Generator formatter. 
		/// </summary>
        public ICodeFormatter Formatter
        {
            get
            {
                // Resolved on first use from the provider's container and cached in the field
                // afterwards. An assigned value is used instead and skips the lookup.
                if (formatter == null)
                {
                    formatter = IocContainerExtensions.ResolveDbLanguage(ServiceManager.GetContainer(this.provider)).CreateFormatter();
                }

                return formatter;
            }
            set
            {
                formatter = value;
            }

        }
        /// <summary>
        /// Lets subclasses read or force the statement kind that FormatColumns checks.
        /// </summary>
        protected ClauseType ClauseType
        {
            get { return clauseType; }
            set { clauseType = value; }
        }

        public virtual Guid Provider
        {
            get { return provider; }
        }

        protected ISchemaObjectNameConverter NameConverter
        {
            get
            {
                return nameConverter;
            }
            private set
            {
                nameConverter = value;
            }
        }

        /// <summary>
        /// The keyword properties below are virtual, so a dialect can change the statement prefixes
        /// without rewriting the generators.
        /// </summary>
        protected virtual string InsertFormat
        {
            get { return sInsert; }
        }
        protected virtual string DeleteFormat
        {
            get { return sDelete; }
        }
        protected virtual string SelectFormat
        {
            get { return sSelect; }
        }
        protected virtual string ValuesFormat 
        { 
            get { return sValues; }
        }
        /// <summary>
        /// String.Format fills {0} with the object's full name. The leading space is needed because
        /// this is written straight after the column list.
        /// </summary>
        protected virtual string FromFormat
        {
            get { return " FROM {0}"; }
        }

        #region Methods

        // Generate SQL INSERT statement for object data
        public string GenerateInsert(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {

            // The parameterless Initialize collects the text in memory, so it can be returned and
            // passed to the formatter as a whole.
            Output.Initialize();
            try
            {
                this.GenerateInsert(Output, dmlParams, dmlValues);
                // Formatting applies to the complete statement. The TextWriter overloads write
                // directly to the stream and never format.
                return dmlParams.UseFormatter ? this.Formatter.FormatText(this.Output.ToString()) : this.Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        public virtual void PrepareForDmlGeneration(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
        }

        // Generate SQL INSERT statement for object data
        public void GenerateInsert(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            // Text goes straight to the caller's writer. Nothing is returned and no formatter
            // runs.
            Output.Initialize(stream);
            try
            {
                this.GenerateInsert(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL DELETE statement for object pk data
        public string GenerateDelete(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize();
            try
            {
                this.GenerateDelete(Output, dmlParams, dmlValues);
                return dmlParams.UseFormatter ? this.Formatter.FormatText(this.Output.ToString()) : this.Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL DELETE statement for object pk data
        public void GenerateDelete(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(stream);
            try
            {
                this.GenerateDelete(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL REPLACE statement for object pk data
        public string GenerateReplace(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize();
            try
            {
                this.GenerateReplace(Output, dmlParams, dmlValues);
                // Unlike the other string overloads, this one tolerates a null dmlParams and then
                // returns the unformatted text.
                return dmlParams != null && dmlParams.UseFormatter ? Formatter.FormatText(this.Output.ToString()) : Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL REPLACE statement for object pk data
        public void GenerateReplace(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(stream);
            try
            {
                this.GenerateReplace(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL UPDATE statement for object data
        public virtual string GenerateUpdate(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize();
            try
            {
                this.GenerateUpdate(Output, dmlParams, dmlValues);
                return dmlParams.UseFormatter ? this.Formatter.FormatText(Output.ToString()) : this.Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL UPDATE statement for object data
        public void GenerateUpdate(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(stream);
            try
            {
                this.GenerateUpdate(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        // Generate SQL SELECT statement for object data
        public string GenerateSelect(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize();
            try
            {
                this.GenerateSelect(Output, dmlParams, dmlValues);
                return dmlParams.UseFormatter ? this.Formatter.FormatText(Output.ToString()) : Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }


        public void GenerateSelect(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(stream);
            try
            {
                this.GenerateSelect(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        /// <summary>
        /// Produces only the parenthesized row tuples, with no INSERT or VALUES keyword, so callers
        /// can append them to a statement they build themselves.
        /// </summary>
        public string GenerateValuesList(DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize();
            try
            {
                this.GenerateValuesListInternal(Output, dmlParams, dmlValues);
                return dmlParams.UseFormatter ? this.Formatter.FormatText(Output.ToString()) : Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        /// <summary>
        /// Appends to the caller's StringBuilder, which lets many batches accumulate in one
        /// builder.
        /// </summary>
        public void GenerateValuesList(StringBuilder bulker, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(bulker);
            try
            {
                this.GenerateValuesListInternal(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        public void GenerateValuesList(TextWriter stream, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            Output.Initialize(stream);
            try
            {
                this.GenerateValuesListInternal(Output, dmlParams, dmlValues);
            }
            finally
            {
                Output.DeInitialize();
            }
        }

        private void GenerateValuesListInternal(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            try
            {
                ValidateDmlColumnInfos(dmlValues);
                // The row count comes from the first column. Every other column needs at least
                // that many values, or indexing Values[rowIndex] fails.
                int valuesCount = dmlValues[0].Values.Count;
                for (int rowIndex = 0; rowIndex < valuesCount; rowIndex++)
                {
                    // Rows are separated by a comma and a line break. With columns a=[1,2] and
                    // b=[x,y] and the default FormatValue, the output is "(1, x)," then a new line
                    // and "(2, y)".
                    if (rowIndex > 0)
                    {
                        output.Write(sComma);

                        output.WriteLine();
                    }
                    output.Write(LeftBracket);
                    for (int columnIndex = 0; columnIndex < dmlValues.Count; columnIndex++)
                    {
                        DmlColumnInfo dmlColumn = dmlValues[columnIndex];
                        if (columnIndex > 0)
                        {
                            output.Write(sComma);
                        }

                        this.FormatValue(output, dmlParams, dmlColumn, dmlColumn.Values[rowIndex]);
                    }
                    output.Write(RightBracket);
                }
            }
            catch (OutOfMemoryException e)
            {
                // Rethrows with the object name added, so a memory failure on a large table can be
                // traced. The original exception is kept as the inner one.
                throw new OutOfMemoryException("Out Of Memory. Object Name: " + dmlParams.ObjectFullName, e);
            }
        }

        // Format value while generating dml statement 
        public string FormatValue(DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value)
        {
            try
            {
                Output.Initialize();
                this.FormatValue(Output, dmlParams, dmlColumn, value);
                return Output.ToString();
            }
            finally
            {
                Output.DeInitialize();
            }
        }
        #endregion

        #region Protected methods

        protected virtual void GenerateInsert(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            // The public path always writes the full "INSERT INTO name" prefix.
            this.GenerateInsert(output, false, dmlParams, dmlValues);
        }

        protected void GenerateInsert(OutputProvider output, bool skipClauseFormat, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            // With skipClauseFormat true, validation, the clauseType update and the "INSERT INTO
            // name" prefix are skipped. The caller must already have written its own prefix.
            if (!skipClauseFormat)
            {
                ValidateDmlParameters(dmlParams);

                this.clauseType = ClauseType.Insert;

                output.Write(this.InsertFormat);
                output.Write(dmlParams.ObjectFullName);
            }

            // A column list is written when the object's column count is known (not -1) or when a
            // list is forced. A forced list uses every descriptor's count, not the object's.
            if (dmlParams.ObjectColumnsCount != -1 || dmlParams.EnforceColumnList)
            {

                output.Write(LeftBracket);

                output.Write(this.FormatColumns(dmlValues,
                                                dmlParams.EnforceColumnList ? dmlValues.Count : dmlParams.ObjectColumnsCount,
                                                dmlParams.ServerInformation));

                output.Write(RightBracket);
            }

            bool hasNulls = false;
            // A custom VALUES text takes priority over the descriptors' values. When there is
            // neither custom text nor any value, the statement ends after the column list.
            if (string.IsNullOrEmpty(dmlParams.CustomValuesClause))
            {
                if (ContainsValues(dmlValues))
                {
                    output.Write(this.ValuesFormat);

                    output.Write(LeftBracket);

                    output.BeginFormatValues();
                    try
                    {
                        // Every value of every column is flattened into one tuple in list order.
                        // hasNulls is ignored here because skipNulls is false.
                        this.FormatValues(output, dmlParams, dmlValues, false, ref hasNulls);
                    }
                    finally
                    {
                        output.EndFormatValues();
                    }

                    output.Write(RightBracket);
                }
            }
            else
            {
                output.Write(this.ValuesFormat);
                // The custom clause is written verbatim, without the surrounding parentheses that
                // generated values get.
                output.Write(dmlParams.CustomValuesClause);
            }
        }

        protected virtual void GenerateUpdate(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            ValidateDmlParameters(dmlParams);
            // An empty or null column list throws here, before the early return below. clauseType
            // is also set before that return.
            ValidateDmlColumnInfos(dmlValues);

            this.clauseType = ClauseType.Update;

            // When no column carries any value, nothing is written and the caller gets an empty
            // statement.
            if (!ContainsValues(dmlValues))
            {
                return;
            }

            output.Write(sUpdate);
            output.Write(dmlParams.ObjectFullName);

            this.GenerateSetForUpdate(output, dmlParams, dmlValues);
            this.GenerateWhere(output, dmlParams, dmlValues);
        }

        /// <summary>
        /// Writes the SET assignments from the non-conditional columns. The conditional columns are
        /// left to GenerateWhere.
        /// </summary>
        protected void GenerateSetForUpdate(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            output.Write(sSet);

            bool assignmentWritten = false;

            output.BeginFormatValues();
            try
            {
                foreach (DmlColumnInfo dmlColumn in dmlValues)
                {
                    if (assignmentWritten)
                    {
                        // The separator is deferred until the next non-conditional column arrives,
                        // so skipped conditional columns never produce a stray comma.
                        if (dmlColumn.IsConditional == false)
                        {
                            output.Write(sComma);

                            assignmentWritten = false;
                        }
                    }

                    // A list with a single column is always written, even when that column is
                    // conditional. With one conditional column id=[5], the result is "UPDATE t SET
                    // id = 5 WHERE id = 5".
                    if (!dmlColumn.IsConditional || dmlValues.Count == 1)
                    {
                        for (int j = 0; j < dmlColumn.Values.Count; j++)
                        {
                            output.BeginFormatValue();
                            try
                            {
                                // Each entry in the column's Values list is written as its own
                                // "name = value" assignment.
                                AddToConditionString(output, dmlParams, dmlColumn, dmlColumn.Values[j]);
                            }
                            finally
                            {
                                output.EndFormatValue();
                            }
                        }

                        assignmentWritten = true;
                    }
                }
            }
            finally
            {
                output.EndFormatValues();
            }
        }

        /// <summary>
        /// With values, the result is "DELETE FROM name" followed by a WHERE clause from the
        /// conditional columns. Otherwise the whole table is truncated.
        /// </summary>
        protected virtual void GenerateDelete(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            ValidateDmlParameters(dmlParams);

            this.clauseType = ClauseType.Delete;

            // Because && binds tighter than ||, TRUNCATE is chosen when dmlValues is null, or when
            // it is empty and EnforceDeleteStatement is false. An empty list with
            // EnforceDeleteStatement set gives a plain DELETE with no WHERE.
            if (dmlValues == null || !dmlParams.EnforceDeleteStatement && dmlValues.Count == 0)
            {
                output.Write(string.Format(CultureInfo.InvariantCulture, this.TruncateClauseFormat, dmlParams.ObjectFullName));
            }
            else
            {
                output.Write(this.DeleteFormat);                
                output.Write(dmlParams.ObjectFullName);

                this.GenerateWhere(output, dmlParams, dmlValues);
            }
        }

        protected virtual void GenerateSelect(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            ValidateDmlParameters(dmlParams);
            ValidateDmlColumnInfos(dmlValues);

            // Must be set before FormatColumns runs, since only the Select kind allows the "*"
            // shortcut.
            this.clauseType = ClauseType.Select;
            string objectFullName = dmlParams.ObjectFullName;

            output.Write(SelectFormat);
            if (dmlParams.UseSelectDistinct)
            {
                // The keyword text carries spaces on both sides, so it sits between SELECT and the
                // column list.
                output.Write(sSelectDistinct);
            }

            output.Write(this.FormatColumns(dmlValues, dmlParams.ObjectColumnsCount, dmlParams.ServerInformation));
            output.Write(string.Format(FromFormat, objectFullName));

            // A custom WHERE text replaces the one generated from conditional columns and is
            // written verbatim after " WHERE ".
            if (!string.IsNullOrEmpty(dmlParams.CustomWhereClause))
            {
                output.Write(sWhere);
                output.Write(dmlParams.CustomWhereClause);

            }
            else
            {
                GenerateWhere(output, dmlParams, dmlValues);
            }

            // GenerateOrderBy changes clauseType to OrderBy, so it has to run after FormatColumns.
            string orderBy = GenerateOrderBy(dmlValues);

            if (orderBy != string.Empty)
            {
                output.Write(orderBy);
            }
        }

        /// <summary>
        /// Defines what counts as a duplicate in GetColumnList. Subclasses can override it, for
        /// example to compare by name.
        /// </summary>
        protected virtual bool ColumnInfoEquals(DmlColumnInfo lhsColumnInfo, DmlColumnInfo rhsColumnInfo)
        {
            return lhsColumnInfo.Equals(rhsColumnInfo);
        }

        /// <summary>
        /// Returns an empty string for an empty list. It returns "*" for a SELECT when the object's
        /// column count is unknown (-1), or when the distinct selectable columns number exactly
        /// that count.
        /// </summary>
        protected string FormatColumns(IList<DmlColumnInfo> dmlColumns, int objectColumnsCount, IServerInformation serverInformation)
        {
            if (dmlColumns.Count == 0)
            {
                return string.Empty;
            }

            if (objectColumnsCount == -1 && this.clauseType == ClauseType.Select)
            {
                return sColumnsList;
            }

            StringBuilder columns = new StringBuilder(256);
            List<DmlColumnInfo> columnList = this.GetColumnList(dmlColumns);

            // если запрос на получение данных по всем полям из таблицы, то готовим запрос "в одну строчку" (SELECT * FROM ...)
            if (this.clauseType == ClauseType.Select && columnList.Count > 0 && columnList.Count == objectColumnsCount)
            {
                // Example: a table of 3 columns with selectable descriptors a, b and c gives "*".
                // Only a and b give "a, b".
                return sColumnsList;
            }

            foreach (DmlColumnInfo columnInfo in columnList)
            {
                if (columns.Length > 0)
                {
                    columns.Append(sComma);
                }

                // Expression columns are copied as written. Ordinary columns go through the
                // virtual FormatColumn.
                if (columnInfo.IsExpression)
                {
                    columns.Append(columnInfo.Expression);
                }
                else
                {
                    columns.Append(this.FormatColumn(columnInfo, serverInformation));
                }
            }
            return columns.ToString();
        }

        /// <summary>
        /// Keeps only IsSelectable descriptors, and only the first of any that ColumnInfoEquals
        /// treats as equal. Input order is preserved.
        /// </summary>
        protected List<DmlColumnInfo> GetColumnList(IList<DmlColumnInfo> dmlColumns)
        {
            List<DmlColumnInfo> columnList = new List<DmlColumnInfo>(dmlColumns.Count);
            using (IEnumerator<DmlColumnInfo> columnEnumerator = dmlColumns.GetEnumerator())
            {
                while (columnEnumerator.MoveNext())
                {
                    DmlColumnInfo columnInfo = columnEnumerator.Current;
                    // Exists scans the list built so far, so every candidate is compared with each
                    // column already kept.
                    if (columnInfo.IsSelectable && !columnList.Exists(delegate (DmlColumnInfo currentColumnInfo)
                    {
                        return this.ColumnInfoEquals(currentColumnInfo, columnInfo);
                    }))
                    {
                        columnList.Add(columnInfo);
                    }
                }
            }
            return columnList;
        }

        /// <summary>
        /// Writes every value of every column as one comma-separated run, wrapping each value in
        /// BeginFormatValue and EndFormatValue.
        /// </summary>
        protected void FormatValues(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues, bool skipNulls, ref bool hasNulls)
        {
            bool valueWritten = false;
            foreach (DmlColumnInfo dmlColumn in dmlValues)
            {
                for (int index = 0; index < dmlColumn.Values.Count; index++)
                {
                    object value = dmlColumn.Values[index];

                    // When skipping, nulls are dropped from the run and reported through hasNulls.
                    // GenerateCondition uses this to add an IS NULL branch.
                    if (skipNulls && MiscUtils.IsNull(value))
                    {
                        hasNulls = true;
                        continue;
                    }

                    if (valueWritten)
                    {
                        output.Write(sComma);

                        // The line break depends on the index within a column, not on the total
                        // count. A column with values v0 to v6 gives "v0, v1, v2, v3, v4, " then a
                        // new line and "v5, v6".
                        if (index > 0 && index % 5 == 0)
                        {
                            output.WriteLine();
                        }
                    }

                    output.BeginFormatValue();
                    try
                    {
                        this.FormatValue(output, dmlParams, dmlColumn, value);
                    }
                    finally
                    {
                        output.EndFormatValue();
                    }
                    valueWritten = true;
                }
            }
        }

        /// <summary>
        /// The base version returns the raw name with no quoting. Dialects override this to quote
        /// or qualify it.
        /// </summary>
        protected virtual string FormatColumn(DmlColumnInfo dmlColumn, IServerInformation serverInformation)
        {
            return dmlColumn.ColumnName;
        }

        // Format value while generating dml statement 
        protected virtual void FormatValue(OutputProvider output, DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value)
        {
            // The base version writes value.ToString(), so the value must be non-null here.
            // Subclasses override it to emit typed SQL literals.
            output.Write(value.ToString());
        }

        protected void GenerateWhere(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            // Passes true so the " WHERE " keyword is written before the first condition.
            this.GenerateCondition(output, true, dmlParams, dmlValues);
        }

        /// <summary>
        /// With writeWhereFormat false, only the conditions are written, so a caller can embed them
        /// in its own clause.
        /// </summary>
        protected void GenerateCondition(OutputProvider output, Boolean writeWhereFormat, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            // Do not generate WHERE if no values for list of conditions developed
            if (dmlValues.Count == 0) return;

            // establish list of conditional columns - duplicating columns in necessary
            Dictionary<string, DmlColumnInfo> conditionals = new Dictionary<string, DmlColumnInfo>(5);

            // A repeated conditional column name has its values appended to the Values list of the
            // first descriptor with that name. That list is the caller's own object, so it changes
            // too.
            foreach (DmlColumnInfo dmlColumn in dmlValues)
            {
                if (dmlColumn.IsConditional)
                {
                    if (!conditionals.ContainsKey(dmlColumn.ColumnName))
                    {
                        conditionals[dmlColumn.ColumnName] = dmlColumn;
                    }
                    else
                    {
                        foreach (Object value in dmlColumn.Values)
                        {
                            conditionals[dmlColumn.ColumnName].Values.Add(value);
                        }
                    }
                }
            }

            // Do not generate WHERE if no conditional values defined
            if (conditionals.Count == 0) return;

            if (writeWhereFormat)
            {
                output.Write(sWhere);
            }

            // Keys are taken in the dictionary's enumeration order, which also sets the order of
            // the AND terms below.
            string[] keys = new string[conditionals.Keys.Count];
            conditionals.Keys.CopyTo(keys, 0);

            // for clustered indexes we must use IN for comparison
            if (keys.Length == 1 && conditionals[keys[0]].Values.Count > 1)
            {
                // Example: one key id with values [1, null, 3]. Nulls are skipped while
                // formatting, giving "id IN(1, 3) OR id IS NULL".
                bool hasNulls = false;

                // establish column list
                List<DmlColumnInfo> dmlColumns = new List<DmlColumnInfo>(1);
                dmlColumns.Add(conditionals[keys[0]]);
                StringBuilder dataSb = new StringBuilder(1024);
                OutputProvider dataOutput = new OutputProvider(dataSb);
                Boolean hasData = false;

                // preliminary format values to detect nulls presense
                this.FormatValues(dataOutput, dmlParams, dmlColumns, true, ref hasNulls);

                // When every value was null, the IN list is left out and only the IS NULL
                // condition is written.
                if (dataOutput.Length > 0)
                {
                    hasData = true;
                    output.Write(keys[0]);
                    output.Write(sIn);
                    output.Write(LeftBracket);
                    output.Write(dataOutput.ToString());
                    output.Write(RightBracket);

                }

                // if we detected nulls presense, handle them by adding "key IS NULL" clause.
                if (hasNulls)
                {
                    if (hasData)
                    {
                        output.Write(sOr);
                    }
                    // Passing null as the value makes CreateConditionString write "name IS NULL".
                    this.CreateConditionString(output, dmlParams, dmlColumns[0], null, false);
                }
            }
            // use simple "=" equation
            else
            {
                // Each index j makes one AND group across all keys, and the groups are joined by
                // OR. With keys a=[1,3] and b=[2,4] the result is "a = 1 AND b = 2 OR a = 3 AND b
                // = 4". Every key needs at least as many values as the first.
                for (int j = 0; j < conditionals[keys[0]].Values.Count; j++)
                {
                    if (j > 0) output.Write(sOr);
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (i > 0)
                        {
                            // Before the AND that starts the terms at i = 5, 10 and so on, a line
                            // break keeps long key lists readable.
                            if (i % 5 == 0)
                            {
                                output.WriteLine();
                            }
                            output.Write(sAnd);
                        }
                        this.CreateConditionString(output, dmlParams, conditionals[keys[i]], conditionals[keys[i]].Values[j], false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds " ORDER BY a, b" from the distinct IsOrderable names, or returns an empty string
        /// when there are none. It also sets clauseType to OrderBy.
        /// </summary>
        protected string GenerateOrderBy(IList<DmlColumnInfo> dmlColumns)
        {
            this.clauseType = ClauseType.OrderBy;

            StringBuilder columns = new StringBuilder(256);

            Dictionary<string, DmlColumnInfo> values = new Dictionary<string, DmlColumnInfo>(dmlColumns.Count);

            foreach (DmlColumnInfo colInfo in dmlColumns)
            {
                // Duplicates are found by ColumnName alone, so a repeated orderable name is listed
                // once.
                if (colInfo.IsOrderable && !values.ContainsKey(colInfo.ColumnName))
                {
                    values.Add(colInfo.ColumnName, colInfo);
                }
            }

            foreach (DmlColumnInfo colInfo in values.Values)
            {
                if (columns.Length > 0)
                {
                    columns.Append(sComma);
                }

                columns.Append(colInfo.ColumnName);
            }

            if (columns.Length == 0)
            {
                return string.Empty;
            }

            return String.Format(CultureInfo.InvariantCulture, sOrderBy, columns);
        }

        #endregion

        #region Internal methods

        static void ValidateDmlParameters(DmlParameters dmlParams)
        {
            // Every generator except GenerateValuesList calls this first, so an empty name throws
            // before any text is written.
            if (string.IsNullOrEmpty(dmlParams.ObjectFullName))
                throw new ArgumentException("Object name is null or empty.");
        }

        static void ValidateDmlColumnInfos(IList<DmlColumnInfo> dmlColumns)
        {
            // Rejects both null and empty lists. The VALUES, UPDATE and SELECT paths need at least
            // one column.
            if (dmlColumns == null || dmlColumns.Count == 0)
                throw new ArgumentException("Argument 'DmlColumnList' cannot be empty.");
        }

        // Create string to use with 'IN' key word, or when we need only one value (after WHERE)
        private void CreateConditionString(OutputProvider output, DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value, bool forSearch)
        {
            // With forSearch true, only the formatted value is written, without the column name or
            // operator.
            if (forSearch)
            {
                this.FormatValue(output, dmlParams, dmlColumn, value);
            }
            else
            {
                string columnName = dmlColumn.ColumnName;

                // A null value becomes "name IS NULL", because "= NULL" would not match null rows
                // in SQL.
                if (MiscUtils.IsNull(value))
                {
                    output.Write(columnName);
                    output.Write(sIsNull);
                }
                else
                {
                    AddToConditionString(output, dmlParams, dmlColumn, value);
                }
            }
        }

        private void AddToConditionString(OutputProvider output, DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value)
        {
            // Writes "name = " followed by the dialect's literal. The same text serves SET
            // assignments and WHERE equality terms.
            output.Write(dmlColumn.ColumnName);
            output.Write(" = ");
            this.FormatValue(output, dmlParams, dmlColumn, value);
        }

        // checking if specified column list has any values
        private static bool ContainsValues(IList<DmlColumnInfo> dmlColumns)
        {
            // Returns true as soon as any column has a non-null, non-empty Values list.
            if (dmlColumns.Count == 0)
                return false;

            foreach (DmlColumnInfo column in dmlColumns)
            {
                if (column.Values != null && column.Values.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Turns InvalidCastException and OverflowException from Convert.ToDateTime into
        /// FormatException, so callers catch one type for unusable date input. A FormatException
        /// from Convert passes through unchanged.
        /// </summary>
        protected static DateTime ConvertToDateTime(object value)
        {
            try
            {
                return Convert.ToDateTime(value);
            }
            catch (InvalidCastException e)
            {
                throw new FormatException(e.Message, e);
            }
            catch (OverflowException e)
            {
                throw new FormatException(e.Message, e);
            }
        }

        #endregion
    }
}
