/*
 * Carries the project file path alongside the inherited connection parameters.
 */
using Devart.DbForge.Interfaces;
using Devart.Shell;

namespace Devart.DbForge.SchemaExport
{
	public class SchemaExportCommandLineParameters : ConnectableCommandLineParameters
	{

		#region properties

		public string ProjectFile { get; set; }

		#endregion
	}
}
