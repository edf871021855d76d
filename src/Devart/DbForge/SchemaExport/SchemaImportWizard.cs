/*
 * Runs schema import as a script-execution wizard. The constructor fixes the captions, the action
 * text and the header image, and turns retry off. Validation is followed by pinging the connection
 * if it is open, or opening it if not. InitProgressMessage builds the header, start and progress
 * strings from the connection and database names, and OutputMessage then writes the start line to
 * the General output pane.
 */
using System;
using System.Windows.Forms;

using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Interfaces;

using Devart.DbForge.Interfaces;
using Devart.DbForge.DbObjects;
using Devart.DbForge.UI;
using Devart.DbForge.UI.CustomControls;
using System.Drawing;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SchemaExport
{
	public abstract class SchemaImportWizard : ExecuteScriptWizard
	{
		protected string restoreBeginDatabase;
		private System.Drawing.Icon icon;

		protected SchemaImportWizard() : base()
		{
			HeaderImageId = 1305;
			Name = "SchemaImportWizard";
			Caption = SR.SchemaImportWizardCaption;
			actionText = SR.RestoreWizard_StartText;
			allowRetry = false;
			// For the "ru" locale the minimum size grows by 100 in width only. The comparison
			// ignores case, so "RU" also matches.
			if (string.Compare(ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName, "ru", StringComparison.InvariantCultureIgnoreCase) == 0)
				MinimalSizeCorrection = new Point(100, 0);
		}

		protected override string ExecutionSucceededText
		{
			get { return SR.RestoreFinishPage_RestoreSuccessMsg; }
		}

		protected override string ExecutionFailedText
		{
			get { return SR.RestoreFinishPage_RestoreFailMsg; }
		}

		protected override string ExecutionAbortPartText
		{
			get { return ProviderSR.SchemaImportAbortPart; }
		}

		protected override System.Drawing.Icon Icon
		{
			get
			{
				// The resource icon is fetched on first access and cached in the field, so later
				// reads return the same instance.
				if (icon == null)
					icon = Resources.Resources.RestoreDataIcon;
				return icon;
			}
		}

		protected override bool InitDatabase
		{
			get { return true; }
		}

		protected override Shell.UISequenceSteps GetUISequenceStep(string pageId)
		{
			if (pageId == "PageSchemaConnection")
				return Shell.UISequenceSteps.ProcessScale;
			return base.GetUISequenceStep(pageId);
		}

		protected override bool IsWizardValid()
		{
			// Base validation must pass before the connection is touched. Any exception from Ping
			// or Open is not caught here and leaves this method instead of returning false.
			if (!base.IsWizardValid())
				return false;
			if (ConnectionSupport.IsOpen)
				ConnectionSupport.Ping();
			else
				ConnectionSupport.Open();
			return true;
		}

		protected override string OutputDoneMessage
		{
			get { return ProviderSR.ExecutionFinished; }
		}

		protected override void InitProgressMessage()
		{
			base.InitProgressMessage();
			restoreBeginHeader = string.Format(SR.SchemaImportOutput, ConnectionSupport.DataConnection.Name);
			restoreBeginDatabase = string.Format(SR.SchemaImportBegin, DatabaseName);
			// "{0}" is passed as a format argument, so the result keeps a literal {0} slot for
			// formatting again later. For example, a template of "Importing {0}: {1}" with
			// database Sales gives "Importing Sales: {0}".
			progressMessage = string.Format(SR.SchemaImportProgressMessage, DatabaseName, "{0}");
		}

		protected override void OutputMessage(bool start)
		{
			// Base output runs first, so on start the per-database line follows whatever the base
			// writes.
			base.OutputMessage(start);
			if (start)
				ServiceManager.Output.OutputString("General", restoreBeginDatabase, false);
		}
	}
}
