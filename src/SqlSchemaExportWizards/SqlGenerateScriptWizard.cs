/*
 * Sets up the shared schema-export wizard for SQL Server: provider, captions, a SqlSchemaExport
 * worker, the "SqlServerGenerateScriptsWizard" option group, its pages and its texts. Both the
 * ConnectionSupport setter and InitializeOptions push the connection's server information into the
 * option group, so the group learns the server whichever of the two runs later. DoExecuteInternal
 * builds a template from the wizard state, hands it and the connection to the export, opens an
 * output group and starts the export. CheckConnection rejects servers whose version number is too
 * low, and SaveAsCommandLine opens an editor filled from the same state.
 */
using System;
using System.Drawing;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.SqlServer;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.Utils;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Common.AsyncOperation;
using Devart.Shell.Common.Utils;
using Devart.Shell.Wizards;
using SqlSchemaExportPages;
using SqlServerExport;

namespace SqlSchemaExportWizards
{
	#region SqlGenerateScriptWizard

	class SqlGenerateScriptWizard : SchemaExportWizard
	{
		private Icon icon = null;
				
		/// <summary>
		/// One SqlSchemaExport is created per wizard and reused by every run. The SetProperty calls
		/// replace the base wizard's label texts.
		/// </summary>
		public SqlGenerateScriptWizard()
		{
			Provider = Constants.SqlProviderId;
			Caption = SR.GenerateScriptWizard_Caption;
			this.SchemaExport = new SqlSchemaExport();
			this.actionText = ProviderSR.DdlWizard_StartText;
			optionGroupName = "SqlServerGenerateScriptsWizard";

            SetProperty("WizardPropertyLoadProjectText", MsSqlSR.SchemaExportConnectionPage_gbTemplate_Text);
            SetProperty("WizardPropertyChooseContentText", MsSqlSR.SchemaExportObjectsPage_lbChoose_Text);            
            SetProperty("WizardPropertySaveProjectText", MsSqlSR.SchemaExportFinishPage_chkOpenTemplate_Text);
            SetProperty("WizardPropertyTemplateLabelText", MsSqlSR.SchemaExportFinishPage_lbTemplateText_Text);
		}

		/// <summary>
		/// The base setter runs first so that this.ConnectionSupport already returns the new value.
		/// A null connection clears the option group's server information.
		/// </summary>
		public override IDataConnectionSupport ConnectionSupport
		{
			set
			{
				base.ConnectionSupport = value;
				((SqlSchemaExportOptionGroup)base.OptionGroup).ServerInformation =
					this.ConnectionSupport == null ? null : this.ConnectionSupport.ServerInformation;
			}
		}

		protected override Icon Icon
		{
			get
			{
				// The icon resource is read on first use and cached in the field after that.
				if (this.icon == null)
				{
					this.icon = Devart.DbForge.Resources.Resources.GenerateScriptIcon;
				}

				return this.icon;
			}
		}

		/// <summary>
		/// Only "WizardPropertyOptionWarnings" is reported as unsupported; every other name is
		/// decided by the base class.
		/// </summary>
		public override bool IsPropertySupported(string propertyName)
		{
			if (propertyName == "WizardPropertyOptionWarnings")
				return false;
			return base.IsPropertySupported(propertyName);
		}

        public override string GetSchemaLabelText()
        {
            return MsSqlSR.SchemaExportConnectionPage_lbDatabase_Text;
        }

		protected override void InitializeOptions(IOptionGroup optionGroup)
		{
			base.InitializeOptions(optionGroup);
			((SqlSchemaExportOptionGroup)optionGroup).ServerInformation =
				this.ConnectionSupport == null ? null : this.ConnectionSupport.ServerInformation;
		}
		
		public override void SaveAsCommandLine()
		{
			var dlg = new CmdSettingsEditorForm(Container, 1306, UISR.GenerateScripts);

			// The name without the timestamp, which the command line adds at the time of its run; with
			// no FileNameEnd ".sql" is appended, for example "C:\out\db" becomes "C:\out\db.sql".
			string outputFile = System.IO.Path.Combine(this.GetOutputDirectory(), this.FileName) + (string.IsNullOrEmpty(this.FileNameEnd)
				? ".sql"
				: System.IO.Path.GetExtension(this.FileNameEnd));

			// The dialog becomes the parent of the parameters. The database name and project file
			// come from the wizard's current fields.
			SchemaExportCommandLineParameters properties = new SchemaExportCommandLineParameters
			{
				ProviderId = this.Provider, 
				Parent = dlg,
				Connection = ConnectionSupport, 
				DatabaseName = databaseName,
				OutputFile = outputFile,
				ProjectFile = userTemplateName
			};

			var editorBuilder = new SqlSchemaExportCmdEditorBuilder(Container, properties);
			dlg.Initialize(editorBuilder);
			dlg.SetHelpKeyword(DbHelpKeywords.GenerateScripts);
			// The dialog is shown modally and is disposed only after it closes.
			dlg.ShowDialog();
			dlg.Dispose();
		}

