using System.Collections.Generic;
using System.Globalization;

namespace Devart.DbForge.DbObjectControllers
{
    public partial class DmlGenerator
    {
        static string sOnDuplicateKeyUpdate = " ON DUPLICATE KEY UPDATE ";
        static string sSetFromValues = "{0} = VALUES({0})";

        /// <summary>
        /// Writes an INSERT that replaces the row with the same key: the INSERT statement, then a
        /// clause that sets the other columns from the inserted values. Without dmlParams only
        /// that clause is written; it closes a bulk "INSERT ... VALUES" batch, whose header and
        /// rows the caller has written already.
        /// </summary>
        protected virtual void GenerateReplace(OutputProvider output, DmlParameters dmlParams, IList<DmlColumnInfo> dmlValues)
        {
            ValidateDmlColumnInfos(dmlValues);

            if (dmlParams != null)
            {
                this.GenerateInsert(output, dmlParams, dmlValues);
            }

            this.clauseType = ClauseType.Replace;

            // Key (conditional) columns identify the row and are not set; a statement made of key
            // columns only sets them to themselves, so the clause is never empty.
            List<DmlColumnInfo> columns = this.GetColumnList(dmlValues).FindAll(column => !column.IsExpression);
            List<DmlColumnInfo> setColumns = columns.FindAll(column => !column.IsConditional);
            if (setColumns.Count == 0)
            {
                setColumns = columns;
            }

            output.Write(sOnDuplicateKeyUpdate);
            for (int i = 0; i < setColumns.Count; i++)
            {
                if (i > 0)
                {
                    output.Write(sComma);
                }
                output.Write(string.Format(CultureInfo.InvariantCulture, sSetFromValues, setColumns[i].ColumnName));
            }
        }
    }
}
