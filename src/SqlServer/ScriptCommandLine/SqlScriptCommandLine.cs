/*
 * Command-line provider for the "script" argument, which exports a SQL Server database schema as a
 * script. The constructor sets the progress texts and the argument name; BeforeDoWork opens the
 * connection and rejects servers below a version threshold; DoWorkInternal runs Export for
 * "script"; GetDatabaseName picks the database from the Database option or the connection string.
 * CreateSchemaExport supplies the SQL Server exporter, and export options come from the
 * "SqlServerGenerateScriptsWizard" settings group.
 */
namespace SqlServer.ScriptCommandLine
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;

  using Devart.Data.SqlServer;
  using Devart.DbForge;
  using Devart.DbForge.Forms.ProgressDialog;
  using Devart.DbForge.SchemaExport;
  using Devart.DbForge.SchemaExport.SqlServer;
  using Devart.DbForge.SqlServer;
  using Devart.DbForge.SqlServer.DbObjects;
  using Devart.Shell;
  using SqlServerExport;

	#region SqlScriptCommandLine
	[CommandLineProvider("script", Feature = "SchemaExportCmd")]
  sealed class SqlScriptCommandLine : SchemaExportCommandLineProvider
	{

    public SqlScriptCommandLine()
      : base(Devart.DbForge.Constants.SqlProviderId)
		{
			schemaExportStarted = MsSqlSR.SqlDatabaseBackupStarted;
			schemaExportProgress = MsSqlSR.DatabaseExportWizardDdlExportingDatabase;
			schemaExportFinished = MsSqlSR.SqlDatabaseBackupFinished;

      schemaExportArgument = "script";
		}

    protected override String SchemaExportOptionGroupName
    {
      get { return "SqlServerGenerateScriptsWizard"; }
    }

    protected override SchemaExport CreateSchemaExport()
    {
      return new SqlSchemaExport();
    }

    public override IDictionary<string, string> GetOptionsDescription(string argument, CommandLineOutputFormatType format)
		{
			IDictionary<string, string> options = base.GetOptionsDescription(argument, format);

			// Extra options are listed only for the "script" argument, compared
			// case-insensitively; the empty key carries the description of the argument itself.
			if (String.Compare(argument, "script", StringComparison.OrdinalIgnoreCase) == 0)
			{
				options.Add(string.Empty, MsSqlSR.CommandLineBackupArgument);
        options.Add("outputfile", MsSqlSR.CommandLineOptionOutputFile);
				options.Add("projectfile", MsSqlSR.CommandLineOptionProjectFile);
				options.Add("database", MsSqlSR.CommandLineOptionBackupDatabase);
			}
			return options;
		}
    public override IDictionary<string, string> GetArgumentsDescription()
    {
      IDictionary<string, string> result = new Dictionary<string, string>();
      result.Add("script", MsSqlSR.CommandLineBackupArgument);

      return result;
    }

    protected override void BeforeDoWork(ICommandLine options)
		{
			base.BeforeDoWork(options);

			// The connection is opened here when needed because the version check below reads
			// ServerInformation from it.
			if(!ConnectionSupport.IsOpen)
			{
				ConnectionSupport.Open();
			}

			// Servers whose version number is below 9000000 stop the run with a MessageException
			// before any export starts.
			if(ConnectionSupport.ServerInformation.ServerVersionNumber < 9000000)
			{
        throw new MessageException(MsSqlSR.SchemaExport_ServerNotSupported);
			}
		}

		protected override int DoWorkInternal(ICommandLine options)
		{
      // Any argument other than "script" goes to the base provider, which runs nothing for it;
      // DoWork itself would call back here without end.
      if (Argument == "script")
			{
				return Export();
			}
      else
      {
        return base.DoWorkInternal(options);
      }
		}

		protected override string GetDatabaseName(string source)
		{
			// An explicit Database option wins over the connection string.
			if(!String.IsNullOrEmpty(Database))
			{
				return Database;
			}

			SqlConnectionStringBuilder stringBuilder;

			try
			{
				// Example: "Data Source=srv;Initial Catalog=Sales" with no Database option yields
				// "Sales"; a malformed string becomes a MessageException quoting the string and
				// the parser's message.
				stringBuilder = new SqlConnectionStringBuilder(source);
			}
			catch(ArgumentException e)
			{
        throw new MessageException(String.Format(CultureInfo.InvariantCulture, DbErrorsRes.InvalidConnectionString, source, e.Message), e);
			}

			if (string.IsNullOrEmpty(stringBuilder.InitialCatalog))
			{
        throw new CommandLineUsageException(DbErrorsRes.RequiredCmdLineOptionDatabase);
			}

			return stringBuilder.InitialCatalog;
		}
	}
	#endregion
}
