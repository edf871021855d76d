/*
 * Runs a given action as an asynchronous operation and cancels itself when the wrapped schema
 * export raises Failed. The constructor subscribes to Failed, and Dispose removes that handler so
 * the export no longer holds a reference to this operation.
 */
using System;

using Devart.Shell;
using Devart.Shell.Common.AsyncOperation;

internal class SchemaExportOperation : AsyncOperation, IDisposable
{
  private Devart.DbForge.SchemaExport.SchemaExport schemaExport;
  private Action operationBody;
  private bool disposed;

  public SchemaExportOperation(Devart.DbForge.SchemaExport.SchemaExport schemaExport, Action operationBody)
    : base(null, true)
  {
    this.schemaExport = schemaExport;
    this.operationBody = operationBody;

    schemaExport.Failed += schemaExport_Failed;
  }

  ~SchemaExportOperation()
  {
    Dispose(false);
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  private void Dispose(bool disposing)
  {
    if (this.disposed)
      return;

    // The handler is detached only on an explicit Dispose; the finalizer path leaves the export
    // object untouched.
    if (disposing && schemaExport != null)
    {
      schemaExport.Failed -= schemaExport_Failed;
    }
  }

  protected override void DoWork()
  {
    this.operationBody();
  }

  private void schemaExport_Failed(object sender, AsyncExceptionEventArgs e)
  {
    this.Cancel();
  }
}
