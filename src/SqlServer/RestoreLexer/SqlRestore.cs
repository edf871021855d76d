namespace SqlServer.RestoreLexer
{
  using System;

  using DDanu2xbSaJ5iSysXU;
  using Devart.Common;
  using Devart.DbForge;
  using Devart.DbForge.SchemaExport;
  using Devart.DbForge.SqlServer;

#region SqlRestore
	class SqlRestore: Restore
	{
		protected override bool IsDatabaseSynonym(string value)
		{
			// Only the word "database", in any case, counts as a database synonym.
			return String.Equals(value, "database", StringComparison.InvariantCultureIgnoreCase);
		}

		protected override Lexer GetLexer(string value)
		{
			// Operators are combined into single tokens when scripts are split.
			return new Lexer(value, SqlLexerTokens.CharTable, SqlLexerTokens.KeywordTable, LexerBehavior.CombineOperators | LexerBehavior.NoViewCodes);
		}

		protected override void AutoCreateDatabase()
		{
			// The target database is created when the server does not have it yet; a database name is
			// an identifier, which T-SQL takes quoted and not as a parameter.
			IDbCommandExtension command = ConnectionSupport.CreateCommand("CREATE DATABASE " + NameConverter.Validate(Database));
			command.Connection = ConnectionSupport.LockIDbConnection(null);
			try
			{
				if (ConnectionSupport.FindDatabase(Database, command) == null)
					command.ExecuteNonQuery();
			}
			finally
			{
				ConnectionSupport.UnlockIDbConnection(command.Connection);
			}
		}
	}

#endregion
}
