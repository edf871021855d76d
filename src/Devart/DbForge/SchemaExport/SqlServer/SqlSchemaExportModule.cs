/*
 * Registers the SQL Server schema-export commands and sends each one to a handler. Attach binds
 * the command names to handlers, and InitializeCommands creates the commands in the "SchemaExport"
 * group. The two wizard commands are created only when the SchemaExportWizard feature is
 * available. The wizard handler finds a database object from the invoking instance or from the
 * explorer selection, then opens a new SqlGenerateScriptWizard. The six "generate script as"
 * handlers all call GenerateScriptAs_Invoke with a script type and a new-document-or-clipboard
 * flag; it runs a one-off SqlSchemaExport whose metadata-only template takes a clone of the
 * "SqlServerGenerateScriptAs" option group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.SqlServer;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.SqlServer;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.AsyncOperation;
using Devart.Shell.Common.Utils;
using Devart.Shell.Wizards;
using SqlSchemaExportWizards;
using SqlServerExport;

namespace Devart.DbForge.SchemaExport.SqlServer
{
	#region SqlSchemaExportModule and SqlExecuteScripttModule
	
	/// <summary>
	/// The command group that InitializeCommands registers is keyed by this type's GUID, which the
	/// Guid attribute below sets.
	/// </summary>
	[Module("5C0A6A59-42F7-43FE-9FA1-76B09A8861E0", false, Feature = "SchemaExport")]
	[Guid("5C0A6A59-42F7-43FE-9FA1-76B09A8861E0")]
	class SqlSchemaExportModule: SchemaExportModule
	{
		public SqlSchemaExportModule()
		{
		}

		protected override Guid ProviderId
		{
			get { return Constants.SqlProviderId; }
		}

		/// <summary>
		/// The base attach runs first. Both "SchemaExport" and "SchemaExportMenu" go to the same
		/// wizard handler. Each clipboard command and its plain twin share a script type and differ
		/// only in the newDocument flag the handler passes.
		/// </summary>
		public override void Attach()
		{
			base.Attach();

			RegisterCommandHandlers("SchemaExport", "SchemaExport", new CommandHandler(SchemaExport_Invoke));
            RegisterCommandHandlers("SchemaExportMenu", "SchemaExport", new CommandHandler(SchemaExport_Invoke));

            RegisterCommandHandlers("SchemaExportGenerateScriptAsCreate", "SchemaExport", new CommandHandler(GenerateScriptAsCreateNewDocument_Invoke));
            RegisterCommandHandlers("SchemaExportGenerateScriptAsCreateClipboard", "SchemaExport", new CommandHandler(GenerateScriptAsCreateClipboard_Invoke));
            RegisterCommandHandlers("SchemaExportGenerateScriptAsCreateOrAlter", "SchemaExport", new CommandHandler(GenerateScriptAsCreateOrAlterNewDocument_Invoke));
            RegisterCommandHandlers("SchemaExportGenerateScriptAsCreateOrAlterClipboard", "SchemaExport", new CommandHandler(GenerateScriptAsCreateOrAlterClipboard_Invoke));
            RegisterCommandHandlers("SchemaExportGenerateScriptAsDropAndCreate", "SchemaExport", new CommandHandler(GenerateScriptAsDropAndCreateNewDocument_Invoke));
            RegisterCommandHandlers("SchemaExportGenerateScriptAsDropAndCreateClipboard", "SchemaExport", new CommandHandler(GenerateScriptAsDropAndCreateClipboard_Invoke));
		}

		/// <summary>
		/// The six generate-script-as commands are created with empty text and tooltip. Their
		/// handlers are bound in Attach whether or not the wizard feature check below passes.
		/// </summary>
		public override void InitializeCommands()
		{
			base.InitializeCommands();
			ICommandService cmdServ = ServiceManager.Commands;
			cmdServ.RegisterCommandGroup("SchemaExport", typeof(SqlSchemaExportModule).GUID);

			cmdServ.AddCommand("SchemaExportGenerateScriptAsCreate", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);
            cmdServ.AddCommand("SchemaExportGenerateScriptAsCreateClipboard", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);
            cmdServ.AddCommand("SchemaExportGenerateScriptAsCreateOrAlter", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);
            cmdServ.AddCommand("SchemaExportGenerateScriptAsCreateOrAlterClipboard", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);
            cmdServ.AddCommand("SchemaExportGenerateScriptAsDropAndCreate", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);
            cmdServ.AddCommand("SchemaExportGenerateScriptAsDropAndCreateClipboard", "SchemaExport", "Database", String.Empty, String.Empty, 1306, CommandBehaviour.None);

			if (ServiceManager.Features.IsAvailable("SchemaExportWizard"))
			{
				cmdServ.AddCommand("SchemaExport", "SchemaExport", "Database", MsSqlSR.GenerateScriptMenuText, MsSqlSR.GenerateScriptMenuTooltip, 1306, CommandBehaviour.None);
				cmdServ.AddCommand("SchemaExportMenu", "SchemaExport", "Database", MsSqlSR.GenerateScriptMenuText, MsSqlSR.GenerateScriptMenuTooltip, 1306, CommandBehaviour.None);
			}
		}

		/// <summary>
		/// The instance may be a connection support, a database object, both or neither; each "as"
		/// cast leaves null when the type does not match.
		/// </summary>
		void SchemaExport_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDataConnectionSupport dataConnectionSupport = instance as IDataConnectionSupport;
			IDbObject dbObject = instance as IDbObject;

            IList<INode> selectedNodes = null;
            // The explorer selection is read only when the instance is not a database object.
            // IsRegistered is checked before Resolve, so a container without IExplorerService
            // leaves selectedNodes null.
            if (dbObject == null)
            {
                if (ServiceManager.Container.IsRegistered<IExplorerService>())
                {
                    IExplorerService explorerService = ServiceManager.Container.Resolve<IExplorerService>();
                    if (explorerService.HierarchyWindow != null)
                        selectedNodes = explorerService.HierarchyWindow.SelectedNodes;
                }
            }

            // Only the first selected node counts, and the database found from it replaces
            // dbObject.
            if ((selectedNodes != null) && (selectedNodes.Count > 0))
                dbObject = PopupProviderUtils.GetDatabase(selectedNodes[0]);
            
			// Each invocation builds a new wizard; dbObject and dataConnectionSupport may still be
			// null here.
			SchemaExportModule.ExportSchema(new SqlGenerateScriptWizard(), dbObject, dataConnectionSupport);
		}

		void GenerateScriptAsCreateClipboard_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.Create, false);
		}

		void GenerateScriptAsCreateNewDocument_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.Create, true);
		}

        void GenerateScriptAsDropAndCreateClipboard_Invoke(ICommand command, ref CommandStatus status, object instance)
        {
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.DropAndCreate, false);
        }

        void GenerateScriptAsDropAndCreateNewDocument_Invoke(ICommand command, ref CommandStatus status, object instance)
        {
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.DropAndCreate, true);
        }

        void GenerateScriptAsCreateOrAlterClipboard_Invoke(ICommand command, ref CommandStatus status, object instance)
        {
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.CreateOrAlter, false);
        }

        void GenerateScriptAsCreateOrAlterNewDocument_Invoke(ICommand command, ref CommandStatus status, object instance)
        {
            GenerateScriptAs_Invoke(command, ref status, instance, GeneateScriptType.CreateOrAlter, true);
        }

		/// <summary>
		/// The export object is disposed when the using block ends, after the script has been
		/// generated.
		/// </summary>
		void GenerateScriptAs_Invoke(ICommand command, ref CommandStatus status, object instance, GeneateScriptType action, bool newDocument)
		{
			using (var export = new SqlSchemaExport())
			{
				export.SchemaExportTemplate = new SchemaExportTemplate();
				export.SchemaExportTemplate.Mode = SchemaExportMode.Metadata;

				// The option group is cloned before the SetValue calls below, so those calls act
				// on the clone.
				export.SchemaExportTemplate.Options = (IOptionGroup)ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptAs").Clone();
				export.SchemaExportTemplate.Options.SetValue("GenerateScriptHeader", false);
                // SetNoExecOff is written only when the option group supports it.
                if (export.SchemaExportTemplate.Options.IsOptionSupported("SetNoExecOff"))
                    export.SchemaExportTemplate.Options.SetValue("SetNoExecOff", false);
                
                // DropAndCreate turns off both ScriptUseDatabase and UseCreateOrAlter.
                // CreateOrAlter turns UseCreateOrAlter on. Create leaves both as the cloned
                // options hold them.
                if (action == GeneateScriptType.DropAndCreate)
                {
                    export.SchemaExportTemplate.Options.SetValue("ScriptUseDatabase", false);
                    export.SchemaExportTemplate.Options.SetValue("UseCreateOrAlter", false);
                }
                else if (action == GeneateScriptType.CreateOrAlter)
                    export.SchemaExportTemplate.Options.SetValue("UseCreateOrAlter", true);

                // The action and the newDocument flag pass through unchanged to the shared base
                // method, along with the "ScriptCreateDatabase" option name.
                SchemaExportModule.GenerateScriptAs(export, instance, "ScriptCreateDatabase", newDocument, action);
			}
		}
    }

    /// <summary>
    /// This module registers the same command group, keyed by SqlSchemaExportModule's GUID, and
    /// adds no commands or handlers of its own.
    /// </summary>
    [Guid("5C0A6A59-42F7-43FE-9FA1-76B09A8861E0")]
    [Module("5C0A6A59-42F7-43FE-9FA1-76B09A8861E0", false, Feature = "ExecuteScript")]
    class SqlExecuteScripttModule : SchemaExportModule
    {
        public override void InitializeCommands()
        {
            base.InitializeCommands();
            ICommandService cmdServ = ServiceManager.Commands;
            cmdServ.RegisterCommandGroup("SchemaExport", typeof(SqlSchemaExportModule).GUID);
        }

        protected override Guid ProviderId
        {
            get { return Constants.SqlProviderId; }
        }
    }

	#endregion SqlSchemaExportModule and SqlExecuteScripttModule
}
