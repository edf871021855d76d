// Stand-in for the IDE's data-import contracts: the strategy the import wizard drives and the helper that reads rows.
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Shell;

namespace Devart.DbForge.DataImport
{
  public enum FileFormats { Csv, Excel, Xml }

  public enum SynchronizeType { Direct, File, FileWithEditing }

  public interface IDataImportHelper
  {
    int ColumnsCount { get; }
    /// <summary>The values of the reader's current row, converted for the target; errors go through action.</summary>
    IList<object> ReadValues(IDataReader reader, object[] buffer, ref ErrorAction action);
    void ProcessError(Exception exception, ref ErrorAction action, bool canContinue, string message, int row);
  }

  public interface IDataImportSynchronizationStrategy
  {
    event EventHandler<EventArgs<long>> RecordProcessed;
    event EventHandler<StatementReadyEventArgs> StatementReady;
    bool SessionChangedIrreversibly { get; }
    bool TrackAffectedRecords { get; set; }
    void Initialize(IOptionGroup dataImportOptions, IDataImportHelper helper, IDbConnection connection, bool useUnicode);
    void BeginScript(IDbTable table);
    void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams, IList<DmlColumnInfo> dmlColumns);
    void ProcessDmlValues(IDataReader reader, FileFormats format, IAsyncOperation operation, ref ErrorAction errorAction, ref int currentRow);
    void EndDmlForObject();
    void Rollback();
    void EndScript();
    void Commit();
  }
}
