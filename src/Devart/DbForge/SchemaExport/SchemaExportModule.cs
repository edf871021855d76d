/*
 * Plugs a provider's schema commands into the shell and drives its export, import and
 * execute-script wizards. Attach registers the ExecuteScript handler, which configures a
 * provider-resolved ExecuteScriptWizard from the active SQL document or the default connection.
 * ExportSchema and ImportSchema seed wizard properties from a connection or database object before
 * running it. GenerateScriptAs runs a SchemaExport synchronously for the objects behind a popup
 * selection, optionally after their drop script, and sends the trimmed text to a new SQL document
 * or the clipboard. Derived classes supply ProviderId and may extend Attach, InitializeCommands
 * and RegisterCommandHandlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Commands;
using System.Collections.Generic;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Commands;
using System.IO;
using Devart.DbForge.Resources;
using Devart.Shell.Common.AsyncOperation;
using Devart.DbForge.Controls;
using Devart.Shell.Interfaces;
using System.Resources;
using System.Text;
using Devart.DbForge.Interfaces;
using Devart.Shell.Events;
using Ionic.Zip;
using Devart.Shell.Wizards.Controls;

namespace Devart.DbForge.SchemaExport
{
	public abstract class SchemaExportModule : CommandTargetHelper, IModule
	{
		private const ValidateOptions NameValidateOptions = (ValidateOptions)40;

		protected abstract Guid ProviderId { get; }

		#region IModule Members

		/// <summary>
		/// Only handler registration happens here; the command itself is added separately through
		/// InitializeCommands.
		/// </summary>
		public virtual void Attach()
		{
			RegisterCommandHandlers();
		}

		public void Detach()
		{
		}

		public virtual void Setup()
		{
		}

		public virtual void InitializeCommands()
		{
			ICommandService commands = ServiceManager.Commands;

			commands.AddCommand("ExecuteScript", "SchemaExport", "File",
				SR.ExecuteScriptMenuText, SR.FileExecuteScriptCmdTooltip, 810, CommandBehaviour.None);
		}

		public string ShortcutContext
		{
			get { return string.Empty; }
		}

		#endregion

		#region ICommandTarget

		protected virtual void RegisterCommandHandlers()
		{
			RegisterCommandHandlers("ExecuteScript", "SchemaExport", ExecuteScript_Invoke, null);
		}

		/// <summary>
		/// Without an explicit connection, the object's own connection is used; the database name
		/// is set only when no initial object is given.
		/// </summary>
		protected static void ExportSchema(IWizard wizard, IDbObject dbObject,
			IDataConnectionSupport dataConnectionSupport)
		{
			if (dataConnectionSupport == null && dbObject != null)
				dataConnectionSupport = dbObject.ConnectionSupport;
			if (dataConnectionSupport != null)
				wizard.SetProperty("ConnectionSupport", dataConnectionSupport);
			if (dbObject != null)
				wizard.SetProperty("InitialObject", dbObject);
			else if (dataConnectionSupport != null && !string.IsNullOrEmpty(dataConnectionSupport.Database))
				wizard.SetProperty("WizardPropertyDatabase", dataConnectionSupport.Database);
			wizard.Execute();
		}

		/// <summary>
		/// Builds a script for the selected objects and blocks behind a wait dialog until the
		/// export finishes or is cancelled.
		/// </summary>
		protected static void GenerateScriptAs(SchemaExport schemaExport, Object instance, string databaseParamString,
			bool newDocument, GeneateScriptType action)
		{
			List<IDbObject> list = PopupProviderUtils.GetDbObjects(instance);
			Guard.ArgumentNotNull(list, "list");
			// Count - 1 is negative only for an empty list, and every list[0] read below relies on
			// at least one object.
			Guard.ArgumentNotNegative(list.Count - 1, "Count");

			if (list[0] is IDatabase)
			{
				// For a database with drop-and-create, the drop text written below already
				// recreates the database, so the database option is left unset.
				if (action != GeneateScriptType.DropAndCreate)
					schemaExport.SchemaExportTemplate.Options.SetValue(databaseParamString, true);
				schemaExport.SchemaExportTemplate.Database = list[0].Name;
			}
			else
			{
				// Groups qualified names by object type; for example, two tables with schema dbo
				// and names A and B give one entry whose list is dbo.A and dbo.B.
				Dictionary<string, IList<String>> databaseObjects = new Dictionary<string, IList<string>>();
				ISchemaObjectNameConverter nameConverter = null;
				foreach (var dbObject in list)
				{
					// The converter is resolved once, from the first object's provider, and reused
					// for every object in the list.
					if (nameConverter == null)
					{
						nameConverter = ServiceManager.GetContainer(dbObject.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>();
					}
					string objectName = null;
					// Names without a schema are used as they are, without going through the
					// converter.
					if (String.IsNullOrEmpty(dbObject.SchemaName))
						objectName = dbObject.Name;
					else
						objectName = nameConverter.Validate(dbObject.SchemaName, NameValidateOptions) + "." + nameConverter.Validate(dbObject.Name, NameValidateOptions);
					if (!databaseObjects.ContainsKey(dbObject.ObjectType))
					{
						databaseObjects.Add(dbObject.ObjectType, new List<string>(new[] { objectName }));
					}
					else
					{
						databaseObjects[dbObject.ObjectType].Add(objectName);
					}
				}
				schemaExport.SchemaExportTemplate.DatabaseObjects = databaseObjects;							
				var dbObj = (list[0]);
				// An object's database is taken from its owner object's owner when there is one,
				// otherwise from its own owner.
				schemaExport.SchemaExportTemplate.Database = dbObj.OwnerObject?.Owner ?? dbObj.Owner;
			}

			schemaExport.ConnectionSupport = list[0].ConnectionSupport;

			StringWriter res = new StringWriter();
			// The drop text (for a database, its drop and create text) goes into the writer first,
			// so the export's create script is appended after it.
			if (action == GeneateScriptType.DropAndCreate)
			{
				ISqlScriptGenerator gen = ServiceManager.GetContainer(schemaExport.ConnectionSupport.Provider).Resolve<ISqlScriptGenerator>();				
				res.Write(gen.Generate(list, list[0] is IDatabase ? GenerateContentType.DropAndCreateObject : GenerateContentType.Drop));
			}
			schemaExport.CustomTextWriter = res;
			// Any export error cancels the export and is passed to the shell's exception handling.
			schemaExport.Error += delegate(Object s, SchemaExportErrorEventArgs e)
			{
				e.DialogResult = ErrorAction.Cancel;
				ServiceManager.HandleException(s, e.Exception);
			};
			
			// Closing the wait form with OK is what tells the dialog below that the export
			// completed.
			schemaExport.Done += delegate(object s, AsyncOperationEventArgs e)
				{
					WaitForm.Close(e.AsyncOperation.HasCompleted ? DialogResult.OK : DialogResult.Cancel);
				};
			
            schemaExport.Start(false);
			// The dialog is shown only when the export is still running after Start returns; if it
			// ends without OK, the export is cancelled.
			if (!schemaExport.IsDone)
			{
				if (WaitForm.ShowDialog(SR.GeneratingScript, null) != DialogResult.OK)
				{
					schemaExport.Cancel();
				}
			}
			// Nothing is emitted unless the export completed, so a cancelled or failed run leaves
			// both document and clipboard untouched.
			if (schemaExport.HasCompleted)
			{
				StringBuilder sb = res.GetStringBuilder();
				sb.Trim();
				if (newDocument)
					DocumentUtils.OpenNewSqlDocument(sb.ToString(), schemaExport.ConnectionSupport);
				else
					Clipboard.SetDataObject(sb.ToString(), true, 3, 500);
			}
			res.Close();
		}		

		/// <summary>
		/// The instance may be a connection, a database object, or both; each matching role sets
		/// its own wizard properties.
		/// </summary>
		protected static void ImportSchema(IWizard wizard, Object instance)
		{         
			IDataConnectionSupport dataConnectionSupport = instance as IDataConnectionSupport;

			if (dataConnectionSupport != null)
			{                
                wizard.SetProperty("ConnectionSupport", dataConnectionSupport);
				if (!string.IsNullOrEmpty(dataConnectionSupport.Database))
					wizard.SetProperty("WizardPropertyDatabase", dataConnectionSupport.Database);
			}
			IDbObject dbObject = instance as IDbObject;
			if (dbObject != null)
			{
				wizard.SetProperty("InitialObject", dbObject);
			}
			wizard.Execute();
		}
		#endregion


		#region Command Handlers		

		private void ExecuteScript_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ExecuteScriptWizard importSchemaWizard = ServiceManager.GetContainer(ProviderId).Resolve<ExecuteScriptWizard>();
			importSchemaWizard.SetProvider(ProviderId);
			// From a SQL document the wizard takes its connection, database and file moniker;
			// otherwise only the provider's default connection name.
			ISqlDocument document = instance as ISqlDocument;
			if (document != null)
			{
				if (document.ConnectionSupport != null)
				{
					importSchemaWizard.ConnectionSupport = document.ConnectionSupport;
					importSchemaWizard.ConnectionName = document.ConnectionSupport.DataConnection.Name;
					importSchemaWizard.DatabaseName = document.DatabaseName;					
				}				
				importSchemaWizard.FileName = document.Moniker;
			}
			else
			{
				IDataConnection defConnection = ServiceManager.GetService<IDataConnectionService>().GetDefaultConnection(ProviderId);
				if (defConnection != null)
				{
					importSchemaWizard.ConnectionName = defConnection.Name;
				}
				
			}
			importSchemaWizard.Execute();
		}
		#endregion
	}
}