		protected override void InitSpecificConstants()
		{
			base.InitSpecificConstants();

			schemaExportSucceededText = MsSqlSR.BackupFinishPage_BackupSuccessMsg;
			schemaExportFailedText = MsSqlSR.BackupFinishPage_BackupFailMsg;
			schemaExportExportingSchemaText = MsSqlSR.ShemaExportWizardDdlExportingSchema;
			selectSchemaToExport = MsSqlSR.SelectSchemaToExport;
			saveDialogFilter = ProviderSR.GenerateScriptProjectDialogFilter;
			nothingToExport = SR.GenerateScriptErrorNothingToGenerate;

			// For a Russian locale, the minimum size grows by 50 in width only; for example (10,
			// 20) becomes (60, 20).
			if (ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName.Equals("ru", StringComparison.InvariantCultureIgnoreCase))
				MinimalSizeCorrection = new Point(MinimalSizeCorrection.X + 50, MinimalSizeCorrection.Y);
		}

		protected override void StartOutputGroup()
		{
			ServiceManager.Output.SetScroll("General", true);
			// Scrolling is turned on before the group opens; the group's start message names the
			// full output file.
			ServiceManager.Output.StartGroup("General", string.Format(SR.GenerateScriptStarted, FullFileName), true);
		}

		protected override void EndOutputGroup(IOutputService output)
		{
			output.EndGroup("General", SR.GenerateScriptFinished, false);
		}

		protected override void RegisterPages()
		{
			base.RegisterPages();
            
			// Registers six pages with their keys, captions and help keywords; the error page's
			// type comes from ErrorOptionsPageType.
			RegisterPage(typeof(SchemaExportConnectionPage), "PageSchemaConnection",
				SR.GenerateScriptConnectionPage_Caption, SR.GenerateScriptConnectionPage_Description, HelpKeywords.SchemaExportConnectionPage);
			RegisterPage(typeof(SqlObjectsPage), "PageSchemaMode",
				SR.GenerateScriptContentPage_Caption, SR.GenerateScriptContentPage_Description, HelpKeywords.SchemaExportObjectsPage);
            RegisterPage(typeof(DdlOptionsPage), "PageDdlOptions",
                SR.GenerateScriptOptionsPage_Caption, SR.GenerateScriptOptionsPage_Description, HelpKeywords.SchemaExportOptionsPage);            
			RegisterPage(ErrorOptionsPageType, "PageErrorsOptions",
				SR.ErrorOptionsPage_Caption, SR.ErrorOptionsPage_Description, HelpKeywords.SchemaExportErrorsPage);
			RegisterPage(typeof(ProgressPage), "PageProgress",
				SR.GenerateScriptProgressPage_Caption, SR.ProgressPage_Description, HelpKeywords.SchemaExportProgressPage);
			RegisterPage(typeof(SchemaExportFinishPage), "PageFinish", 
					SR.GenerateScriptFinishPage_Caption, DbStringsRes.FinishPage_Description, HelpKeywords.SchemaExportFinishPage);
		}

		protected override void DoExecuteInternal()
		{
			// Clears any error message from an earlier run before the new run begins.
			errorMessage = null;

			SchemaExportTemplate templ = new SchemaExportTemplate();
			FillSchemaExportTemplate(templ, true);
			SchemaExport.SchemaExportTemplate = templ;
			SchemaExport.ConnectionSupport = ConnectionSupport;
			// As in SchemaExportWizard: the export asks before it replaces an existing script.
			SchemaExport.SetOutputFileCallback(UpdateLogFileName);

			// The output window is brought forward only when the wizard runs modally.
			if (IsModal)
				ServiceManager.Output.Window.Activate();

			StartOutputGroup();

			// The read-only attribute is cleared from the target file before the export writes to
			// it.
			FileUtils.ClearReadOnlyAttribute(FullFileName);

			// Handlers are attached before Start is called. When the error mode is Continue,
			// ignoreAll is set so that errors do not stop the run.
			Subscribe(true);
			ignoreAll = (ErrorHandlingMode) templ.Options.GetValue("ErrorHandlingMode") == ErrorHandlingMode.Continue;
			SchemaExport.Start(false);
		}

		protected override bool CheckConnection()
		{
			bool ret = base.CheckConnection();
			// The version test runs only when the base check passed. A server version number of
			// 8000000 is rejected with an error message, while 9000000 passes.
			if (ret && (ConnectionSupport.ServerInformation.ServerVersionNumber < 9000000))
			{
				ServiceManager.Messages.ShowError(Window, MsSqlSR.SchemaExport_ServerNotSupported);
				ret = false;
			}
			return ret;
		}

	}

	#endregion SqlGenerateScriptWizard
}
