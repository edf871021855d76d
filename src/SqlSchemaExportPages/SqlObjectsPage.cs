/*
 * Object-selection page of the SQL Server generate-script wizard. The constructor sets the warning
 * label text, makes schema-scoped objects show schema-qualified names, and subscribes to the
 * visual style service. OnInit hooks StyleChanged and applies the current style at once, OnRelease
 * unhooks it, and Dispose ends the subscription. On each load, the warning shows unless the server
 * reports IsSqlAzure.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.SqlServer;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.SqlServer;
using Devart.DbForge.Wizards;
using Devart.Shell;

namespace SqlSchemaExportPages
{
	#region SqlObjectsPage

	class SqlObjectsPage : Devart.DbForge.SchemaExport.SchemaExportObjectsPage
	{
		private IDisposable styleSubscription;

		public SqlObjectsPage(IWizard wizard)
			: base(wizard)
		{
			SetupComponent();
			LocalizeComponent();
			
            GenericOptions options = new GenericOptions(new System.Collections.Generic.KeyValuePair<string, object>("QuoteObjectNames", true));
            // Objects that IsSchemaObject accepts are listed by their schema-qualified name with
            // QuoteObjectNames on; all others use the plain Name. The options object is built once
            // and captured by the lambda.
            objectSelectControl.GetObjectNameFunc = dbObject => SqlDbObjectUtils.IsSchemaObject(dbObject.ObjectType) ? ((DbObject)dbObject).GetNameWithSchema(options) : dbObject.Name;
			styleSubscription = ServiceManager.DoWhenServiceCreated<IVisualStyleService>(OnInit, OnRelease);
		}

		protected override void LoadStateInternal(bool reload)
		{
			base.LoadStateInternal(reload);

			ShowWarning(!(bool)((DbForgeWizard)Wizard).ConnectionSupport.ServerInformation.GetProperty("IsSqlAzure", new object[0]));
		}

		private void SetupComponent()
		{
			SuspendLayout();

			// LocalizeComponent, which the constructor calls right after, replaces this text with
			// the resource string.
			this.lbWarning.Text = "Using the following object types in the script is limited: asymmetric key, symmetric key, certificate.";

			// SqlSchemaExportObjectsPage
			this.Name = "SqlSchemaExportObjectsPage";
			ResumeLayout();
		}

		private void LocalizeComponent()
		{
			lbWarning.Text = SqlSchemaExportRes.SqlSchemaExportObjectsPage_lbWarning_Text;
		}
		
		private void visualStyleService_StyleChanged(object sender, EventArgs e)
		{
			IVisualStyleService visualStyleService = (IVisualStyleService)sender;

			// A dark style forces black text. Any other style takes the WarningText skin color.
			if (visualStyleService.IsDark)
			{
				this.lbWarning.ForeColor = Color.Black;
				return;
			}
			this.lbWarning.ForeColor = visualStyleService.GetColor(SkinColors.WarningText);
		}

		protected override void Dispose(bool disposing)
		{
			// The style subscription is ended before the base control disposes.
			styleSubscription.TryDispose();
			base.Dispose(disposing);
		}

		private void OnInit(IVisualStyleService visualStyleService)
		{
			visualStyleService.StyleChanged += visualStyleService_StyleChanged;
			visualStyleService_StyleChanged(visualStyleService, EventArgs.Empty);
		}

		private void OnRelease(IVisualStyleService visualStyleService)
		{
			visualStyleService.StyleChanged -= visualStyleService_StyleChanged;
		}
	}
	#endregion SqlObjectsPage
}
