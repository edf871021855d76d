/*
 * Builds a wizard page where the user picks how errors are handled (prompt, continue or abort) and
 * whether a report is logged, and where to. The page's state round-trips through the wizard's
 * "OptionGroup" property. SaveState writes the WriteLog, ErrorHandlingMode and LogFileName keys
 * through SaveOptions. LoadStateInternal reads them back through LoadOptions only on reload,
 * turning the stored log name into a full path. The checkbox handler keeps the path controls'
 * enabled state in step with logging, and the browse button remembers its last folder between
 * uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Devart.Shell.Wizards;
using System.IO;
using DevExpress.XtraEditors;

namespace Devart.DbForge.Wizards
{
    public class ErrorOptionsPage : WizardPage
    {
        private TableLayoutPanel tlpLayout;
        private CheckEdit rbErrorPromt;
        private CheckEdit rbErrorIgnore;
        private CheckEdit rbErrorAbort;
        private CheckEdit chkWriteLog;
        private LabelControl lbLogFile;
        private TextEdit edLogFile;
        private SimpleButton btBrowse;
        private LabelControl lbErrorsHandling;
        private LabelControl lbLogSettings;

        /// <summary>
        /// Folder of the last file accepted in the save dialog; it stays null until the first OK
        /// and is the dialog's fallback start folder.
        /// </summary>
        private string _lastBrowseFolder = null;

        public ErrorOptionsPage(IWizard wizard)
            : base(wizard)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the resource strings replace the literal texts
            // set there.
            InitText();

            // Under Russian UI the text box is shifted to fit the longer translated label.
            if (string.Compare(ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName, "ru", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                this.edLogFile.Location = new Point(57, 2);
            }

            if (ServiceManager.IsServiceLoaded<IShell>() && Wizard.IsPropertySupported("OptionGroup"))
            {
                // Only when the shell is running and the wizard has an option group; otherwise the
                // path field stays empty until LoadOptions.
                this.edLogFile.Text = Path.Combine(RegUtils.GetApplicationDocumentsDirectory(true), (string)((IOptionGroup)Wizard.GetProperty("OptionGroup")).GetValue("LogFileName"));
            }

            // Called once by hand so the log-file controls start enabled or disabled to match the
            // checkbox before any user change.
            this.chkWriteLog_CheckedChanged(this.chkWriteLog, EventArgs.Empty);
        }

        #region Public/Protected methods

        protected ErrorHandlingMode ErrorHandling
        {
            get
            {
                // Exactly one radio is checked because all share RadioGroupIndex 0; none checked
                // falls through to Abort.
                if (this.rbErrorPromt.Checked)
                    return ErrorHandlingMode.Prompt;
                else if (this.rbErrorIgnore.Checked)
                    return ErrorHandlingMode.Continue;
                else
                    return ErrorHandlingMode.Abort;
            }
            set
            {
                // Any value other than Prompt or Continue checks Abort, so reading the property
                // back can differ from an unknown value that was set.
                if (value == ErrorHandlingMode.Prompt)
                    this.rbErrorPromt.Checked = true;
                else if (value == ErrorHandlingMode.Continue)
                    this.rbErrorIgnore.Checked = true;
                else
                    this.rbErrorAbort.Checked = true;
            }
        }

        protected bool IsWriteLogToFile
        {
            get
            {
                return this.chkWriteLog.Checked;
            }
            set
            {
                this.chkWriteLog.Checked = value;
            }
        }

        protected string LogFilePath
        {
            get
            {
                return this.edLogFile.Text;
            }
            set
            {
                this.edLogFile.Text = value;
            }
        }

        /// <summary>
        /// Base state is saved first, then the current control values are written into the wizard's
        /// option group.
        /// </summary>
        public override void SaveState()
        {
            base.SaveState();
            SaveOptions();
        }

        protected override void LoadStateInternal(bool reload)
        {
            base.LoadStateInternal(reload);

            // With reload false the option group is not read and the controls keep their current
            // values.
            if (reload)
            {
                LoadOptions();
            }
        }

        protected virtual void SaveOptions()
        {
            // Requires the wizard to supply an IOptionGroup under "OptionGroup"; the cast fails
            // otherwise.
            IOptionGroup optionGroup = (IOptionGroup)Wizard.GetProperty("OptionGroup");

            optionGroup.SetValue("WriteLog", this.chkWriteLog.Checked);
            optionGroup.SetValue("ErrorHandlingMode", this.ErrorHandling);
            // Stored as typed: the export resolves a relative name against the output folder.
            optionGroup.SetValue("LogFileName", this.edLogFile.Text);
        }

        protected virtual void LoadOptions()
        {
            IOptionGroup optionGroup = (IOptionGroup)Wizard.GetProperty("OptionGroup");

            // The stored value must be a boolean; when Checked changes, CheckedChanged fires and
            // the path controls follow it.
            chkWriteLog.Checked = (bool)optionGroup.GetValue("WriteLog");

            string logFileName = (string)optionGroup.GetValue("LogFileName");
            // Starts empty, so a GetDirectoryName failure leaves the name counted as
            // directory-less.
            string directory = string.Empty;

            try
            {
                // GetDirectoryName throws on illegal path characters; the error is traced and the
                // name is then treated as having no directory.
                directory = Path.GetDirectoryName(logFileName);
            }
            catch (Exception ex)
            {
                Tracer.WriteException(ex);
            }

            // A bare file name gets the wizard's default directory, e.g. "export.log" becomes
            // DefaultDirectory + "\export.log".
            if (string.IsNullOrEmpty(directory) && Wizard.IsPropertySupported("DefaultDirectory"))
            {
                directory = (string)Wizard.GetProperty("DefaultDirectory");
                try
                {
                    // If Combine throws, logFileName stays bare and is resolved against the
                    // documents directory below.
                    logFileName = Path.Combine(directory, logFileName);
                }
                catch (Exception ex)
                {
                    Tracer.WriteException(ex);
                }
            }

            // A null or empty stored name leaves the text box as it was, for example with the path
            // the constructor filled in.
            if (!string.IsNullOrEmpty(logFileName))
            {
                // Names still relative after that are resolved against the application documents
                // directory.
                if (Path.IsPathRooted(logFileName))
                {
                    this.edLogFile.Text = logFileName;
                }
                else
                {
                    // For example, "logs\export.log" keeps its "logs" directory and so skips the
                    // DefaultDirectory step; still relative here, it becomes the documents
                    // directory plus "logs\export.log".
                    this.edLogFile.Text = Path.Combine(RegUtils.GetApplicationDocumentsDirectory(true), logFileName);
                }
            }

            // ErrorHandling is restored last; any stored value other than Prompt or Continue
            // selects Abort.
            ErrorHandling = (ErrorHandlingMode)optionGroup.GetValue("ErrorHandlingMode");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lays out eight rows and three columns. Rows 0 to 5 span all columns, and row 6 holds the
        /// label, the path box and the browse button. The 100% middle column lets the path box
        /// stretch, and the last 100% row takes the spare height so the content stays at the top.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpLayout = new System.Windows.Forms.TableLayoutPanel();
            this.rbErrorPromt = new CheckEdit();
            this.rbErrorIgnore = new CheckEdit();
            this.rbErrorAbort = new CheckEdit();
            this.chkWriteLog = new CheckEdit();
            this.lbLogFile = new LabelControl();
            this.edLogFile = new TextEdit();
            this.btBrowse = new SimpleButton();
            this.lbErrorsHandling = new LabelControl();
            this.lbLogSettings = new LabelControl();
            this.tlpLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpLayout
            // 
            this.tlpLayout.Name = "tlpLayout";
            this.tlpLayout.Padding = new System.Windows.Forms.Padding(8);
            this.tlpLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLayout.ColumnCount = 3;
            this.tlpLayout.RowCount = 8;
            this.tlpLayout.Controls.Add(this.lbErrorsHandling, 0, 0);
            this.tlpLayout.SetColumnSpan(this.lbErrorsHandling, 3);
            this.tlpLayout.Controls.Add(this.rbErrorPromt, 0, 1);
            this.tlpLayout.SetColumnSpan(this.rbErrorPromt, 3);
            this.tlpLayout.Controls.Add(this.rbErrorIgnore, 0, 2);
            this.tlpLayout.SetColumnSpan(this.rbErrorIgnore, 3);
            this.tlpLayout.Controls.Add(this.rbErrorAbort, 0, 3);
            this.tlpLayout.SetColumnSpan(this.rbErrorAbort, 3);
            this.tlpLayout.Controls.Add(this.lbLogSettings, 0, 4);
            this.tlpLayout.SetColumnSpan(this.lbLogSettings, 3);
            this.tlpLayout.Controls.Add(this.chkWriteLog, 0, 5);
            this.tlpLayout.SetColumnSpan(this.chkWriteLog, 3);
            this.tlpLayout.Controls.Add(this.lbLogFile, 0, 6);
            this.tlpLayout.Controls.Add(this.edLogFile, 1, 6);
            this.tlpLayout.Controls.Add(this.btBrowse, 2, 6);

            this.tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.tlpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tlpLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // 
            // rbErrorPromt
            // 
            this.rbErrorPromt.Properties.AutoWidth = true;
            this.rbErrorPromt.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbErrorPromt.Properties.RadioGroupIndex = 0;
            this.rbErrorPromt.Margin = new System.Windows.Forms.Padding(16, 0, 0, 8);
            this.rbErrorPromt.Name = "rbErrorPromt";
            this.rbErrorPromt.TabIndex = 0;
            this.rbErrorPromt.TabStop = true;
            this.rbErrorPromt.Text = "&Prompt a user for an action";
            // 
            // rbErrorIgnore
            // 
            this.rbErrorIgnore.Properties.AutoWidth = true;
            this.rbErrorIgnore.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbErrorIgnore.Properties.RadioGroupIndex = 0;
            this.rbErrorIgnore.Margin = new System.Windows.Forms.Padding(16, 0, 0, 8);
            this.rbErrorIgnore.Name = "rbErrorIgnore";
            this.rbErrorIgnore.TabIndex = 1;
            this.rbErrorIgnore.TabStop = true;
            this.rbErrorIgnore.Text = "&Ignore all errors";
            // 
            // rbErrorAbort
            // 
            this.rbErrorAbort.Properties.AutoWidth = true;
            this.rbErrorAbort.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbErrorAbort.Properties.RadioGroupIndex = 0;
            this.rbErrorAbort.Margin = new System.Windows.Forms.Padding(16, 0, 0, 8);
            this.rbErrorAbort.Name = "rbErrorAbort";
            this.rbErrorAbort.TabIndex = 2;
            this.rbErrorAbort.TabStop = true;
            this.rbErrorAbort.Text = "&Abort at the first error";
            // 
            // chkWriteLog
            // 
            this.chkWriteLog.Properties.AutoWidth = true;
            this.chkWriteLog.Margin = new System.Windows.Forms.Padding(16, 0, 0, 8);
            this.chkWriteLog.Name = "chkWriteLog";
            this.chkWriteLog.TabIndex = 3;
            this.chkWriteLog.CheckedChanged += new EventHandler(this.chkWriteLog_CheckedChanged);
            this.chkWriteLog.Text = "&Write a report to a log file";
            // 
            // lbLogFile
            // 
            this.lbLogFile.Anchor = AnchorStyles.Left;
            this.lbLogFile.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lbLogFile.Margin = new Padding(32, 0, 4, 8);
            this.lbLogFile.Name = "lbLogFile";
            this.lbLogFile.TabIndex = 4;
            this.lbLogFile.Text = "&Log file:";
            // 
            // edLogFile
            // 
            this.edLogFile.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.edLogFile.Margin = new Padding(0, 0, 0, 8);
            this.edLogFile.Name = "edLogFile";
            this.edLogFile.Size = new Size(280, 20);
            this.edLogFile.TabIndex = 5;
            // 
            // btBrowse
            // 
            this.btBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.btBrowse.Margin = new Padding(4, 0, 0, 8);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new Size(25, 23);
            this.btBrowse.TabIndex = 6;
            this.btBrowse.Click += new EventHandler(this.btBrowse_Click);
            this.btBrowse.Text = "...";
            // 
            // lbErrorsHandling
            // 
            this.lbErrorsHandling.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lbErrorsHandling.Margin = new Padding(0, 0, 0, 8);
            this.lbErrorsHandling.Size = new Size(470, 14);
            this.lbErrorsHandling.AutoSizeMode = LabelAutoSizeMode.None;
            this.lbErrorsHandling.Name = "lbErrorsHandling";
            this.lbErrorsHandling.TabIndex = 8;
            this.lbErrorsHandling.Text = "Errors handling";
            this.lbErrorsHandling.LineVisible = true;
            // 
            // lbLogSettings
            // 
            this.lbLogSettings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lbLogSettings.Margin = new Padding(0, 0, 0, 8);
            this.lbLogSettings.Size = new Size(470, 14);
            this.lbLogSettings.Name = "lbLogSettings";
            this.lbLogSettings.AutoSizeMode = LabelAutoSizeMode.None;
            this.lbLogSettings.TabIndex = 10;
            this.lbLogSettings.Text = "Log settings";
            this.lbLogSettings.LineVisible = true;

            this.Controls.Add(this.tlpLayout);
            this.tlpLayout.ResumeLayout(false);
            this.tlpLayout.PerformLayout();

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void InitText()
        {
            this.rbErrorPromt.Text = ProviderRes.ErrorOptionsPage_rbErrorPromt_Text;
            this.rbErrorIgnore.Text = ProviderRes.ErrorOptionsPage_rbErrorIgnore_Text;
            this.rbErrorAbort.Text = ProviderRes.ErrorOptionsPage_rbErrorAbort_Text;
            this.chkWriteLog.Text = ProviderRes.ErrorOptionsPage_chkWriteLog_Text;
            this.lbLogFile.Text = ProviderRes.ErrorOptionsPage_lbLogFile_Text;
            this.btBrowse.Text = ProviderRes.ErrorOptionsPage_btBrowse_Text;
            this.lbErrorsHandling.Text = ProviderRes.ErrorOptionsPage_lbErrorsHandling_Text;
            this.lbLogSettings.Text = ProviderRes.ErrorOptionsPage_lbLogSettings_Text;
        }

        /// <summary>
        /// Also called directly from the constructor to set the starting enabled state.
        /// </summary>
        private void chkWriteLog_CheckedChanged(object sender, EventArgs e)
        {
            // The path box, browse button and label follow the checkbox so a path is edited only
            // when logging is on.
            this.edLogFile.Enabled = this.btBrowse.Enabled = this.lbLogFile.Enabled = this.chkWriteLog.Checked;
        }

        private void btBrowse_Click(object sender, EventArgs e)
        {
            string directory, fileName;

            // Splits the typed path into folder and file name to seed the dialog.
            FileUtils.DecomposePath(this.edLogFile.Text, out directory, out fileName);

            SaveFileDialog dialog = new SaveFileDialog();

            // The typed folder is used only when it exists and differs from the last browsed one;
            // otherwise the dialog reopens where the last browse ended, which may be null on first
            // use.
            if (_lastBrowseFolder != directory && Directory.Exists(directory))
            {
                dialog.InitialDirectory = directory;
            }
            else
            {
                dialog.InitialDirectory = _lastBrowseFolder;
            }

            // Prefills the typed file name so accepting the dialog unchanged keeps it.
            dialog.FileName = fileName;
            dialog.Filter = Devart.Shell.GlossaryRes.LogFileFilter;
            dialog.FilterIndex = 0;
            // No overwrite prompt, since the log may be appended to an existing file rather than
            // replaced.
            dialog.OverwritePrompt = false;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.edLogFile.Text = dialog.FileName;
                // A cancelled dialog leaves both the text box and the remembered folder unchanged.
                _lastBrowseFolder = Path.GetDirectoryName(dialog.FileName);
            }
            dialog.Dispose();
        }
        #endregion
    }
}
