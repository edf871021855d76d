/*
 * Writes an import's data-synchronization output to a SQL script file instead of running it
 * against a server. Initialize picks the file name from the option group, opens the file and gives
 * its writer to the script builder resolved in the constructor. The caller then runs BeginScript,
 * BeginDmlForObject, ProcessDmlValues and EndDmlForObject, Commit or Rollback, and finally
 * EndScript, which closes the file. The builder's per-record event is raised again to this class's
 * subscribers with the builder's running record count.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.DataImport;

namespace Devart.DbForge.DataImport.Strategies
{
    #region DataImportFileStrategy
    /// <summary>
    /// Owns the file stream and its writer; both Dispose and EndScript release them, and
    /// CloseStreams nulls the fields so a second release does nothing.
    /// </summary>
    public class DataImportFileStrategy : IDataImportSynchronizationStrategy, IDisposable
    {
        #region Fields
        private Stream fileStream;
        private StreamWriter defaultWriter;
        private IDataImportHelper dataImportHelper; 
        /// <summary>
        /// Set by BeginDmlForObject from the DML type and written at the start of ProcessDmlValues;
        /// a DML type matching none of the switch cases leaves the earlier value, or null.
        /// </summary>
        private string currentCommment;

        private IDbTable targetTable;
        private IScriptBuilder builder;

        #endregion //Fields
        #region .ctor

        /// <summary>
        /// The builder is resolved by the name "ScriptBuilder", and its record event is hooked here
        /// so progress is passed on for every script this instance writes.
        /// </summary>
        public DataImportFileStrategy(IIocContainer container)
        {
            Builder = container.Resolve<IScriptBuilder>("ScriptBuilder");
            Builder.RecordProcessed += new EventHandler(builder_RecordProcessed);
        }

        #endregion //.ctor        

        #region IDisposable Members

        public void Dispose()
        {
            this.CloseStreams();
        }

        #endregion

        #region IDataImportSynchronizationStrategy

        public bool SessionChangedIrreversibly
        {
            get { return Builder.SessionChangedIrreversibly; }
        }

        public bool TrackAffectedRecords
        {
            // Read from the builder's option group, which Initialize replaces, so a value set
            // before Initialize goes to the old group.
            get { return Builder.Options.GetValue<bool>("TrackAffectedRecords"); }
            set { Builder.Options.SetValue("TrackAffectedRecords", value); }
        }

        protected IDbTable TargetTable
        {
            get { return targetTable; }
            set { targetTable = value; }
        }

        protected IScriptBuilder Builder
        {
            get { return builder; }
            set { builder = value; }
        }

        /// <summary>
        /// Must run before the other strategy methods, because it creates the writer that the
        /// builder and BeginScript write to.
        /// </summary>
        public void Initialize(IOptionGroup dataImportOptions, IDataImportHelper dataImportHelper, IDbConnection connection, bool useUnicode)
        {
            this.dataImportHelper = dataImportHelper;
            Builder.Options = dataImportOptions;
            Encoding encoding = useUnicode ? Encoding.UTF8 : Encoding.Default;
            SynchronizeType synchronizeType = (SynchronizeType)dataImportOptions.GetValue("SynchronizeType");
            // The editing mode keeps its file name under a separate option key from the other
            // modes.
            string fileName = synchronizeType == SynchronizeType.FileWithEditing
                ? (string)dataImportOptions.GetValue("SynchronizationEditorFileName")
                : (string)dataImportOptions.GetValue("SynchronizationFileName");

            if (synchronizeType == SynchronizeType.File)
            {
                // The stamp goes between the base name and a forced ".sql" extension; for example
                // "C:\out\sync.txt" with format "HHmmss" at 14:05:09 becomes
                // "C:\out\sync140509.sql".
                if ((bool)dataImportOptions.GetValue("AddTimestampToSynchronizationFileName"))
                {
                    string format = dataImportOptions.GetValue<string>("AddTimestampToSynchronizationFileNameFormat");
                    string stampedFileName = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(fileName),
                        DateTime.Now.ToString(format, System.Globalization.CultureInfo.InvariantCulture), ".sql");
                    fileName = Path.Combine(Path.GetDirectoryName(fileName), stampedFileName);
                }
                // The stamped name is written back to the options, so later readers of
                // "SynchronizationFileName" see the file that was really created.
                dataImportOptions.SetValue("SynchronizationFileName", fileName);
            }
            else
            {
                //create directory in case it doesn't exist
                string directory = Path.GetDirectoryName(fileName);
                // Only the non-File modes create a missing folder; in File mode the folder must
                // already exist or opening the stream fails.
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
            }

            // FileMode.Create empties an existing file; FileShare.Read lets other processes read
            // the script while it is written.
            fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read, 8192, true);
            defaultWriter = new StreamWriter(fileStream, encoding);

            Builder.Output = defaultWriter;
            Builder.DirectWrite = true;
        }

        public void BeginScript(IDbTable table)
        {
            // The header is written to the writer before the builder's script begins, so it ends
            // up at the top of the file.
            string header = DbForgeUtils.GenerateScriptHeader(table.ConnectionSupport, false);

            if (!string.IsNullOrEmpty(header))
            {
                defaultWriter.Write(header);
            }

            TargetTable = table;
            Builder.BeginScript(ScriptType.Schema, table.ConnectionSupport.ServerInformation, true);
            Builder.BuildNewLine();

            // A CREATE TABLE statement is written only for a table marked as new, through the
            // overridable ProcessCreateTableStatement.
            if (table.ObjectState == DbObjectState.Create)
            {
                this.ProcessCreateTableStatement();
            }
        }

        public void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams, IList<DmlColumnInfo> dmlColumns)
        {
            if (dmlType == DmlType.Replace)
            {
                // Replace first gets a deleting-data comment here; the switch below then gives it
                // the inserting-data comment used for the rows.
                Builder.ProcessComment(string.Format(CompareSR.ScriptDeletingTableData, TargetTable.FullName), true);
                Builder.BuildNewLine();
            }

            // The transaction is opened before the builder's DML block starts, so every row
            // statement falls inside it until Commit or Rollback.
            if (Builder.Options.GetValue<bool>("ExecuteAsSingleTransaction"))
            {
                Builder.StartTransaction();
                Builder.BuildNewLine();
            }

            Builder.BeginDmlForObject(dmlType, dmlParams, dmlColumns, TargetTable);
            switch (dmlType)
            {
                case DmlType.Insert:
                case DmlType.Replace:
                    currentCommment = String.Format(CompareSR.ScriptInsertingTableData, TargetTable.FullName);
                    break;
                case DmlType.Update:
                case DmlType.Missing:
                    currentCommment = String.Format(CompareSR.ScriptUpdatingTableData, TargetTable.FullName);
                    break;
                case DmlType.Delete:
                    currentCommment = String.Format(CompareSR.ScriptDeletingTableData, TargetTable.FullName);
                    break;
            }
        }

        public void ProcessDmlValues(IDataReader reader, FileFormats format, IAsyncOperation async, ref ErrorAction errorAction, ref int currentRow)
        {
            Builder.ProcessComment(currentCommment, true);
            // One buffer sized to the column count is reused for every row that is read.
            object[] values = new object[dataImportHelper.ColumnsCount];
            // Loops until the reader is exhausted or an error handler asks to cancel;
            // a read failure is reported once and ends the loop.
            while (errorAction != ErrorAction.Cancel)
            {
                try
                {
                    if (!reader.Read())
                        break;
                }
                catch (Exception e)
                {
                    dataImportHelper.ProcessError(e, ref errorAction, false, string.Empty, currentRow);
                    break;
                }
                // Checked after a successful Read, so the row just read is not written when
                // cancellation is requested.
                if (async.CancelRequested)
                {
                    // Must stop even if other actions were requested.
                    errorAction = ErrorAction.Cancel;
                    return;
                }
                try
                {
                    Builder.ProcessDmlValues(dataImportHelper.ReadValues(reader, values, ref errorAction));
                }
                catch (OperationCanceledException)
                {
                    // A row whose reading was cancelled is skipped; the loop condition then checks
                    // errorAction again before the next Read.
                    continue;
                }
                // With the limited-rows feature and a non-XML source, the loop stops once the
                // builder's count reaches 50, e.g. right after the fiftieth record is processed.
                if (format != FileFormats.Xml && ServiceManager.Features.IsAvailable("DataImportLimitedRows")
                    && Builder.RecordsProcessed >= 50)
                {
                    //user gets script with statements for first 50 records
                    break;
                }
            }
        }

        public void EndDmlForObject()
        {
            Builder.EndDmlForObject();
        }

        public void Rollback()
        {
            Builder.Rollback();
        }

        public virtual void Commit()
        {
            Builder.BuildNewLine();
            // A blank line is written before the builder's commit so the commit stands apart from
            // the data statements.
            Builder.Commit();
        }

        public void EndScript()
        {
            // The DML block is closed before the script ends, so EndScript also completes a block
            // left open; then the builder's script is ended.
            Builder.EndDmlForObject();
            Builder.EndScript();
            OnEndScript();
            CloseStreams();
        }
        #endregion

        #region Protected area
        /// <summary>
        /// Subclasses can change how the DDL for a new table is produced; the base writes the
        /// table's DDL text as one statement.
        /// </summary>
        protected virtual void ProcessCreateTableStatement()
        {
          Builder.ProcessDdlStatement(TargetTable.GetDdlText(null));        
        }
        protected virtual void OnEndScript()
        {}
        #endregion
        #region Private area
        /// <summary>
        /// The writer is closed before the stream so its buffered text is flushed into the file
        /// first.
        /// </summary>
        private void CloseStreams()
        {
            if (defaultWriter != null)
            {
                defaultWriter.Close();
                defaultWriter.Dispose();
                defaultWriter = null;
            }

            if (this.fileStream != null)
            {
                this.fileStream.Close();
                this.fileStream.Dispose();
                this.fileStream = null;
            }
        }

        void builder_RecordProcessed(object sender, EventArgs e)
        {
            if (RecordProcessed != null)
            {
                // The builder's sender is passed through unchanged, with the builder's current
                // record count as the event value.
                RecordProcessed(sender, new EventArgs<long>(Builder.RecordsProcessed));
            }
        }
        #endregion
        #region Events

        public event EventHandler<EventArgs<long>> RecordProcessed;
        public event EventHandler<StatementReadyEventArgs> StatementReady;
        #endregion
    }
    #endregion //DataImportFileStrategy
}
