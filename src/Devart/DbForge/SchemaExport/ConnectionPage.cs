/*
 * An abstract wizard page where the user picks a data connection, a database and an output file,
 * and optionally a file encoding. The constructor builds the controls and binds the connection
 * combo to the wizard's provider and the database combo to a presenter resolved for that provider.
 * On reload, LoadStateInternal fills the connections, the encodings and the file name, then
 * InitConnection selects the wizard's connection, or the provider's default, and a database.
 * SaveState writes the chosen connection, database and encoding back through abstract properties
 * that subclasses implement. Event handlers keep the database combo bound to the wizard's current
 * connection support and refresh the wizard buttons as the file name or connection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Devart.DbForge.Controls;
using Devart.DbForge.UI.Interfaces;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Devart.Shell.Wizards;

namespace Devart.DbForge.SchemaExport
{
    /// <summary>
    /// Subclasses supply storage for the names and the encoding, plus the file dialog; overriding
    /// CustomDatabases or UseEncodings turns on the optional database list and the encoding
    /// selector.
    /// </summary>
    public abstract class ConnectionPage : WizardPage
    {
        private System.ComponentModel.Container components = null;
        protected TableLayoutPanel tlpConnectionDatabasePanel;
        private TableLayoutPanel tlpFileEncodingPanel;
        private ConnectionComboBox cbConnection;
        private DatabaseComboBox cbDatabase;
        protected TableLayoutPanel tlpSelectFilePanel;
        protected ButtonEdit edFileName;
        protected LabelControl lbConnection;
        protected LabelControl lbDatabase;
        protected LabelControl lbFileName;
        protected LabelControl lbFileEncoding;
        protected ComboBoxEdit cbFileEncoding;
        /// <summary>
        /// Folder from the last accepted browse; OnBrowse opens the dialog here unless the typed
        /// path points to a different folder that exists.
        /// </summary>
        protected string initialDirectory;

        private DbForgeWizard wizard;
        /// <summary>
        /// Filled only by InitFileEncodings, in the same order as the cbFileEncoding items, so a
        /// combo index can be used directly as a list index; null until then.
        /// </summary>
        private List<EncodingInfo> systemEncodings;

        protected ConnectionPage(IWizard wizard)
            : base(wizard)
        {
            InitializeComponent();
            InitializeDescriptions();

            ActiveControl = edFileName;

            this.wizard = (DbForgeWizard)Wizard;

            cbConnection.Provider = this.wizard.Provider;

            cbDatabase.Presenter = ServiceManager.GetContainer(this.wizard.Provider).Resolve<IDatabaseComboBoxPresenter>();

            // CustomDatabases is read in the base constructor, so an override runs before the
            // subclass constructor body has run.
            if (CustomDatabases)
                cbDatabase.ObjectsGetter = GetCustomDatabases;

            // Runs after InitializeDescriptions, so the wizard's value replaces the resource text
            // for the database label.
            if (wizard.IsPropertySupported("Database"))
                lbDatabase.Text = (string)wizard.GetProperty("Database");

 			// Subclasses can clear this after construction to stop InitConnection from choosing a
 			// database.
 			InitDatabase = true;
        }
     
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the getter under the same condition the constructor used to attach it.
                if (cbDatabase != null && CustomDatabases)
                    cbDatabase.ObjectsGetter = null;

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Properties

        protected abstract string DatabaseName { get; set; }

        protected abstract string ConnectionName { get; set; }

        protected abstract Encoding FileEncoding { get; set; }

        protected abstract FileDialog FileDialog { get; }

        private bool init_db = false;
        public bool InitDatabase
        {
            [DebuggerStepThrough]
            get { return init_db; }
            [DebuggerStepThrough]
            set { init_db = value; }
        }

        protected virtual bool CustomDatabases
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        protected virtual bool UseEncodings
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        /// <summary>
        /// Needs a non-empty file name and a connection index above 0, so the combo's first item
        /// never counts as a choice.
        /// </summary>
        protected override bool CanContinue
        {
            [DebuggerStepThrough]
            get
            {
                return !string.IsNullOrEmpty(edFileName.Text) &&
                       (cbConnection.SelectedIndex > 0);
            }
        }

        protected ComboBoxEdit ConnectionControl { [DebuggerStepThrough] get { return cbConnection; } }
        protected DatabaseComboBox DatabaseControl { [DebuggerStepThrough] get { return cbDatabase; } }
        private IDataConnectionService _dataConnectionService;
        /// <summary>
        /// Resolved on first access and cached afterwards.
        /// </summary>
        private IDataConnectionService DataConnectionService { get { return _dataConnectionService ?? (_dataConnectionService = ServiceManager.GetService<IDataConnectionService>()); } }

        /// <summary>
        /// Used as the database combo's item source only when CustomDatabases is true; the base
        /// version returns null.
        /// </summary>
        protected virtual ICollection GetCustomDatabases(bool force)
        {
            return null;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// A call with reload false runs only the base logic; otherwise the database combo is
        /// disabled before any connection is bound to it.
        /// </summary>
        protected override void LoadStateInternal(bool reload)
        {
            base.LoadStateInternal(reload);

            if (reload == false)
                return;

            cbDatabase.Enabled = false;

            this.cbConnection.InitializeConnections();

            if (UseEncodings)
            {
                lbFileEncoding.Visible = true;
                cbFileEncoding.Visible = true;

                this.InitFileEncodings();
            }
            // The page assumes its wizard is also a SchemaWizard and takes the starting file name
            // from it.
            this.edFileName.Text = ((SchemaWizard) this.Wizard).FileName;
            InitConnection(this.wizard.ConnectionSupport);
        }

        public override void SaveState()
        {
            base.SaveState();

            ConnectionName = this.cbConnection.Text;
            DatabaseName = this.cbDatabase.Text;

            // Maps the selected row back to a code page through systemEncodings, which relies on
            // both lists sharing one order.
            if (UseEncodings)
            {
                EncodingInfo encodingInfo = systemEncodings[cbFileEncoding.SelectedIndex];
                this.FileEncoding = Encoding.GetEncoding(encodingInfo.CodePage);
            }
        }

        /// <summary>
        /// Reads the database of the wizard's current connection support, or gives an empty string
        /// when there is none.
        /// </summary>
        protected string GetConnectionDatabase()
        {
            IDataConnectionSupport ds = ((DbForgeWizard)Wizard).ConnectionSupport;
            if (ds != null)
                return ds.Database;

            return string.Empty;
        }

        protected virtual void UpdateFileInfo(string fileName)
        {
            if (UseEncodings)
                SetEncoding(FileUtils.GetFileEncoding(fileName));
        }

        /// <summary>
        /// A linear search by code page in which the first match wins; a null encoding or no match
        /// leaves the current selection as it is. For a list with code pages 1200, 1252 and 65001
        /// and an encoding of 1252, index 1 is selected.
        /// </summary>
        protected void SetEncoding(Encoding encoding)
        {
            for (int i = 0; i < systemEncodings.Count; i++)
            {
                EncodingInfo ei = systemEncodings[i];
                if ((encoding != null) && (ei.CodePage == encoding.CodePage))
                {
                    cbFileEncoding.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Buttons are refreshed on every edit, but the encoding is detected only for files that
        /// already exist, so typing a new path keeps the chosen encoding.
        /// </summary>
        protected virtual void OnFileNameChanged()
        {
            UpdateButtons();

            string fileName = edFileName.Text;
            if (System.IO.File.Exists(fileName))
                UpdateFileInfo(fileName);
        }

        protected virtual DialogResult OnBrowse()
        {
            FileDialog dialog = this.FileDialog;
            string initDir, initFile;
            // Splits the typed path into a folder and a file name to seed the dialog.
            FileUtils.DecomposePath(edFileName.Text, out initDir, out initFile);

            if ((initialDirectory != initDir) && System.IO.Directory.Exists(initDir))
                dialog.InitialDirectory = initDir;
            else
                dialog.InitialDirectory = initialDirectory;

            dialog.FileName = initFile;
            dialog.FilterIndex = 0;
            DialogResult res = dialog.ShowDialog();

            if (res == DialogResult.OK)
            {
                // Setting the text raises TextChanged, which leads into OnFileNameChanged and
                // encoding detection.
                this.edFileName.Text = dialog.FileName;
                initialDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the items and preselects the entry whose code page matches FileEncoding; when
        /// there is no match or FileEncoding is null, index 0 is selected. The loop does not stop
        /// at a match, so if a code page appears twice, the later index wins.
        /// </summary>
        private void InitFileEncodings()
        {
            cbFileEncoding.Properties.Items.Clear();
            systemEncodings = FileUtils.GetSystemEncodings(true);

            int count = systemEncodings.Count;
            int selectedIndex = 0;
            Encoding fileEncoding = FileEncoding;
            for (int i = 0; i < count; i++)
            {
                EncodingInfo ei = systemEncodings[i];
                if ((fileEncoding != null) && (ei.CodePage == fileEncoding.CodePage))
                    selectedIndex = i;

                cbFileEncoding.Properties.Items.Add(string.Format("{0} - Codepage {1}", ei.DisplayName, ei.CodePage));
            }
            cbFileEncoding.SelectedIndex = selectedIndex;
        }

        private void InitializeDescriptions()
        {
            lbConnection.Text = ProviderRes.ConnectionPage_lbConnection_Text;
            lbDatabase.Text = ProviderRes.ConnectionPage_lbDatabase_Text;
            lbFileName.Text = ProviderRes.ConnectionPage_lbFileName_Text;
            lbFileEncoding.Text = ProviderRes.ConnectionPage_lbFileEncoding_Text;
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Reentrancy guard that stops nested selection changes, raised while the handler is
        /// updating state, from repeating the work.
        /// </summary>
        private bool cbConnection_Skip_SelectedIndexChanged;
        
        /// <summary>
        /// Skipped while the page is loading. The finally block clears the guard and refreshes
        /// buttons even if rebinding throws.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbConnection_Skip_SelectedIndexChanged || IsLoading)
                return;

            cbConnection_Skip_SelectedIndexChanged = true;
            try
            {
                this.ConnectionName = this.cbConnection.Text;
                cbDatabase.ConnectionSupport = this.wizard.ConnectionSupport;
            }
            finally
            {
                cbConnection_Skip_SelectedIndexChanged = false;
                UpdateButtons();
            }
        }

        private void edFileName_TextChanged(object sender, EventArgs e)
        {
            OnFileNameChanged();
        }

        /// <summary>
        /// The argument is true while the connection manager opens and false when it closes; on
        /// close, tracking resumes and the database combo is rebound to the wizard's current
        /// connection support.
        /// </summary>
        void DataConnectionManagerShow(object sender, EventArgs<bool> e)
        {
            if (e.Value)
            {
                this.wizard.SuppressConnectionTracking();
            }
            else
            {
                this.wizard.ResumeConnectionTracking();
                cbDatabase.ConnectionSupport = this.wizard.ConnectionSupport;
            }
        }

        /// <summary>
        /// Buttons are refreshed whatever the dialog returned.
        /// </summary>
        private void btnBrowse_Click(object sender, ButtonPressedEventArgs e)
        {
            OnBrowse();
            UpdateButtons();
        }
        #endregion

        /// <summary>
        /// Falls back to the provider's default connection when none is given. A found connection
        /// is pushed to the combo, the wizard and the database combo. With InitDatabase set, a
        /// saved DatabaseName is reselected; otherwise the connection's database (null becomes
        /// empty) is selected and the combo's resulting text is stored back, so a connection on
        /// database A with an empty DatabaseName leaves DatabaseName as A.
        /// </summary>
        private void InitConnection(IDataConnectionSupport connectionSupport)
        {
            if (connectionSupport == null)
            {
                IDataConnection dc = ServiceManager.GetService<IDataConnectionService>().GetDefaultConnection(this.wizard.Provider);
                if (dc != null)
                    connectionSupport = dc.ConnectionSupport;
            }

            if (connectionSupport != null)
            {
                cbConnection.SetValue(connectionSupport.DataConnection);
                wizard.ConnectionSupport = connectionSupport;
                cbDatabase.ConnectionSupport = connectionSupport;
            }

            if (InitDatabase && connectionSupport != null)
            {
                if (string.IsNullOrEmpty(DatabaseName))
                {
                    cbDatabase.SetValue(connectionSupport.Database ?? string.Empty);
                    DatabaseName = cbDatabase.Text;
                }
                else
                    cbDatabase.SetValue(DatabaseName);
                
            }

            UpdateButtons();
        }

        #region Designer support

        /// <summary>
        /// Three top-docked panels at locations 0, 45 and 90 stack connection and database, then
        /// file name, then encoding; the encoding controls start hidden until LoadStateInternal
        /// shows them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpConnectionDatabasePanel = new TableLayoutPanel();
            this.cbDatabase = new DatabaseComboBox();
            this.cbConnection = new ConnectionComboBox();
            this.lbDatabase = new LabelControl();
            this.lbConnection = new LabelControl();
            this.tlpSelectFilePanel = new TableLayoutPanel();
            this.lbFileName = new LabelControl();
            this.edFileName = new ButtonEdit();
            this.tlpFileEncodingPanel = new TableLayoutPanel();
            this.lbFileEncoding = new LabelControl();
            this.cbFileEncoding = new ComboBoxEdit();
            this.tlpConnectionDatabasePanel.SuspendLayout();
            ((ISupportInitialize)(this.cbDatabase)).BeginInit();
            ((ISupportInitialize)(this.cbDatabase.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbConnection)).BeginInit();
            this.tlpSelectFilePanel.SuspendLayout();
            ((ISupportInitialize)(this.edFileName)).BeginInit();
            ((ISupportInitialize)(this.edFileName.Properties)).BeginInit();
            this.tlpFileEncodingPanel.SuspendLayout();
            ((ISupportInitialize)(this.cbFileEncoding)).BeginInit();
            ((ISupportInitialize)(this.cbFileEncoding.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpConnectionDatabasePanel
            // 
            this.tlpConnectionDatabasePanel.AutoSize = true;
            this.tlpConnectionDatabasePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tlpConnectionDatabasePanel.ColumnCount = 2;
            this.tlpConnectionDatabasePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tlpConnectionDatabasePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tlpConnectionDatabasePanel.Controls.Add(this.cbDatabase, 1, 1);
            this.tlpConnectionDatabasePanel.Controls.Add(this.cbConnection, 0, 1);
            this.tlpConnectionDatabasePanel.Controls.Add(this.lbDatabase, 1, 0);
            this.tlpConnectionDatabasePanel.Controls.Add(this.lbConnection, 0, 0);
            this.tlpConnectionDatabasePanel.Dock = DockStyle.Top;
            this.tlpConnectionDatabasePanel.Location = new Point(0, 0);
            this.tlpConnectionDatabasePanel.Name = "tlpConnectionDatabasePanel";
            this.tlpConnectionDatabasePanel.Padding = new Padding(8, 8, 8, 0);
            this.tlpConnectionDatabasePanel.RowCount = 2;
            this.tlpConnectionDatabasePanel.RowStyles.Add(new RowStyle());
            this.tlpConnectionDatabasePanel.RowStyles.Add(new RowStyle());
            this.tlpConnectionDatabasePanel.Size = new Size(488, 45);
            this.tlpConnectionDatabasePanel.TabIndex = 6;
            // 
            // cbDatabase
            // 
            this.cbDatabase.CanBeEmpty = false;
            this.cbDatabase.Dock = DockStyle.Fill;
            this.cbDatabase.ForceRefresh = true;
            this.cbDatabase.Initialized = false;
            this.cbDatabase.Location = new Point(248, 25);
            this.cbDatabase.Margin = new Padding(4, 0, 0, 0);
            this.cbDatabase.Name = "cbDatabase";
            this.cbDatabase.ObjectsGetter = null;
            this.cbDatabase.Properties.ActiveItem = "<Refresh...>";
            this.cbDatabase.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.cbDatabase.Properties.Initialized = false;
            this.cbDatabase.Properties.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem("<Refresh...>", "<Refresh...>", -1),
                new ImageComboBoxItem("<Refresh...>", "<Refresh...>", -1),
                new ImageComboBoxItem("<Refresh...>", "<Refresh...>", -1),
                new ImageComboBoxItem("<Refresh...>", "<Refresh...>", -1)});
            this.cbDatabase.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbDatabase.Size = new Size(232, 20);
            this.cbDatabase.TabIndex = 3;
            // 
            // cbConnection
            // 
            this.cbConnection.CanBeEmpty = false;
            this.cbConnection.Dock = DockStyle.Fill;
            this.cbConnection.EditValue = "";
            this.cbConnection.ForceRefresh = true;
            this.cbConnection.Initialized = false;
            this.cbConnection.Location = new Point(8, 25);
            this.cbConnection.Margin = new Padding(0, 0, 4, 0);
            this.cbConnection.Name = "cbConnection";
            this.cbConnection.ObjectsGetter = null;
            this.cbConnection.Provider = new Guid("00000000-0000-0000-0000-000000000000");
            this.cbConnection.Size = new Size(232, 20);
            this.cbConnection.TabIndex = 1;
            this.cbConnection.ManagerShow += new EventHandler<EventArgs<bool>>(this.DataConnectionManagerShow);
            this.cbConnection.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
            // 
            // lbDatabase
            // 
            this.lbDatabase.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lbDatabase.Location = new Point(250, 8);
            this.lbDatabase.Margin = new Padding(6, 0, 0, 4);
            this.lbDatabase.Name = "lbDatabase";
            this.lbDatabase.Size = new Size(41, 13);
            this.lbDatabase.TabIndex = 2;
            this.lbDatabase.Text = "&Schema:";
            // 
            // lbConnection
            // 
            this.lbConnection.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lbConnection.Location = new Point(10, 8);
            this.lbConnection.Margin = new Padding(2, 0, 0, 0);
            this.lbConnection.Name = "lbConnection";
            this.lbConnection.Size = new Size(58, 13);
            this.lbConnection.TabIndex = 0;
            this.lbConnection.Text = "C&onnection:";
            // 
            // tlpSelectFilePanel
            // 
            this.tlpSelectFilePanel.AutoSize = true;
            this.tlpSelectFilePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tlpSelectFilePanel.ColumnCount = 1;
            this.tlpSelectFilePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpSelectFilePanel.Controls.Add(this.lbFileName, 0, 0);
            this.tlpSelectFilePanel.Controls.Add(this.edFileName, 0, 1);
            this.tlpSelectFilePanel.Dock = DockStyle.Top;
            this.tlpSelectFilePanel.Location = new Point(0, 45);
            this.tlpSelectFilePanel.Name = "tlpSelectFilePanel";
            this.tlpSelectFilePanel.Padding = new Padding(8, 0, 8, 0);
            this.tlpSelectFilePanel.RowCount = 2;
            this.tlpSelectFilePanel.RowStyles.Add(new RowStyle());
            this.tlpSelectFilePanel.RowStyles.Add(new RowStyle());
            this.tlpSelectFilePanel.Size = new Size(488, 45);
            this.tlpSelectFilePanel.TabIndex = 5;
            // 
            // lbFileName
            // 
            this.lbFileName.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lbFileName.Location = new Point(10, 8);
            this.lbFileName.Margin = new Padding(2, 8, 0, 4);
            this.lbFileName.Name = "lbFileName";
            this.lbFileName.Size = new Size(49, 13);
            this.lbFileName.TabIndex = 4;
            this.lbFileName.Text = "&File name:";
            // 
            // edFileName
            // 
            this.edFileName.Dock = DockStyle.Fill;
            this.edFileName.EditValue = "";
            this.edFileName.Location = new Point(8, 25);
            this.edFileName.Margin = new Padding(0);
            this.edFileName.Name = "edFileName";
            this.edFileName.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton()});
            this.edFileName.Size = new Size(472, 20);
            this.edFileName.TabIndex = 5;
            this.edFileName.ButtonClick += new ButtonPressedEventHandler(this.btnBrowse_Click);
            this.edFileName.TextChanged += new EventHandler(this.edFileName_TextChanged);
            // 
            // tlpFileEncodingPanel
            // 
            this.tlpFileEncodingPanel.AutoSize = true;
            this.tlpFileEncodingPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tlpFileEncodingPanel.ColumnCount = 1;
            this.tlpFileEncodingPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpFileEncodingPanel.Controls.Add(this.lbFileEncoding, 0, 0);
            this.tlpFileEncodingPanel.Controls.Add(this.cbFileEncoding, 0, 1);
            this.tlpFileEncodingPanel.Dock = DockStyle.Top;
            this.tlpFileEncodingPanel.Location = new Point(0, 90);
            this.tlpFileEncodingPanel.Name = "tlpFileEncodingPanel";
            this.tlpFileEncodingPanel.Padding = new Padding(8, 0, 8, 0);
            this.tlpFileEncodingPanel.RowCount = 2;
            this.tlpFileEncodingPanel.RowStyles.Add(new RowStyle());
            this.tlpFileEncodingPanel.RowStyles.Add(new RowStyle());
            this.tlpFileEncodingPanel.Size = new Size(488, 45);
            this.tlpFileEncodingPanel.TabIndex = 4;
            // 
            // lbFileEncoding
            // 
            this.lbFileEncoding.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lbFileEncoding.Location = new Point(10, 8);
            this.lbFileEncoding.Margin = new Padding(2, 8, 0, 4);
            this.lbFileEncoding.Name = "lbFileEncoding";
            this.lbFileEncoding.Size = new Size(66, 13);
            this.lbFileEncoding.TabIndex = 7;
            this.lbFileEncoding.Text = "File &encoding:";
            this.lbFileEncoding.Visible = false;
            // 
            // cbFileEncoding
            // 
            this.cbFileEncoding.Dock = DockStyle.Fill;
            this.cbFileEncoding.EditValue = "";
            this.cbFileEncoding.Location = new Point(8, 25);
            this.cbFileEncoding.Margin = new Padding(0);
            this.cbFileEncoding.Name = "cbFileEncoding";
            this.cbFileEncoding.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.cbFileEncoding.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbFileEncoding.Size = new Size(472, 20);
            this.cbFileEncoding.TabIndex = 8;
            this.cbFileEncoding.Visible = false;
            // 
            // ConnectionPage
            // 
            this.Controls.Add(this.tlpFileEncodingPanel);
            this.Controls.Add(this.tlpSelectFilePanel);
            this.Controls.Add(this.tlpConnectionDatabasePanel);
            this.Location = new Point(0, 0);
            this.Name = "ConnectionPage";
            this.Size = new Size(488, 344);
            this.tlpConnectionDatabasePanel.ResumeLayout(false);
            this.tlpConnectionDatabasePanel.PerformLayout();
            ((ISupportInitialize)(this.cbDatabase.Properties)).EndInit();
            ((ISupportInitialize)(this.cbDatabase)).EndInit();
            ((ISupportInitialize)(this.cbConnection)).EndInit();
            this.tlpSelectFilePanel.ResumeLayout(false);
            this.tlpSelectFilePanel.PerformLayout();
            ((ISupportInitialize)(this.edFileName.Properties)).EndInit();
            ((ISupportInitialize)(this.edFileName)).EndInit();
            this.tlpFileEncodingPanel.ResumeLayout(false);
            this.tlpFileEncodingPanel.PerformLayout();
            ((ISupportInitialize)(this.cbFileEncoding.Properties)).EndInit();
            ((ISupportInitialize)(this.cbFileEncoding)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
