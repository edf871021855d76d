/*
 * Restores a database from a SQL script, read from a supplied stream, from the only .sql entry of
 * a zip archive, or from a plain file, and runs its statements on one locked connection. DoWork
 * opens the reader and creates an IDbScript that parses the text and raises an event for each
 * statement. It also creates a SqlStatementProgressOperation that runs buffered statements in the
 * background. BeforeStatementExecution drops statements aimed at other databases, appends the rest
 * to the executor's current buffer (swapping buffers when it grows large), and starts the executor
 * on the first statement. Parse and execute percentages are averaged into one Progress event, and
 * errors go through the Error event, whose answer decides whether the restore goes on.
 * ConnectionSupport and a source (SetFileInfo or SetStream) must be set before the work runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Ionic.Zip;

using Devart.Common;
using Devart.Shell;
using Devart.Shell.Data;
using Devart.Shell.Common;
using Devart.Shell.Common.AsyncOperation;
using Devart.Shell.Controls;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.DbForge.UI.Commands;
using Devart.DbForge.Utils;

using SqlOperations;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Derived classes adapt the restore to a provider through the virtual hooks: database creation,
  /// lexing, identifier reading, database synonyms, executor setup and the default error action. As
  /// IErrorProvider, it receives execution errors from the SQL executor through AddError.
  /// </summary>
  public abstract class Restore: AsyncOperation, IErrorProvider, IDisposable
  {
    #region Fields
    private string scriptFileName;
    private Encoding enc;
    private string password;
    private IDataConnectionSupport connectionSupport;
    private string database;
    private SqlStatementProgressOperation executor;
    private ISchemaObjectNameConverter nameConverter;
    /// <summary>
    /// Buffer borrowed from the executor with LockNextBuffer; parsed statements are appended here
    /// until the buffer is swapped.
    /// </summary>
    private IList<ISqlStatement> statements;
    /// <summary>
    /// Total character length of the statements in the current buffer; reset to zero on each swap.
    /// </summary>
    private int statementLength;
    private bool createDb;
    private bool backgroundRestoreIsStarted;
    private Exception operationFailedException;
    /// <summary>
    /// Characters appended since the last forced garbage collection.
    /// </summary>
    private int memory;
    /// <summary>
    /// Approximate script length; the parse percentage is computed against it and the executor also
    /// receives it.
    /// </summary>
    private long restoreSize;
    /// <summary>
    /// Starts at -1 so the first CalcProgress call always differs from it and reports progress.
    /// </summary>
    private long lastParsePercent = -1;
    private long lastExecutePercent;
    private string cancelMessage;
    private string moniker;

    /// <summary>
    /// Database the connection used when ConnectionSupport was set; DoWork switches back to it at
    /// the end.
    /// </summary>
    private string connectedDatabase;
    private Stream inputStream;

    /// <summary>
    /// Held in a field so DoWork can dispose it after the entry stream has been read.
    /// </summary>
    private ZipFile archive = null;

    /// <summary>
    /// When false, CreateScript does not hook StatementExecute, so this class neither buffers
    /// statements nor starts the executor.
    /// </summary>
    protected bool subscribeForExecutionEvent = true;
    #endregion
    public Restore() : base(null, true) { }
    /// <summary>
    /// Detaches both handlers before disposing the executor. The reader and archive are released by
    /// DoWork itself.
    /// </summary>
    public void Dispose()
    {
      if (executor != null)
      {
        executor.RemoveProgressHandler(new EventHandler<ProgressEventArgs>(Executor_Progress));
        executor.Failed -= new EventHandler<AsyncExceptionEventArgs>(AsyncSqlOperation_Failed);
        executor.Dispose();
        executor = null;
      }
    }

    /// <summary>
    /// The password is used only when the file is read as a zip archive. A stream given to
    /// SetStream takes precedence over this file name.
    /// </summary>
    public void SetFileInfo(string fileName, Encoding fileEncoding, string password)
    {
      scriptFileName = fileName;
      enc = fileEncoding;
      this.password = password;
    }

    public void SetStream(Stream stream, Encoding encoding)
    {
      inputStream = stream;
      enc = encoding;
    }

    public bool CreateDbIfNotExists
    {
      get { return this.createDb; }
      set { this.createDb = value; }
    }

    public string Moniker
    {
      get { return moniker; }
      set { moniker = value; }
    }

    public virtual IDataConnectionSupport ConnectionSupport
    {
      get { return connectionSupport; }
      set
      {
        connectionSupport = value;
        // The value must not be null because its Provider is read at once. The name converter
        // comes from the provider's container, and the current database is captured so it can be
        // restored later.
        nameConverter = ServiceManager.GetContainer(connectionSupport.Provider).Resolve<ISchemaObjectNameConverter>(new object[0]);
        connectedDatabase = ConnectionSupport.Database;
      }
    }

    public string Database
    {
      get { return database; }
      set { database = value; }
    }

    /// <summary>
    /// Suggested answer for execution errors in AddError while the connection is still open.
    /// </summary>
    public virtual ErrorAction DefaultErrorAction
    {
      get { return ErrorAction.Ignore; }
    }

    protected ISchemaObjectNameConverter NameConverter
    {
      get { return nameConverter; }
    }

    public event EventHandler<ProgressEventArgs> Progress;
    public event EventHandler<SchemaExportErrorEventArgs> Error;

    /// <summary>
    /// Also cancels the executor so that background execution stops, not only parsing.
    /// </summary>
    protected override void DoCancel()
    {
      base.DoCancel();
      if (executor != null)
        executor.Cancel();
    }

    protected override void DoWork()
    {
      bool fatal = false;
      StreamReader reader = GetStreamReader(this.scriptFileName, enc, password);
      // The size must be known before CreateExecutor, which receives it.
      restoreSize = GetAproxFileHint(reader, enc);

      if (ConnectionSupport.IsOpen)
        ConnectionSupport.Ping();
      else
        ConnectionSupport.Open();

      // The connection stays locked for the whole restore and is unlocked in the finally block.
      IDbConnectionExtension connection = ConnectionSupport.LockIDbConnection(null);
      IDbScript script = CreateScript(connection);

      try
      {
        script.Open(reader);

        executor = CreateExecutor(connection);
        // The first buffer is locked before parsing so that BeforeStatementExecution has a list to
        // append to; the field is still null at this call.
        statements = executor.LockNextBuffer(statements);

        // Creates and switches to the target database before any statement runs.
        AutoCreateDatabase(connection, script);

        try
        {
          script.Execute();
        }
        finally
        {
          // Releasing the last buffer hands the remaining statements to the executor, even when
          // parsing threw.
          executor.UnlockLastBuffer();
        }

        // The executor is started only once a statement has been accepted; otherwise there is
        // nothing to wait for.
        if (backgroundRestoreIsStarted)
        {
          bool result = executor.WaitUntilDone();

          if (operationFailedException != null)
            throw operationFailedException;

          // A false result with no failure recorded yet means the Failed handler has not run. The
          // loop polls until it sets the exception, and that exception is then thrown.
          if (!result)
          {
            while (operationFailedException == null)
            {
              System.Threading.Thread.Sleep(100);
            }

            throw operationFailedException;
          }
        }
      }
      catch (OperationCanceledException)
      {
        executor.Cancel();
        throw;
      }
      catch(Exception exception)
      {
        // A fatal connection error skips switching the connection back in the finally block.
        fatal = ConnectionSupport.IsFatalError(exception);
        throw;
      }
      finally
      {
        reader.Dispose();
        if (archive != null)
        {
          archive.Dispose();
        }

        if (!fatal)
        {
          ReturnConnectionToOriginalDatabase(connection, script);
        }

        ConnectionSupport.UnlockIDbConnection(connection);
      }
    }

    /// <summary>
    /// Hook run when CreateDbIfNotExists is true and Database is named; the base version does
    /// nothing.
    /// </summary>
    protected virtual void AutoCreateDatabase()
    {
    }

    /// <summary>
    /// On the main thread the handlers are called directly; otherwise they are raised through
    /// FireAsync.
    /// </summary>
    protected void OnProgress(long percentage)
    {
      if (Progress != null)
      {
        if (inMainThread)
          Progress(this, new ProgressEventArgs(percentage));
        else
          FireAsync(Progress, new object[] { this, new ProgressEventArgs(percentage) });
      }
    }

    /// <summary>
    /// With no handlers the answer is Cancel. From a worker thread the call is marshalled through
    /// Target, and an exception from a handler is only traced. The answer is whatever DialogResult
    /// the handler left in the arguments.
    /// </summary>
    protected ErrorAction OnError(SchemaExportErrorEventArgs e)
    {
      if (Error == null)
        return ErrorAction.Cancel;

      if (inMainThread)
        Error(this, e);
      else
      {
        try
        {
          Target.Invoke(Error, new object[] { this, e });
        }
        catch (Exception ex)
        {
          Tracer.WriteException(ex);
        }
      }
      return e.DialogResult;
    }

    protected virtual bool IsDatabaseSynonym(string lexem)
    {
      // Both words match without regard to case.
      return String.Compare(lexem, "DATABASE", StringComparison.InvariantCultureIgnoreCase) == 0 ||
        String.Compare(lexem, "SCHEMA", StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    protected virtual Lexer GetLexer(string text)
    {
      return new Lexer(text, SqlLexem.Symbols, SqlLexem.Keywords,
        LexerBehavior.SkipTilde | LexerBehavior.SkipDoubleQuote);
    }

    /// <summary>
    /// Returns the next token text as it stands, with no unquoting.
    /// </summary>
    protected virtual string GetIdentifier(Lexer lexer)
    {
      return lexer.GetNextToken().ToString();
    }

    /// <summary>
    /// The executor shows no errors, output or status itself. Errors come back through AddError
    /// because ErrorProvider is this object.
    /// </summary>
    protected virtual ISqlExecutor CreateSqlExecutor(IDbConnectionExtension connection)
    {
      ISqlExecutor sqlExecutor = ServiceManager.GetContainer(ConnectionSupport.Provider).Resolve<ISqlExecutor>(new object[0]);

      sqlExecutor.ConnectionSupport = ConnectionSupport;
      sqlExecutor.ExternalConnection = connection;
      sqlExecutor.NavigateToError = false;
      sqlExecutor.SetProperty("PutSqlToOutput", false);
      sqlExecutor.ShowErrorMessages = false;
      sqlExecutor.Moniker = moniker;
      sqlExecutor.ErrorProvider = this;
      ((AsyncUIOperation)sqlExecutor).ShowStatus = false;
      sqlExecutor.IsFragmentaryExecute = true;
      sqlExecutor.OutputLevel = OutputLevel.None;
      return sqlExecutor;
    }

    private void AutoCreateDatabase(IDbConnectionExtension c, IDbScript s)
    {
      // Does nothing when no target database is named. Creation comes before the switch, and the
      // switch is skipped when the name equals the connected database exactly.
      if (!String.IsNullOrEmpty(this.database))
      {
        if (createDb)
          AutoCreateDatabase();

        if (this.database != connectedDatabase)
          ConnectionSupport.ChangeDatabase(c, this.database);
      }
    }

    private void ReturnConnectionToOriginalDatabase(IDbConnectionExtension c, IDbScript s)
    {
      try
      {
        // Switches back only if the connection is open and a target different from the original
        // database was used.
        if (c.State == ConnectionState.Open && !String.IsNullOrEmpty(connectedDatabase) &&
          this.database != connectedDatabase)
          ConnectionSupport.ChangeDatabase(c, connectedDatabase);
      }
      catch
      {
        // If switching back fails, the connection is closed before the exception is rethrown.
        c.Close();
        throw;
      }
    }

    private long CalcProgress(long parsePercent, long executePercent)
    {
      // Returns -1 when neither percentage moved, so the same percentage is not raised twice.
      if (parsePercent == lastParsePercent && executePercent == lastExecutePercent)
        return -1;

      lastParsePercent = parsePercent;
      lastExecutePercent = executePercent;
      // Integer average of both halves; for example, parse 41 and execute 20 give (41 + 20) / 2 =
      // 30.
      return (parsePercent + executePercent) / 2;
    }

    protected virtual IDbScript CreateScript(IDbConnectionExtension connection)
    {
      IDbScript result = connectionSupport.CreateScript(String.Empty);
      result.Connection = connection;
      if (subscribeForExecutionEvent)
        result.StatementExecute += new StatementExecuteEventHandler(Script_StatementExecute);
      result.Error += new ScriptErrorEventHandler(Script_Error);
      return result;
    }

    /// <summary>
    /// Approximates the script length from the byte length of the stream.
    /// </summary>
    private static long GetAproxFileHint(StreamReader reader, Encoding encoding)
    {
      long size = reader.BaseStream.Length;
      if (size > 1)
      {
        // Peek forces the reader to detect its encoding from a byte order mark before
        // CurrentEncoding is read.
        reader.Peek();
        // Multi-byte encodings other than UTF-8 halve the size; a 1000-byte UTF-16 file gives 500.
        if (!reader.CurrentEncoding.IsSingleByte && !(reader.CurrentEncoding is UTF8Encoding))
          size /= 2;
      }
      return size;
    }

    /// <summary>
    /// Creates SqlStatementProgressOperation executor.
    /// </summary>
    /// <returns>Created executor.</returns>
    private SqlStatementProgressOperation CreateExecutor(IDbConnectionExtension connection)
    {
      var result = new SqlStatementProgressOperation(CreateSqlExecutor(connection),
        restoreSize);
      result.AddProgressHandler(new EventHandler<ProgressEventArgs>(Executor_Progress));
      result.Failed += new EventHandler<AsyncExceptionEventArgs>(AsyncSqlOperation_Failed);
      return result;
    }

    /// <summary>
    /// Source priority: a supplied stream, then a zip archive, then a plain file.
    /// </summary>
    private StreamReader GetStreamReader(string fileName, Encoding enc, string password)
    {
      Stream stream;

      if (inputStream != null)
      {
        stream = inputStream;
      }
      else if (ServiceManager.Features.IsAvailable("ZipSupport") && String.Compare(Path.GetExtension(fileName), ".zip", true) == 0)
      {
        stream = OpenZipFile(fileName, password);
      }
      else
      {
        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
      }

      // This StreamReader constructor also detects byte order marks, which can override enc.
      return new StreamReader(stream, enc);
    }

    private Stream OpenZipFile(string file, string password)
    {
      archive = ZipFile.Read(file);
      ZipEntry sqlEntry = null;
      foreach (ZipEntry e in archive.Entries)
      {
        // The password is applied to every encrypted entry, not only to the SQL one.
        if (e.UsesEncryption)
        {
          e.Password = password;
        }

        // The extension test ignores case, so an entry ending in ".SQL" is found too.
        if (String.Compare(Path.GetExtension(e.FileName), ".sql", true) == 0)
        {
          // The archive must hold exactly one .sql entry; a second one or none raises a
          // MessageException.
          if (sqlEntry != null)
            throw new MessageException(DbErrorsRes.ErrorSeveralSqlInArchive);

          sqlEntry = e;
        }
      }

      if (sqlEntry == null)
        throw new MessageException(DbErrorsRes.ErrorNoSqlInArchive); 

      return sqlEntry.OpenReader();
    }

    private void ManageRestoreMemory(string text)
    {
      // Lengths here are character counts of statement text.
      int lengh = text.Length;
      if (CheckIfManagementRequired(lengh))
      {
        Tracer.WriteInfoLine("Reader buffer swap");
        Tracer.WriteInfoLine("Count = " + statements.Count);
        Tracer.WriteInfoLine("Getting new buffer externally");
        statementLength = 0;
        statements = executor.LockNextBuffer(statements);
      }
      memory += lengh;

      // We should collect garbage to prevent out of memory 
      // if we execute statements in big memory buffer
      if (memory > 52428800)
      {
        memory = 0;
        GC.WaitForPendingFinalizers();
        GC.Collect();
      }
    }

    private bool CheckIfManagementRequired(int addingBytes)
    {
      // A swap is needed when the buffer already holds 1000 statements or the new text would
      // exceed 16777216 characters. Both tests require a non-empty buffer, so one oversized
      // statement still goes into an empty buffer.
      return ((statements.Count + 1 > 1000 && statements.Count > 0) ||
        (statements.Count > 0 && statementLength + addingBytes > 16777216));
    }

    private void AppendNewStatement(ISqlStatement statement)
    {
      // Memory is managed before the add, so a swap happens before the new statement joins the
      // buffer.
      ManageRestoreMemory(statement.Text);
      statements.Add(statement);
      statementLength += statement.Text.Length;
    }

    /// <summary>
    /// Returns true when a USE or a database-level CREATE, ALTER or DROP names a database other
    /// than Database. For example, with Database "shop", "USE other" is skipped, while "CREATE
    /// TABLE t" is kept because no name is extracted from it.
    /// </summary>
    protected virtual bool HaveToIgnoreStatement(DbStatementExecuteEventArgs args)
    {
      if (String.IsNullOrEmpty(database))
        return false;

      if (args.StatementType != SqlStatementType.Use && args.StatementType != SqlStatementType.Database &&
        args.StatementType != SqlStatementType.Create && args.StatementType != SqlStatementType.Alter &&
        args.StatementType != SqlStatementType.Drop)
        return false;

      string dbName = GetSchemaDml(args);

      if (!String.IsNullOrEmpty(dbName) && NameConverter.Compare(database, dbName, ValidateOptions.All) != 0)
        return true;
      return false;
    }

    protected string GetSchemaDml(DbStatementExecuteEventArgs args)
    {
      // Reads the database name from "USE name" or from CREATE, DROP or ALTER followed by a
      // database synonym; any other text gives null.
      Lexer lexer = GetLexer(args.Text);
      switch(lexer.GetNextToken().ToString().ToUpperInvariant())
      {
        case "CREATE":
        case "DROP":
        case "ALTER":
          if (IsDatabaseSynonym(lexer.GetNextToken().ToString()))
            return GetIdentifier(lexer);
          break;
        case "USE":
          return GetIdentifier(lexer);
        default:
          return null;        
      }
      return null;
    }

    protected void BeforeStatementExecution(object sender, DbStatementExecuteEventArgs e)
    {
      // A cancel request on this operation or on the executor marks the statement Cancelled and
      // stops parsing from going further.
      if (CancelRequested || executor.CancelRequested)
      {
        e.StatementStatus = SqlStatementStatus.Cancelled;
        return;
      }

      e.StatementStatus = SqlStatementStatus.Succeeded;

      try
      {
        if (!HaveToIgnoreStatement(e))
          AppendNewStatement(e.Statement);
      }
        catch (OperationCanceledException)
      {
        e.StatementStatus = SqlStatementStatus.Cancelled;
        return;
      }

      // Parse percentage from the statement offset; offset 250 of restoreSize 1000 gives 25.
      long percent = Convert.ToInt32(((float)e.Offset / (float)restoreSize) * 100);
      long newPercent = CalcProgress(percent, lastExecutePercent);
      if (newPercent != -1)
        OnProgress(newPercent);

      // A closed connection cancels parsing after the statement has already been buffered.
      if (((IDbScript)sender).Connection.State != ConnectionState.Open)
      {
        e.StatementStatus = SqlStatementStatus.Cancelled;
        return;
      }

      if (!backgroundRestoreIsStarted)
      {
        backgroundRestoreIsStarted = true;
        executor.Start(false);
      }
    }

    private void Script_StatementExecute(object sender, DbStatementExecuteEventArgs e)
    {
      BeforeStatementExecution(sender, e);
    }

    /// <summary>
    /// Combines the executor's percentage with the last parse percentage.
    /// </summary>
    private void Executor_Progress(object sender, ProgressEventArgs e)
    {
      long newPercent = CalcProgress(lastParsePercent, e.Progress);
      if (newPercent != -1)
        OnProgress(newPercent);
    }

    private void Script_Error(object sender, ScriptErrorEventArgs e)
    {
      var args = new SchemaExportErrorEventArgs("OperationRestore", null, e.Exception,
        ErrorAction.Ignore, e.LineNumber, e.LinePosition);

      ErrorAction action = OnError(args);  

      // Any answer other than Cancel lets the script skip the parse error and go on.
      if (action != ErrorAction.Cancel)
        e.Ignore = true;
    }

    /// <summary>
    /// Records the failure for DoWork to rethrow and cancels the whole operation.
    /// </summary>
    private void AsyncSqlOperation_Failed(object sender, AsyncExceptionEventArgs e)
    {
      operationFailedException = e.Exception;
      Cancel();
    }

    public virtual IError AddError(ErrorCategory category, string description, string moniker, object value)
    {
      TextSpan span = value as TextSpan;

      // Warnings are only wrapped and returned; other categories need a TextSpan and ask the Error
      // handlers.
      if (category != ErrorCategory.Warning)
      {
        Guard.ArgumentNotNull(span, "span");

        ErrorAction action = ErrorAction.Ignore;
        // Cancel is suggested when the connection is closed, because execution cannot go on.
        if (!executor.IsConnectionOpen())
        {
          action = ErrorAction.Cancel;
        }
        else
        {
          action = DefaultErrorAction;
        }

        var args = new SchemaExportErrorEventArgs("OperationRestore", null,
                                                   new MessageException(description), action, span.Top, span.Left);

        action = OnError(args);

        // A Cancel answer keeps the description and stops the executor.
        if (action == ErrorAction.Cancel)
        {
          cancelMessage = description;
          executor.Cancel();
        }
      }
      return new Error(null, category, description, null, span);
    }

    /// <summary>
    /// Restore errors have no editor location to navigate to.
    /// </summary>
    public bool CanNavigate(IError error)
    {
      return false;
    }

    public void NavigateToError(IError error)
    {
      throw new InvalidOperationException();
    }

    public void OnRemoveError(IError error)
    {
      throw new InvalidOperationException();
    }
  }
}
