using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Devart.DbForge.UI.Basic;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Used to provide support of restore execution command from the command line.
  /// </summary>
  public class ExecuteCommandLineProvider : ConnectableCommandLineProvider
  {
    #region Keys

    /// <summary>
    /// Contains the name of the ProjectFile option.
    /// </summary>
    public const string ProjectFileKey = "projectfile";

    /// <summary>
    /// Contains the name of the ProjectFile option, which can be also called through the short name.
    /// </summary>
    public const string ProjectFileShortKey = "pf";

    /// <summary>
    /// Contains the name of the ZipPassword option.
    /// </summary>
    public const string ZipPasswordKey = "zippassword";

    /// <summary>
    /// Contains the name of the ZipPassword option, which can be also called through the short name.
    /// </summary>
    public const string ZipPasswordShortKey = "zippwd";

    /// <summary>
    /// Contains the name of the Encoding option.
    /// </summary>
    public const string EncodingKey = "encoding";

    /// <summary>
    /// Contains the short name of the Encoding option.
    /// </summary>
    public const string EncodingShortKey = "e";

    #endregion

    #region Variables

    /// <summary>
    /// Contains the execute progress text.
    /// </summary>
    protected string executeProgressText;

    /// <summary>
    /// Contains the execute database progress text.
    /// </summary>
    protected string executeDatabaseProgressText;

    /// <summary>
    /// Contains the execute complete text.
    /// </summary>
    protected string executeCompletedText;

    /// <summary>
    /// Contains the execute fail text.
    /// </summary>
    protected string executeFailedText;

    /// <summary>
    /// Contains the execute moniker text.
    /// </summary>
    protected string executeMoniker;

    /// <summary>
    /// Contains the message which is displayed when execution started.
    /// </summary>
    protected string restoreStarted;

    /// <summary>
    /// Contains the execute to database text.
    /// </summary>
    protected string executeToDatabase;

    /// <summary>
    /// Contains the value, which shows whether executing failed.
    /// </summary>
    protected bool failed;

    /// <summary>
    /// Contains the output file name.
    /// </summary>
    protected string outputFile;

    /// <summary>
    /// Contains the project file name.
    /// </summary>
    protected string projectFile;

    /// <summary>
    /// Contains encoding name, read from command line.
    /// </summary>
    protected Encoding encoding;

    #endregion

    #region Private variables
    string database;
    string inputFile;
    uint errorCount;
    Restore restoreCommand;
    CultureInfo appCulture;
    string zipPassword = string.Empty;
    #endregion

    #region Events handlers

    /// <summary>
    /// Rewrites the progress line with the percentage; when a database is chosen,
    /// executeProgressText already holds the database name with "{0}" left for the percentage.
    /// </summary>
    void restoreCommand_Progress(object sender, ProgressEventArgs e)
    {
      this.WriteProgressMessage(string.Format(CultureInfo.CurrentCulture, executeProgressText, e.Progress));
    }

    /// <summary>
    /// Reports a failure of the whole run. A line break is printed first so the message does not
    /// land on the same line as an unfinished progress line.
    /// </summary>
    void restoreCommand_Failed(object sender, AsyncExceptionEventArgs e)
    {
      failed = true;
      if (ProgressBegun)
      {
        Console.WriteLine();
      }
      Console.WriteLine(string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorGeneral, e.Exception.Message));
    }

    void restoreCommand_Completed(object sender, AsyncOperationEventArgs e)
    {
      // The sender is cast to Restore directly, so this handler must only be attached to a Restore
      // command.
      bool ignoreErrors = ((Devart.DbForge.SchemaExport.Restore)sender).DefaultErrorAction == ErrorAction.Ignore;

      if (ProgressBegun) {
        // With IgnoreErrors the run counts as finished even after errors, so progress is pushed to
        // 100% and the line is closed.
        bool success = !failed || ignoreErrors;
        if (success)
        {
          restoreCommand_Progress(sender, new ProgressEventArgs(100L));
          Console.WriteLine();
        }
      }

      if (failed)
      {
        if (ignoreErrors)
        {
          Console.WriteLine(string.Format(CultureInfo.CurrentCulture, SR.ExecuteScriptFinishPage_Succeeded, errorCount));
        }
        else
        {
          // Falls back to the default failure text when no derived provider has set one.
          if (string.IsNullOrEmpty(executeFailedText))
            executeFailedText = SR.ExecuteScriptFinishPage_Failed;

          Console.WriteLine(string.Format(CultureInfo.CurrentCulture, executeFailedText));
        }
      }
      else
      {
        Console.WriteLine(executeCompletedText);
      }
    }

    void restoreCommand_Done(object sender, AsyncOperationEventArgs e)
    {
      // operationDone is set only here, after the message is printed, so the wait loop in
      // ExecuteScript ends on Done and not on Completed or Failed.
      Console.WriteLine(GetFinishedOutputMessage(Argument));
      operationDone = true;
    }

    /// <summary>
    /// Each script error marks the run as failed and increases errorCount by one. For example,
    /// three errors under IgnoreErrors give a summary with 3.
    /// </summary>
    void restoreCommand_Error(object sender, SchemaExportErrorEventArgs e)
    {
      failed = true;
      errorCount++;

      string message;
      // Line and position are shown only when the error carries a line number above zero;
      // otherwise the general error text is used.
      if (e.LineNumber > 0)
      {
        message = string.Format(SR.ErrorWithPosition, e.LineNumber, e.LinePosition, e.Exception.Message);
      }
      else
      {
        message = string.Format(DbErrorsRes.ErrorGeneral, e.Exception.Message);
      }

      this.WriteMessage(message);
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes the object with the default values.
    /// </summary>
    /// <param name="provider">Contains the provider identifier.</param>
    public ExecuteCommandLineProvider(Guid provider)
      : base(provider)
    {
      // The warning and start texts are set here; the texts used only by "execute" are set in
      // DoWorkInternal.
      executeToDatabase = ProviderSR.WarningExecuteToDatabase;
      restoreStarted = SR.SchemaImportOutput;

      // Short names map to the full option names, so "pf", "e" and "zippwd" act the same as
      // "projectfile", "encoding" and "zippassword".
      RegShortOptionName(ProjectFileShortKey, ProjectFileKey);
      RegShortOptionName(EncodingShortKey, EncodingKey);
      RegShortOptionName(ZipPasswordShortKey, ZipPasswordKey);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the value, which specifies database name.
    /// </summary>
    protected string Database
    {
      get
      {
        return database;
      }
      set
      {
        database = value;
      }
    }

    /// <summary>
    /// Gets or sets the value, which specifies input file name.
    /// </summary>
    protected string InputFile
    {
      get
      {
        return inputFile;
      }
      set
      {
        inputFile = value;
      }
    }
    #endregion

    #region Methods

    #region Overrides
    /// <summary>
    /// Executes the required operations, depending on the argument and options.
    /// </summary>
    /// <param name="commandLine">Contains command line information.</param>
    /// <returns>Command execution return code.</returns>
    protected override int DoWorkInternal(ICommandLine commandLine)
    {
      // Any argument other than "execute" does nothing and returns 0.
      string argument = Argument;
      if (argument == "execute")
      {
        executeProgressText = SR.ExecutingScript;
        executeDatabaseProgressText = SR.ExecuteDatabaseProgressText;

        executeCompletedText = SR.ExecuteScriptFinishPage_Successfully;
        executeMoniker = SR.CommandLineExecuteMoniker;
        return ExecuteScript();
      }
      return 0;
    }

    /// <summary>
    /// Returns dictionary with arguments and their description.
    /// </summary>
    /// <returns>Arguments and their description.</returns>
    public override IDictionary<string, string> GetArgumentsDescription()
    {
      Dictionary<string, string> description = new Dictionary<string, string>();
      description.Add("execute", ProviderSR.CommandLineExecuteArgument);
      return description;
    }

    /// <summary>
    /// Returns dictionary with options and their description.
    /// </summary>
    /// <param name="argument">Contains the argument.</param>
    /// <param name="formatType">Contains format type. Added for compatitability.</param>
    /// <returns>Options and their description.</returns>
    public override IDictionary<string, string> GetOptionsDescription(string argument, CommandLineOutputFormatType formatType)
    {
      IDictionary<string, string> description = base.GetOptionsDescription(argument, formatType);

      //Add description in right sequence
      if (string.Compare(argument, "execute", StringComparison.OrdinalIgnoreCase) == 0)
      {
        // The empty key describes the unnamed option, which ReadOption treats as the input file
        // for "execute".
        description.Add(string.Empty, ProviderSR.CommandLineExecuteArgument);
        description.Add("inputfile", ProviderSR.CommandLineOptionInputFileExecute);
        description.Add("database", ProviderSR.CommandLineOptionDatabaseKey);
        description.Add(EncodingKey, SR.CommandLineOptionEncoding);
        description.Add(ZipPasswordKey, SR.ExecutingScriptPassword);
      }
      return description;
    }

    /// <summary>
    /// Cancels all schema export operations.
    /// </summary>
    public override void CancelAsync()
    {
      // Locks on the same object as ExecuteScript, so a cancel is either seen before Start or
      // reaches the created command.
      lock (this)
      {
        CancelRequested = true;
        if (restoreCommand != null)
        {
          restoreCommand.Cancel();
        }
      }
    }

    /// <summary>
    /// Parses command line options, depending on the argument.
    /// </summary>
    /// <param name="argument">Contains the command line argument.</param>
    /// <param name="option">Contains the command line option.</param>
    public override void ReadOption(string argument, ICommandLineOption option)
    {
      // The name is lowercased, so option names are matched without regard to case.
      string name = option.Name.ToLowerInvariant();

      ValidateOption(argument, name);

      // An option given without a name is taken as the input file for "execute" and "restore".
      if ((name == string.Empty) && (argument == "execute"))
      {
        name = "inputfile";
      }

      if (string.IsNullOrEmpty(name))
      {
        if ((argument == "restore") || (argument == "execute"))
        {
          name = "inputfile";
        }
      }

      // "db" is accepted as a short form of "database" without registering it.
      if ((name == "database") || (name == "db"))
      {
        database = option.Value;
      }
      else
      {
        switch (name)
        {
          case "inputfile":
          case "if":
            {
              if ((argument == "execute") || (argument == "restore"))
              {
                this.inputFile = option.Value;
              }
              else
              {
                throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, ErrorsRes.CmdLineUnknownSwitch, name));
              }
              break;
            }
          case "outputfile":
          case "of":
            {
              // Output and project files are always rejected, because this command only reads a
              // script.
              throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, DbErrorsRes.IncompatibleCommandLineOption, "outputfile", argument));
            }
          case ProjectFileKey:
          case ProjectFileShortKey:
            {
              throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, DbErrorsRes.IncompatibleCommandLineOption, ProjectFileKey, argument));
            }
          case EncodingKey:
          case EncodingShortKey:
            {
              if ((argument == "execute") || (argument == "restore"))
              {
                encoding = CommandLineUtils.GetEncoding(option.Value);
              }
              else
              {
                throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, DbErrorsRes.IncompatibleCommandLineOption, EncodingKey, argument));
              }
              break;
            }
          case ZipPasswordKey:
          case ZipPasswordShortKey:
            {
              // An empty zip password is an error rather than a way to mean "no password"; when
              // the option is absent, zipPassword stays an empty string.
              if (!string.IsNullOrEmpty(option.Value))
              {
                zipPassword = option.Value;
              }
              else
              {
                throw new CommandLineUsageException(ProviderSR.ZipPasswordIsEmpty);
              }
              break;
            }
          default:
            {
              base.ReadOption(argument, option);
              break;
            }
        }
      }
    }
   
    /// <summary>
    /// Sets specific settings.
    /// </summary>
    /// <param name="restore">Contains resource restore object.</param>
    /// <returns>Returns true is specific settings successfully applied, otherwise returns false.</returns>
    protected virtual bool SetSpecificRestoreProperties(Restore restore)
    {
      return true;
    }

    /// <summary>
    /// Processes execute script operation. 
    /// </summary>
    /// <returns><b>0</b> if execution has been complited successfully, otherwise <b>2</b>.</returns>
    protected int ExecuteScript()
    {
      // Resets the error state so that an earlier run does not leak into this one.
      failed = false;
      errorCount = 0;

      // Resolving inside the lock makes the command visible to CancelAsync. A cancel that has
      // already been requested aborts before any work is done.
      lock (this)
      {
        this.restoreCommand = ServiceManager.GetContainer(this.ConnectionSupport.Provider).Resolve<Restore>();
        if (CancelRequested)
        {
          throw new OperationCanceledException();
        }
      }

      restoreCommand.Moniker = executeMoniker;

      //check for connection
      this.CheckConnection();
      restoreCommand.ConnectionSupport = this.ConnectionSupport;

      if (Argument == "restore")
      {
        Console.WriteLine(string.Format(CultureInfo.CurrentCulture, restoreStarted, SchemaExport.RemovePassword(this.ConnectionSupport.ConnectionString)));
      }
      else
      {
        Console.WriteLine(string.Format(CultureInfo.CurrentCulture, SR.SqlDocument_ExecutionStarted, SchemaExport.RemovePassword(this.ConnectionSupport.ConnectionString)));
      }

      if (!string.IsNullOrEmpty(Database))
      {
        restoreCommand.Database = Database;
        Console.WriteLine(string.Format(CultureInfo.CurrentCulture, ErrorsRes.WarningText, executeToDatabase));
        // The database name is baked in now and "{0}" is kept for the percentage. For example,
        // database "db1" gives the database progress text with "db1" and a slot for the percent.
        executeProgressText = string.Format(CultureInfo.CurrentCulture, executeDatabaseProgressText, restoreCommand.Database, "{0}");
      }

      // An explicit --encoding wins over the encoding detected from the file.
      restoreCommand.SetFileInfo(InputFile, encoding ?? FileUtils.GetFileEncoding(InputFile), zipPassword);

      if (!SetSpecificRestoreProperties(restoreCommand))
      {
        return (int)CommandLineErrorCodes.ExecutionError; //return not restored
      }
      //start process
      try
      {
        // Database errors during open are mapped to the DbError exit code; other exceptions pass
        // through unchanged.
        restoreCommand.ConnectionSupport.Open();
      } catch (DbException ex)
      {
        throw new CommandLineException(CommandLineErrorCodes.DbError, ex.Message, ex);
      }

      Console.WriteLine(string.Format(SR.RestoringFile, InputFile));

      // Handlers are attached only after the connection opens and are detached in finally, so a
      // reused command keeps no stale handlers.
      restoreCommand.Error += new EventHandler<SchemaExportErrorEventArgs>(restoreCommand_Error);
      restoreCommand.Failed += new EventHandler<AsyncExceptionEventArgs>(restoreCommand_Failed);
      restoreCommand.Completed += new EventHandler<AsyncOperationEventArgs>(restoreCommand_Completed);
      restoreCommand.Progress += new EventHandler<ProgressEventArgs>(restoreCommand_Progress);
      restoreCommand.Done += new EventHandler<AsyncOperationEventArgs>(restoreCommand_Done);

      try
      {
        // Cancel is checked again under the lock just before Start, closing the gap since the
        // first check.
        lock (this)
        {
          if (CancelRequested)
          {
            throw new OperationCanceledException();
          }
          restoreCommand.Start(false);
        }
        // Pumps events until restoreCommand_Done sets operationDone; if Done is never raised, this loop
        // does not end.
        do
          BaseCommandLineProvider.DoEvents();
        while (!operationDone);
      }
      finally
      {
        restoreCommand.Error -= new EventHandler<SchemaExportErrorEventArgs>(restoreCommand_Error);
        restoreCommand.Failed -= new EventHandler<AsyncExceptionEventArgs>(restoreCommand_Failed);
        restoreCommand.Completed -= new EventHandler<AsyncOperationEventArgs>(restoreCommand_Completed);
        restoreCommand.Progress -= new EventHandler<ProgressEventArgs>(restoreCommand_Progress);
        restoreCommand.Done -= new EventHandler<AsyncOperationEventArgs>(restoreCommand_Done);
      }

      // Any reported error ends with the ExecutionError exit, even under IgnoreErrors, where a
      // success summary was printed.
      if (failed)
        throw new CommandLineException(CommandLineErrorCodes.ExecutionError, ConsoleSR.ErrorCodesExecutionError);

      return 0;
    }

    /// <summary>
    /// Checks if the required options are provided in the command line.
    /// </summary>
    /// <param name="argument">Contains the command line argument.</param>
    /// <returns>Missed required option name or null.</returns>
    protected override string CheckForRequiredOptions(string argument)
    {
      string missedOption = base.CheckForRequiredOptions(argument);
      if (!string.IsNullOrEmpty(missedOption))
      {
        return missedOption;
      }

      // The input file is required only for "execute", and only after the base required options
      // pass.
      if ((argument == "execute") && (string.IsNullOrEmpty(InputFile)))
      {
        return "inputfile";
      }
      return missedOption;
    }

    /// <summary>
    /// Returns text, which appends after execution successfully complete.
    /// </summary>
    /// <param name="argument">Type of executing.</param>
    /// <returns>Text, which appends after execution successfully complete.</returns>
    protected virtual string GetFinishedOutputMessage(string argument)
    {
      if (argument == "execute")
      {
        return ProviderSR.ExecutionFinished;
      }
      if (argument == "restore")
      {
        return ProviderSR.SchemaImportFinished;
      }
      // Returns null for other arguments, so restoreCommand_Done then prints an empty line.
      return null;
    }
    #endregion
    #endregion
  }
}
