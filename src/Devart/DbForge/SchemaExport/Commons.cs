/*
 * Declares shared enumerations for export item kinds, script generation, subtask types and export
 * mode, plus a delegate that reads one field from a DbDataReader row.
 */
using System;

namespace Devart.DbForge.SchemaExport
{
  public enum ReaderItemType { Data, Statement, NewTableDataInfo, EndOfTableData, EndOfDml, BeginScript, EndScript, ScriptHeader, Char }
  public delegate Object RetrieveDataMethod(System.Data.Common.DbDataReader reader, int field);

  public enum GeneateScriptType { Create, DropAndCreate, CreateOrAlter }

  public enum SubTaskTypes { None, Schema, SchemaBeforeData, SchemaAfterData, Data }

  /// <summary>
  /// Explicit values 0 to 2 fix each mode's numeric value.
  /// </summary>
  public enum SchemaExportMode
  {
    Metadata = 0,
    Data = 1,
    All = 2
  }
}
