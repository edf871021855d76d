/*
 * Runs a schema export from the command line. ReadOption collects the output file, the project
 * file and the database name. BeforeDoWork then builds a SchemaExportTemplate, either from the
 * connection string or from a project file. DoWorkInternal calls Export only for the "backup"
 * argument. Export starts the operation that a subclass creates, pumps events until the Done
 * handler sets the done flag, and reports progress and results on the console. A failure raised by
 * the operation is stored and rethrown after the wait. CancelAsync and the start step share a lock
 * on this object, so a cancel arriving before Start stops the run with OperationCanceledException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Devart.Shell;
using Devart.Shell.Common.AsyncOperation;

using Devart.DbForge.Interfaces;

using Restore = Devart.DbForge.SchemaExport.Restore;

namespace Devart.DbForge.SchemaExport
{
	/// <summary>
	/// Provides SchemaExport feature to command line client.
	/// </summary>
	public abstract class SchemaExportCommandLineProvider : ConnectableCommandLineProvider
	{
		#region fields
	
		protected string executeDatabaseProgressText;
		protected string executeCompletedText;
		protected string executeFailedText;
		protected string executeMoniker;

		/// <summary>
		/// These are format strings for console output. schemaExportStarted takes the database and
		/// the output file, schemaExportProgress is passed to GenerateProgress, and
		/// schemaExportFinished takes the database.
		/// </summary>
		protected string schemaExportStarted;
		protected string schemaExportProgress;
		protected string schemaExportFinished;
		protected string restoreStarted;
		protected string executeToDatabase;
		protected string outputFile;
		protected string projectFile;
		protected Encoding encoding;
		protected SchemaExportTemplate schemaExportTemplate;
		protected string schemaExportArgument;

		private SchemaExport operation;
		private Exception exception;
		private CultureInfo culture;
		#endregion

		#region options

		public const string ProjectFileKey = "projectfile";
		public const string ProjectFileShortKey = "pf";

		#endregion

		#region constructors, initialization

		public SchemaExportCommandLineProvider(Guid providerId)
			: base(providerId)
		{
			// The "backup" argument selects an export. The registration maps "pf" to
			// "projectfile", so either spelling reaches the same case in ReadOption.
			schemaExportArgument = "backup";
			this.RegShortOptionName(ProjectFileShortKey, ProjectFileKey);
		}

		#endregion

		#region properties

		/// <summary>
		/// Set by the database or db option. It replaces the project template's database only when
		/// a project file is used; otherwise the name comes from GetDatabaseName.
		/// </summary>
		protected string Database { get; set; }

		protected abstract string SchemaExportOptionGroupName { get; }

		#endregion

		#region CommandLineProvider methods

		public override void CancelAsync()
		{
			lock (this)
			{
				// The flag is set under the lock. If Export has not yet started the operation, it
				// sees the flag and throws instead of starting.
				this.CancelRequested = true;
				if (operation != null)
				{
					operation.Cancel();
				}
			}
		}

		protected override int DoWorkInternal(ICommandLine commandLine)
		{
			// it's needed to do this check, because argument "backup" is used for two commands: "backup" and "schemaExport"
			if (string.Compare(this.Argument, schemaExportArgument, StringComparison.OrdinalIgnoreCase) == 0)
				return Export();

			// Any other argument returns 0 without doing any work.
			return 0;
		}

		#endregion

		#region CommandLineParameters

		public override void ReadOption(string argument, ICommandLineOption option)
		{
			string lowerName = option.Name.ToLowerInvariant();
			this.ValidateOption(argument, lowerName);

			// An option without a name is positional. Under "execute" it becomes the input file,
			// which falls through to base.ReadOption. Under any other argument it becomes the
			// output file, so "backup out.sql" sets outputFile to out.sql.
			if (lowerName == string.Empty && argument == "execute")
				lowerName = "inputfile";

			if (string.IsNullOrEmpty(lowerName))
				lowerName = "outputfile";

			if (lowerName == "database" || lowerName == "db")
			{
				this.Database = option.Value;
				return;
			}

			switch (lowerName)
			{
				case "outputfile":
				case "of":
					// This comparison uses ==, so it is case-sensitive, unlike the argument check
					// in DoWorkInternal. An output file given with any other argument raises a
					// usage error.
					if (argument == this.schemaExportArgument)
						this.outputFile = option.Value;
					else
						throw new CommandLineUsageException(String.Format(CultureInfo.CurrentCulture, DbErrorsRes.IncompatibleCommandLineOption, "outputfile", argument));
					return;

				case ProjectFileKey:
				case ProjectFileShortKey:
					if (argument == this.schemaExportArgument)
						projectFile = option.Value;
					else
						throw new CommandLineUsageException(String.Format(CultureInfo.CurrentCulture, DbErrorsRes.IncompatibleCommandLineOption, ProjectFileKey, argument));

					return;
			}

			base.ReadOption(argument, option);
		}

		protected override string CheckForRequiredOptions(string argument)
		{
			// Returns the name "connection" when none of the direct connection string, the project
			// connection string or the project file is present. Otherwise it returns null.
			if (string.IsNullOrEmpty(ConnectionString) && string.IsNullOrEmpty(ProjectConnectionString) && string.IsNullOrEmpty(projectFile))
				return "connection";

			return null;
		}

		#endregion

		#region private routines

		protected virtual bool SetSpecificRestoreProperties(Restore restore)
		{
			return true;
		}

		/// <summary>
		/// Initializes default schema export template.
		/// </summary>
		protected void CreateSchemaExportTemplate()
		{
			// This check ignores ProjectConnectionString. A run needs either a project file or a
			// connection string.
			if (string.IsNullOrEmpty(projectFile) && string.IsNullOrEmpty(ConnectionString))
				throw new CommandLineUsageException(ProviderSR.RequiredCmdLineOptionBackupOrConnection);

			schemaExportTemplate = new SchemaExportTemplate();
			// The template works on a clone of the option group named by the subclass.
			schemaExportTemplate.Options = (IOptionGroup)ServiceManager.Options.GetOptionGroup(this.SchemaExportOptionGroupName).Clone();

			if (string.IsNullOrEmpty(projectFile))
			{
				// Without a project file, the database name from the connection string becomes
				// both the base file name and the database, and output goes to the current
				// directory.
				string database = this.GetDatabaseName(this.ConnectionString);

				schemaExportTemplate.BaseFileName = database;
				schemaExportTemplate.Database = database;
				schemaExportTemplate.OutputDirectory = Directory.GetCurrentDirectory();
				schemaExportTemplate.ConnectionString = this.ConnectionString;
			}
			else
			{
				schemaExportTemplate.LoadFromFile(projectFile);

				// Values loaded from the project are copied back to the provider's project
				// connection properties.
				this.ProjectConnectionString = schemaExportTemplate.ConnectionString;
				this.ProjectConnectionName = schemaExportTemplate.ConnectionName;

				if (!string.IsNullOrEmpty(this.Database))
					schemaExportTemplate.Database = this.Database;
			}
		}

		protected override void BeforeDoWork(ICommandLine commandLine)
		{
			// This comparison ignores case, as DoWorkInternal's does.
			if (string.Compare(commandLine.Argument, this.schemaExportArgument, StringComparison.OrdinalIgnoreCase) == 0)
			{
				// The template is built before base.BeforeDoWork runs, so ProjectConnectionString
				// and ProjectConnectionName from a project file are already set by then.
				CreateSchemaExportTemplate();
			}

			base.BeforeDoWork(commandLine);
		}

		protected virtual SchemaExport CreateSchemaExport()
		{
			return null;
		}

		protected int Export()
		{
			exception = null;
			culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
			// A number group separator that is a single non-ASCII character is replaced with an
			// ASCII space in this private culture copy, which is used to format progress output.
			if (culture.NumberFormat.NumberGroupSeparator.Length == 1 && culture.NumberFormat.NumberGroupSeparator[0] > 127)
			{
				culture.NumberFormat.NumberGroupSeparator = " ";
			}

			var nameConverter = Devart.Shell.ServiceManager.GetContainer(this.ProviderId).Resolve<ISchemaObjectNameConverter>();
			// The database name is normalized through the provider's ISchemaObjectNameConverter,
			// but only when it is not empty.
			if (!String.IsNullOrEmpty(schemaExportTemplate.Database))
				schemaExportTemplate.Database = nameConverter.NormalizeObjectName(schemaExportTemplate.Database);

			operation = CreateSchemaExport();
			operation.SchemaExportTemplate = schemaExportTemplate;

			// An explicit output file sets the template's directory and base name. Otherwise the
			// path is built from the expanded output directory, the base file name and the
			// extension that GenerateExtension produces for the compression and timestamp
			// settings.
			if (!string.IsNullOrEmpty(outputFile))
				FillFileInfo(schemaExportTemplate, ref outputFile);
			else
				outputFile = Path.Combine(schemaExportTemplate.OutputDirectoryExpanded, schemaExportTemplate.BaseFileName) +
									  SchemaExport.GenerateExtension(false, schemaExportTemplate.CompressionInfo.Compress, schemaExportTemplate.AppendTimestamp, string.Empty);

			this.CheckConnection();

			operation.ConnectionSupport = this.ConnectionSupport;

			Console.WriteLine(String.Format(CultureInfo.CurrentCulture, schemaExportStarted, schemaExportTemplate.Database, outputFile));

			// Handlers are attached before Start and detached in the finally block, so they stay
			// attached only for this run, even when Start or the wait throws.
			operation.Progress += new EventHandler<SchemaExportProgressEventArgs>(operation_Progress);
			operation.Failed += new EventHandler<AsyncExceptionEventArgs>(operation_Failed);
			operation.Completed += new EventHandler<AsyncOperationEventArgs>(operation_Completed);
			operation.Done += new EventHandler<AsyncOperationEventArgs>(operation_Done);
			operation.Error += new EventHandler<SchemaExportErrorEventArgs>(operation_Error);

			try
			{
				lock (this)
				{
					if (this.CancelRequested)
						throw new OperationCanceledException();

					operation.Start(false);
				}

				// Events are pumped on this thread until operation_Done sets the done flag.
				do
				{
					BaseCommandLineProvider.DoEvents();
				}
				while (!operationDone);
			}
			finally
			{
				operation.Progress -= new EventHandler<SchemaExportProgressEventArgs>(operation_Progress);
				operation.Failed -= new EventHandler<AsyncExceptionEventArgs>(operation_Failed);
				operation.Completed -= new EventHandler<AsyncOperationEventArgs>(operation_Completed);
				operation.Done -= new EventHandler<AsyncOperationEventArgs>(operation_Done);
				operation.Error -= new EventHandler<SchemaExportErrorEventArgs>(operation_Error);
			}

			// A failure reported through operation_Failed surfaces here as an exception, not as a
			// nonzero return code.
			if (exception != null)
				throw exception;

			return 0;
		}


		protected static void FillFileInfo(SchemaExportTemplate schemaExportTemplate, ref string outputFile)
		{
			// BaseFileName keeps the extension from outputFile.
			schemaExportTemplate.OutputDirectory = Path.GetDirectoryName(outputFile);
			schemaExportTemplate.BaseFileName = Path.GetFileName(outputFile);

			// With timestamps on, a space and a "yyyyMMdd HHmm" stamp go before the extension, so
			// out\db.sql becomes out\db followed by the stamp and .sql.
			if (schemaExportTemplate.AppendTimestamp)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(outputFile);
				string directory = Path.GetDirectoryName(outputFile);
				string ext = Path.GetExtension(outputFile);

				fileNameWithoutExtension = fileNameWithoutExtension + ' ' + DateTime.Now.ToString("yyyyMMdd' 'HHmm", CultureInfo.InvariantCulture) + ext;
				outputFile = Path.Combine(directory, fileNameWithoutExtension);
			}
		}

		#region operation Event handlers

		void operation_Error(Object sender, SchemaExportErrorEventArgs e)
		{
			Console.WriteLine(e.Exception.Message);
			Console.WriteLine();

			// Each reported error is printed and answered with Cancel.
			e.DialogResult = ErrorAction.Cancel;
		}

		void operation_Progress(Object sender, SchemaExportProgressEventArgs e)
		{
			string output = String.Empty;
			SchemaExport.GenerateProgress(e, ref output, schemaExportProgress, culture);
			if (!String.IsNullOrEmpty(output))
				this.WriteProgressMessage(output);
		}

		void operation_Failed(Object sender, AsyncExceptionEventArgs e)
		{
			this.exception = e.Exception;

			// When progress output has started, a newline first ends the progress line.
			if (this.ProgressBegun)
				Console.WriteLine();

			Console.WriteLine(String.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorGeneral, e.Exception.Message));
		}

		void operation_Completed(object sender, AsyncOperationEventArgs e)
		{
			if (this.ProgressBegun)
				Console.WriteLine();

			SchemaExport backup = (SchemaExport)sender;
			Console.WriteLine(String.Format(CultureInfo.CurrentCulture, SR.DatabaseBackupResults, backup.TotalProcessedObjects, backup.TotalProcessedRows));

			Console.WriteLine(String.Format(CultureInfo.CurrentCulture, schemaExportFinished, backup.SchemaExportTemplate.Database));
		}

		void operation_Done(object sender, AsyncOperationEventArgs e)
		{
			this.operationDone = true;
		}
		#endregion

		protected virtual string GetDatabaseName(string connectionString)
		{
			return null;
		}

		/// <summary>
		/// The comparisons are exact: "execute" and "restore" map to their finished messages, and
		/// every other argument gives null.
		/// </summary>
		protected virtual string GetFinishedOutputMessage(string argument)
		{
			if (argument == "execute")
				return ProviderSR.ExecutionFinished;

			if (argument == "restore")
				return ProviderSR.SchemaImportFinished;
			
			return null;
		}

		#endregion
	}
}
