/*
 * Shows the schema export wizard's final page, with a log link and a checkbox linked to the
 * wizard's unsaved-template flag. On each load the page places its hidden label and checkbox into
 * the base layout. It also points the log path at the export's output folder and copies the flag
 * into the checkbox. Ticking the checkbox writes the flag back to the wizard, and the wizard's
 * TemplateSaved event clears it, so page and wizard stay in step.
 */
#region Using directives

using System;
using Devart.Shell.Wizards;
using DevExpress.XtraEditors;
using Devart.Shell;
using Devart.Shell.Common.Utils;

#endregion
namespace Devart.DbForge.SchemaExport
{
    public class SchemaExportFinishPage : FinishPage
    {
        #region Fields
        protected LabelControl lbTemplateText;
        private CheckEdit chkOpenTemplate;
        private SchemaExportWizard schemaExportWizard;

        #endregion Fields

        //-----------------------------------------------------------------------
        #region Constructors
        
        public SchemaExportFinishPage(IWizard wizard) : base(wizard)
        {
            InitializeComponent();

            // The cast throws if the page is hosted by any other wizard type, and every later
            // member relies on this field.
            this.schemaExportWizard = (SchemaExportWizard)wizard;
            chkOpenTemplate.Text = (string)wizard.GetProperty("WizardPropertySaveProjectText");
            lbTemplateText.Text = (string)wizard.GetProperty("WizardPropertyTemplateLabelText");

            // Without this feature the label and checkbox are disabled, and the page never
            // subscribes to TemplateSaved.
            if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
            {
                this.schemaExportWizard.TemplateSaved += schemaExportWizard_TemplateSaved;
            }
            else
            {
                this.lbTemplateText.Enabled = false;
                this.chkOpenTemplate.Enabled = false;
            }
        }

        #endregion Constructors

        //-----------------------------------------------------------------------
        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the wizard so that a later TemplateSaved cannot reach a disposed
                // checkbox. Removing a handler that was never added does nothing in C#.
                this.schemaExportWizard.TemplateSaved -= schemaExportWizard_TemplateSaved;
            }
            base.Dispose(disposing);
        }

        protected override void LoadStateInternal(bool reload)
        {
            base.LoadStateInternal(reload);

            // Both controls are created invisible in InitializeComponent and become visible only
            // here, once they are placed in column 1, rows 25 and 26, of the base layout.
            this.chkOpenTemplate.Visible = true;
            this.lbTemplateText.Visible = true;
            this.tlPageLayout.Controls.Add(lbTemplateText, 1, 25);
            this.tlPageLayout.Controls.Add(chkOpenTemplate, 1, 26);

            IOptionGroup optionGroup = (IOptionGroup)Wizard.GetProperty("OptionGroup");
            // Both values are unboxed by direct cast, so the option group must hold a string and a
            // bool under these keys. A relative log name is resolved against the output folder, as
            // the export resolves it.
            this.LogFilePath = FileUtils.EvaluateAbsolutePath(Environment.ExpandEnvironmentVariables(schemaExportWizard.GetOutputDirectory()), (string)optionGroup.GetValue("LogFileName"));
            this.OpenLogFileButtonEnabled = (bool)optionGroup.GetValue("WriteLog");

            // This assignment raises CheckedChanged, and only the handler's IsLoading check keeps
            // the value from being written straight back to the wizard.
            this.chkOpenTemplate.Checked = schemaExportWizard.GetTemplateUnsaved();
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.lbTemplateText = new DevExpress.XtraEditors.LabelControl();
            this.chkOpenTemplate = new DevExpress.XtraEditors.CheckEdit();
            this.SuspendLayout();
            // 
            // lbTemplateText
            // 
            this.lbTemplateText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lbTemplateText.Name = "lbTemplateText";
            this.lbTemplateText.TabIndex = 25;
            this.lbTemplateText.Visible = false;
            // 
            // chkOpenTemplate
            // 
            this.chkOpenTemplate.Name = "chkOpenTemplate";
            this.chkOpenTemplate.Properties.AutoWidth = true;
            this.chkOpenTemplate.Margin = new System.Windows.Forms.Padding(16, 3, 3, 3);
            this.chkOpenTemplate.TabIndex = 26;
            this.chkOpenTemplate.Visible = false;
            this.chkOpenTemplate.CheckedChanged += new System.EventHandler(this.WizardEventTriggerCheckStateChange);
            // 
            // SchemaExportFinishPage
            // 
            this.Name = "SchemaExportFinishPage";
            this.ResumeLayout(false);
        }

        private void WizardEventTriggerCheckStateChange(object sender, EventArgs e)
        {
            // The flag is written only for user changes and only when the templates feature is
            // available.
            if (!IsLoading && ServiceManager.Features.IsAvailable("SchemaExportTemplates"))
            {
                this.schemaExportWizard.SetTemplateUnsaved(this.chkOpenTemplate.Checked);
            }
        }

        private void schemaExportWizard_TemplateSaved(object sender, EventArgs e)
        {
            // Clearing the box also raises CheckedChanged, which, outside loading, stores false in
            // the wizard too.
            this.chkOpenTemplate.Checked = false;
        }

        #endregion
    }
}
