/*
 * Builds the General page of the generate-script options from the SQL Server option groups whose
 * features are available. The public constructor computes the group names and passes them through
 * the private constructor to the base control.
 */
using System.Collections.Generic;
using Devart.DbForge.Common.SqlServer;
using Devart.DbForge.SchemaExport;
using Devart.Shell;

namespace SqlGenerateScriptOptions
{
	[OptionPage(Id = "SqlServerGenerateScriptsWizard", Name = "General", Category = "GenerateScript", Resource = typeof(GlossaryRes), Feature = "SchemaExport")]
	[GenerateScriptOptionPageCategory]
	class SqlGenerateScriptOptionPage : Devart.DbForge.SchemaExport.ProfileDdlOptionsControl
	{
		public SqlGenerateScriptOptionPage()
			: this(GetOptionGroupNames())
		{
		}

		/// <summary>
		/// The order is fixed: "SqlServerGenerateScriptAs" comes first, then
		/// "SqlServerGenerateScriptsWizard". With neither feature available, the array is empty.
		/// </summary>
		private static string[] GetOptionGroupNames()
		{
			List<string> result = new List<string>();
			if (ServiceManager.Features.IsAvailable("SchemaExport"))
				result.Add("SqlServerGenerateScriptAs");
			if (ServiceManager.Features.IsAvailable("SchemaExportWizard"))
				result.Add("SqlServerGenerateScriptsWizard");

			return result.ToArray();
		}

		private SqlGenerateScriptOptionPage(string[] optionGroupNames)
			: base(optionGroupNames)
		{
		}
	}
}
