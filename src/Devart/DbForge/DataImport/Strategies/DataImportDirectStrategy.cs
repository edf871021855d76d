/*
 * Writes imported rows straight through a script builder resolved from the container, behind the
 * import synchronization strategy interface. Initialize hands the import options to the builder,
 * and BeginScript stores the target table that BeginDmlForObject later passes to it, so
 * BeginScript must come first. ProcessDmlValues reads rows from the reader and feeds each one to
 * the builder. A Rollback flag makes a later EndScript do nothing. The builder's record and
 * statement events are relayed to this class's own subscribers, with the running record count
 * attached.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Devart.Shell;
using Devart.Shell.Options;
using Devart.Shell.Scripting;
using Devart.Shell.Platform;
using Devart.Shell.Services;
using Devart.Data.Utils;
using Devart.DbForge;
using Devart.DbForge.DataImport;
using Devart.DbForge.Data;
using Devart.Data.SqlParser;
using Devart.DbForge.Options;
using Devart.DbForge.Resources;
using Devart.Shell.Common;
using Devart.DbForge.Scripting;
using Devart.DbForge.Scripting.Data;
using Devart.DbForge.VCS;
using Devart.DbForge.Schema.Providers;
using Devart.DbForge.DataCompare;
using Devart.Shell.ContainerDefinition;

namespace Devart.DbForge.DataImport.Strategies
{
  public class DataImportDirectStrategy : IDataImportSynchronizationStrategy
  {
    /// <summary>
    /// The builder is resolved by name, and its events are hooked once here, so each strategy
    /// instance relays only its own builder's events.
    /// </summary>
    public DataImportDirectStrategy(IIocContainer container)
    {
      Builder = container.Resolve<IScriptBuilder>("ScriptBuilder");
      Builder.RecordProcessed += OnBuilderRecordProcessed;
      Builder.StatementReady += OnBuilderStatementReady;
    }
    
    /// <summary>
    /// Set by Rollback and checked by EndScript. It is never cleared, so once it is set, every
    /// later EndScript on this instance is skipped.
    /// </summary>
    private bool rolledBack;
    private IDataImportHelper dataImportHelper;
    private IDbTable targetTable;
    private IScriptBuilder builder;

    public bool SessionChangedIrreversibly
    {
      get { return Builder.SessionChangedIrreversibly; }
    }

    public bool TrackAffectedRecords
    {
      // The flag lives in the builder's option group, so it reads and writes whatever group
      // Initialize assigned; before Initialize it acts on the builder's earlier options.
      get { return Builder.Options.GetValue<bool>("TrackAffectedRecords"); }
      set { Builder.Options.SetValue("TrackAffectedRecords", value); }
    }

    protected IDataImportHelper DataImportHelper
    {
      get { return dataImportHelper; }
      private set { dataImportHelper = value; }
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

    public virtual void Initialize(IOptionGroup dataImportOptions, IDataImportHelper dataImportHelper, IDbConnection connection, bool useUnicode)
    {
      DataImportHelper = dataImportHelper;
      // From here on the import options are the builder's options, so option-backed properties
      // such as TrackAffectedRecords act on this group.
      Builder.Options = dataImportOptions;
    }

    public void BeginScript(IDbTable table)
    {
      TargetTable = table;
      // TargetTable has to be set first, because BeginDmlForObject passes it to the builder.
      Builder.BeginScript(ScriptType.Dml, table.ConnectionSupport.ServerInformation, true);
      Builder.BuildNewLine();
    }

    public virtual void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams, IList<DmlColumnInfo> dmlColumns)
    {
      Builder.BeginDmlForObject(dmlType, dmlParams, dmlColumns, TargetTable);
    }

    /// <summary>
    /// Reads rows until the reader ends, a read fails, the user cancels, the error action becomes
    /// Cancel, or the row cap is reached.
    /// </summary>
    public virtual void ProcessDmlValues(IDataReader reader, FileFormats format, IAsyncOperation async, ref ErrorAction errorAction, ref int currentRow)
    {
      // One buffer, sized to the helper's column count, is reused for every row; ReadValues fills
      // it in place each time.
      object[] values = new object[DataImportHelper.ColumnsCount];
      while (errorAction != ErrorAction.Cancel)
      {
        try
        {
          if (!reader.Read())
            break;
        }
        catch (Exception exc)
        {
          // A reader failure is reported through the helper, which may change errorAction, and
          // then the loop ends whatever action results.
          DataImportHelper.ProcessError(exc, ref errorAction, false, string.Empty, currentRow);
          break;
        }
        
        if (async.CancelRequested)
        {
          // Setting Cancel tells the caller the import was cancelled.
          errorAction = ErrorAction.Cancel;
          return;
        }

        try
        {
          // If ReadValues or the builder throws OperationCanceledException, that row is skipped
          // and reading goes on with the next one.
          Builder.ProcessDmlValues(DataImportHelper.ReadValues(reader, values, ref errorAction));
        }
        catch (OperationCanceledException)
        {
          continue;
        }

        // Non-Excel imports stop once the builder has processed 50 records while the limited-rows
        // feature is on. For example, with 120 rows in a CSV file the loop breaks after the 50th
        // record, and the remaining 70 are not read.
        if (format != FileFormats.Excel)
        {
          if (ServiceManager.Features.IsAvailable("DataImportLimitedRows"))
          {
            if (Builder.RecordsProcessed >= 50)
            {
              break;
            }
          }
        }
      }
    }

    public virtual void EndDmlForObject()
    {
      Builder.EndDmlForObject();
    }

    public void Rollback()
    {
      Builder.Rollback();
      rolledBack = true;
    }

    public void EndScript()
    {
      // After Rollback the builder's script is not ended.
      if (!rolledBack)
        Builder.EndScript();
    }

    public void Commit()
    {
      Builder.Commit();
    }

    public event EventHandler<EventArgs<long>> RecordProcessed;

    protected void OnRecordProcessed(object sender, EventArgs<long> e)
    {
      // The null check covers the case where no handler is attached.
      if (RecordProcessed != null)
        RecordProcessed(sender, e);
    }

    private void OnBuilderRecordProcessed(object sender, EventArgs e)
    {
      // The builder's event carries no count, so its running count is passed on.
      OnRecordProcessed(sender, new EventArgs<long>(Builder.RecordsProcessed));
    }

    public event EventHandler<StatementReadyEventArgs> StatementReady;
    
    private void OnBuilderStatementReady(object sender, StatementReadyEventArgs e)
    {
      if (StatementReady != null)
        StatementReady(sender, e);
    }
  }
}
