/*
 * Command-line provider for the "execute" argument that adds a create-database switch: ReadOption
 * records it in createDB, and SetSpecificRestoreProperties later passes it to the Restore,
 * requiring a database name.
 */
namespace SqlServer.ExecuteCommandLine
{
  using System;

  using Devart.DbForge;
  using Devart.DbForge.Forms.ProgressDialog;
  using Devart.DbForge.SchemaExport;
  using Devart.DbForge.SchemaExport.SqlServer;
  using Devart.DbForge.SqlServer;
  using Devart.Shell;

#region SqlExecuteCommandLine
	[CommandLineProvider("execute", Feature = "SchemaExportCmd")]
	sealed class SqlExecuteCommandLine : ExecuteCommandLineProvider
	{
		bool createDB;

		public SqlExecuteCommandLine()
			: base(Devart.DbForge.Constants.SqlProviderId)
		{
		}

		public override void ReadOption(string argument, ICommandLineOption option)
		{
			// Lowercased invariantly so "CreateDatabase", "CB" and other casings match the cases
			// below.
			string lowerCaseOptionName = option.Name.ToLowerInvariant();

			switch(lowerCaseOptionName)
			{
				case "createdatabase":
				case "cb":
					// The switch counts only with the "execute" argument; for any other argument
					// it is dropped without reaching the base class.
					if (argument == "execute")
					{
						createDB = true;
					}
					break;

				default:
					base.ReadOption(argument, option);
					break;
			}
		}

		protected override bool SetSpecificRestoreProperties(Restore restore)
		{
			if (createDB)
      {
        if (string.IsNullOrEmpty(Database))
        {
          throw new CommandLineUsageException(DbErrorsRes.RequiredCmdLineOptionDatabase);
        }

        restore.CreateDbIfNotExists = createDB;
      }

			return true;
		}
	}
#endregion
}
