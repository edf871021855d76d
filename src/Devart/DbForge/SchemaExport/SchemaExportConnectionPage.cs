/*
 * Wizard page for a schema export that collects the connection, database, output folder and file
 * name, plus optional zip compression, encryption and auto-deletion of old files.
 * LoadStateInternal copies settings from the SchemaExportWizard into the controls on a reload, and
 * SaveState writes them back. The compression, encryption and auto-delete values are read and
 * written only when the "SchemaExportCompression" feature is available. The file name is generated
 * from the database name until the user types one; the nameChanged and autoChanging flags tell
 * user edits from programmatic ones. The extension label is recomputed from the compression and
 * timestamp checkboxes and mirrored into the wizard's FileNameEnd.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Devart.DbForge.Controls;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.Shell.Interfaces;
using Devart.Shell.Wizards;
using Devart.DbForge.Editors;
using Devart.DbForge.Data.Api;
using Devart.Shell.Controls;
using Devart.Shell.Controls.Collections;
using Devart.DbForge.Schema;
using Devart.Common;
using Devart.Shell.SyntaxEditorS;
using System.Text.RegularExpressions;
using Devart.DbForge.DbCompare;
using Devart.DbForge.RDF.Schema;
using Ionic.Zip;
using Ionic.Zlib;

namespace Devart.DbForge.SchemaExport
{
	public class SchemaExportConnectionPage : SchemaConnectionPage
	{
		/// <summary>
		/// Pairs an encryption algorithm with its display text; ToString returns that text so the
		/// combo box shows it, and GetEncryptionItem finds an item by its algorithm.
		/// </summary>
		private class EncryptionItem
		{
			#region Variables

			private string name;
			private EncryptionAlgorithm algorithm;

			#endregion
			#region Constructors

			public EncryptionItem(EncryptionAlgorithm type, string name)
			{
				algorithm = type;
				this.name = name;
			}

			#endregion
			#region Properties

			public EncryptionAlgorithm GetAlgorithm()
			{
				return algorithm;
			}

			#endregion
			#region Methods

			public override string ToString()
			{
				return name;
			}

			#endregion
		}

		private TableLayoutPanel tlpBottomPanel;
		private LabelControl lbPath;
		private TextEdit edPath;
		private LabelControl lbExtension;
		private CheckGroupControl gbAutodelete;
		private LabelControl lbDays;
		private LabelControl lbQuantityMore;
		private LabelControl lbFilesOlder;
		private SpinEdit edQuantityMore;
		private SpinEdit edOlderThan;
		private CheckGroupControl gbCompression;
		private LabelControl lbCompressionLevel;
		private MemoPopupEdit edCompressionComment;
		private LabelControl lbCompressionComment;
		private ComboBoxEdit cbCompressionLevel;

		private CheckEdit chkAppendTimestamp;

		private TableLayoutPanel tlpZip;

		private TableLayoutPanel tlpGroup;

		private TableLayoutPanel tlpAutoDelete;
		private ComboBoxEdit cbEncryption;
		private LabelControl lbEncryptType;
		private LabelControl lbPassword;
		private ButtonEdit edPassword;

		private LoadProjectControl loadProjectControl;

		private SchemaExportWizard exportWizard;

		private string originalCaption;
		/// <summary>
		/// Parallel to the six cbCompressionLevel items: combo index i maps to
		/// compressionLevels[i], so both lists must keep the same order and length.
		/// </summary>
		private CompressionLevel[] compressionLevels;

		protected LabelControl lbExpressRestrict;

		#region Variables
		readonly int reserved;
		protected string exportFolderBrowseDescription;

		#endregion


		#region Constructors

		public SchemaExportConnectionPage(IWizard wizard) : base(wizard)
		{
			InitializeComponent();
			Localize();

			// For controls docked to the top, z-order decides the order in which docking space is
			// given out, so this sets where the panel lands among the docked controls.
			tlpBottomPanel.BringToFront();

			// The short-circuit keeps GetProperty from being called on a wizard that does not
			// support the property; the checkbox stays hidden in that case.
			chkAppendTimestamp.Visible = wizard.IsPropertySupported("WizardPropertyAllowAppendTimestamp") && (bool)wizard.GetProperty("WizardPropertyAllowAppendTimestamp");

			ConnectionControl.TabIndex = 2;
			DatabaseControl.TabIndex = 4;
			DatabaseControl.SelectedIndexChanged += DatabaseControlSelectedIndexChanged;
			// None must stay first, because GetEncryptionItem falls back to item 0 for an unknown
			// algorithm.
			cbEncryption.Properties.Items.AddRange(new EncryptionItem[]
													{
														new EncryptionItem(EncryptionAlgorithm.None, "None"),
														new EncryptionItem(EncryptionAlgorithm.WinZipAes128, "AES128"),
														new EncryptionItem(EncryptionAlgorithm.WinZipAes256, "AES256"),
													});
			if (!ServiceManager.Features.IsAvailable("SchemaExportCompression"))
			{
				lbExpressRestrict = new LabelControl();
				lbExpressRestrict.AutoSize = true;
				lbExpressRestrict.Font = VisualStyleConstants.FontUIBold;
				// Placed just below the auto-delete group, using that group's position after
				// layout setup.
				lbExpressRestrict.Location = new System.Drawing.Point(gbAutodelete.Left, gbAutodelete.Bottom + 7);
				lbExpressRestrict.Text = "In Express edition, the size for schema export files is limited to 1 МB.";
				lbExpressRestrict.ForeColor = ServiceManager.VisualStyle.GetColor(SkinColors.DbForge_DarkGreen);
				Controls.Add(lbExpressRestrict);
			}
			cbCompressionLevel.Properties.Items.AddRange(new[]
													{
														SR.CompressionLevelNone,
														SR.CompressionLevelBestSpeed,
														SR.CompressionLevelFast,
														SR.CompressionLevelDefault,
														SR.CompressionLevelGood,
														SR.CompressionLevelMaximum
													});
			// Index 3 is the "Default" entry, matching CompressionLevel.Default at
			// compressionLevels[3].
			cbCompressionLevel.SelectedIndex = 3;
			compressionLevels = new[]
							{
								CompressionLevel.None,
								CompressionLevel.BestSpeed,
								CompressionLevel.Level3,
								CompressionLevel.Default,
								CompressionLevel.Level7,
								CompressionLevel.BestCompression
							};
			lbExtension.Text = ".sql";

			exportWizard = (SchemaExportWizard)wizard;
			lbDatabase.Text = exportWizard.GetSchemaLabelText();

			// Without the feature both groups stay disabled; OnAppendTimestampCheckedChanged
			// re-enables auto-delete only when the feature is present.
			gbAutodelete.Enabled = gbCompression.Enabled =
				ServiceManager.Features.IsAvailable("SchemaExportCompression");
			if (ServiceManager.Features.IsAvailable("SchemaExportTemplates"))
			{
				exportWizard.TemplateSaved += OnTemplateSaved;
				loadProjectControl.LoadTemplate += exportWizard.OpenTemplate;
				loadProjectControl.SelectTemplate += OnSelectTemplate;
			}

			exportFolderBrowseDescription = ProviderSR.SchemaExportFolderBrowseDescription;

			// Captured once so UpdateCaption can append " - database" each time without the
			// suffixes piling up.
			originalCaption = exportWizard.Caption;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removing a handler that was never added does nothing, so this is harmless when
				// the templates feature is off.
				exportWizard.TemplateSaved -= OnTemplateSaved;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		protected override FileDialog FileDialog
		{
			get
			{
				// A new dialog is created on every get, so the caller owns it and must dispose it.
				var dialog = new SaveFileDialog();
				dialog.Filter = DbStringsRes.SqlFileFilter;
				return dialog;
			}
		}

		#endregion

		#region Methods
		public override void SaveState()
		{
			var wizard = Wizard as SchemaExportWizard;

			// Once the user has typed a name, the wizard stops naming the file automatically.
			if (nameChanged)
				wizard.AutoName = false;
			if (IsWindowsCheckFile)
				wizard.CheckFileName = false;
			else if (!wizard.CheckFileName && wizard.FileName != edFileName.Text)
				wizard.CheckFileName = true;

			wizard.AppendTimestamp = chkAppendTimestamp.Checked;
			wizard.SaveSessionSettings();
			base.SaveState();
			// Compared before SetOutputDirectory overwrites the value, so a changed folder turns
			// file checking back on.
			if (!exportWizard.CheckFileName && exportWizard.GetOutputDirectory() != edPath.Text)
				exportWizard.CheckFileName = true;
			exportWizard.SetOutputDirectory(edPath.Text);
			exportWizard.FileNameEnd = lbExtension.Text;

			if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
			{
				exportWizard.Compression.Compress = gbCompression.Checked;
				exportWizard.Compression.ArchiveComment = (string)edCompressionComment.EditValue;
				exportWizard.Compression.CompressionLevel = compressionLevels[cbCompressionLevel.SelectedIndex];
				exportWizard.Compression.Encryption = ((EncryptionItem)cbEncryption.SelectedItem).GetAlgorithm();
				exportWizard.Compression.Password = edPassword.Text;
				// Limits are kept only when the group is both checked and enabled; otherwise both
				// are stored as 0, which LoadStateInternal reads back as "auto delete off".
				if (gbAutodelete.Checked && gbAutodelete.Enabled)
				{
					exportWizard.MaxDays = (int)edOlderThan.Value;
					exportWizard.SetMaxFilesCount((int)edQuantityMore.Value);
				}
				else
				{
					exportWizard.MaxDays = 0;
					exportWizard.SetMaxFilesCount(0);
				}

			}
		}

		#region  Events
		protected override void OnLoad(EventArgs e)
		{
			// Brackets the base load so the spin editors' property changes are applied as one
			// batch after it.
			edQuantityMore.Properties.BeginInit();
			edOlderThan.Properties.BeginInit();

			base.OnLoad(e);

			edQuantityMore.Properties.EndInit();
			edOlderThan.Properties.EndInit();
		}

		protected override void OnFileNameChanged()
		{
			// Only user edits mark the name as typed; changes made while loading or during
			// autoChanging leave nameChanged alone, so later database changes can still regenerate
			// the name.
			if (!autoChanging && !IsLoading)
			{
				nameChanged = true;
				exportWizard.FileName = edFileName.Text;
			}
			base.OnFileNameChanged();
		}

		protected override void LoadStateInternal(bool reload)
		{
			// Only a reload refreshes the controls; other calls keep the current control values.
			if (!reload)
				return;

			var wizard = (SchemaExportWizard)Wizard;
			if (wizard.ConnectionSupport == null)
			{
				// The list is filled first, so the explorer's connection can be found in it.
				((Devart.DbForge.Controls.ConnectionComboBox)ConnectionControl).InitializeConnections();
				if (ServiceManager.Container.IsRegistered<IExplorerService>())
				{
					IExplorerService service = ServiceManager.Container.Resolve<IExplorerService>();
					// The explorer's current connection is preselected only if it appears in the
					// freshly filled list; with no explorer service, the second list item is used
					// when there is more than one.
					if (service.CurrentConnection != null && ConnectionControl.Properties.Items.Contains(service.CurrentConnection.Name))
						wizard.ConnectionName = service.CurrentConnection.Name;
				}
				else if (ConnectionControl.Properties.Items.Count > 1)
					wizard.ConnectionName = ConnectionControl.Properties.Items[1].ToString();
			}

			initialDirectory = wizard.GetDirFromRegistry();
			if (wizard.DatabaseName == string.Empty)
				wizard.DatabaseName = GetConnectionDatabase();
			chkAppendTimestamp.Checked = wizard.AppendTimestamp;
			// The name is produced before the base load, and edFileName is set after it, so the
			// wizard's name is what ends up in the box.
			wizard.FileName = GenerateFileName(initialDirectory, wizard.DatabaseName);

			base.LoadStateInternal(reload);

			edFileName.Text = wizard.FileName;
			CanContinue = true;
			edPath.Text = exportWizard.GetOutputDirectory();
			UpdateCaption(DatabaseName);

			if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
			{
				loadProjectControl.LoadTemplateList(exportWizard.CustomTemplates.ItemList);
				gbCompression.Checked = exportWizard.Compression.Compress;
				edCompressionComment.EditValue = exportWizard.Compression.ArchiveComment;
				cbCompressionLevel.SelectedIndex = GetCompressionIndex(exportWizard.Compression.CompressionLevel);
				cbEncryption.SelectedItem = GetEncryptionItem(exportWizard.Compression.Encryption);
				edOlderThan.Value = exportWizard.MaxDays;
				edQuantityMore.Value = exportWizard.GetMaxFilesCount();
				// Zero in both spin editors means auto delete is off. For example, 30 days and 0
				// files gives a checked group.
				gbAutodelete.Checked = edOlderThan.Value > 0 || edQuantityMore.Value > 0;
			}
		}

		/// <summary>
		/// With compression available, auto delete is usable only while timestamps are appended,
		/// and the extension label is rebuilt; without it, the file name is regenerated unless the
		/// page is loading.
		/// </summary>
		protected void OnAppendTimestampCheckedChanged()
		{
			if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
			{
				gbAutodelete.Enabled = chkAppendTimestamp.Checked;
				UpdateExtension(false);
			}
			else if (!IsLoading)
				GenerateFileName();
		}
		#endregion

		/// <summary>
		/// During loading an existing wizard file name wins. Otherwise the extension label is
		/// refreshed as a side effect and the database name is cleaned by ValidateDocumentName; an
		/// empty name yields "database".
		/// </summary>
		protected string GenerateFileName(string directory, string databaseName)
		{
			if (IsLoading && !string.IsNullOrEmpty(exportWizard.FileName))
				return exportWizard.FileName;
			UpdateExtension(false);
			if (!string.IsNullOrEmpty(databaseName))
				return FileUtils.ValidateDocumentName(databaseName);
			return "database";
		}

		protected override DialogResult OnBrowse()
		{
			using (var dialog = new SaveFileDialog())
			{
				// InitialDirectory gets the expanded path, so an unchanged folder later matches
				// and the unexpanded text in edPath is kept.
				dialog.InitialDirectory = Environment.ExpandEnvironmentVariables(edPath.Text);
				dialog.Filter = DbStringsRes.SqlFileFilter + "|" + GlossaryRes.AnyFileFilter;
				dialog.FileName = edFileName.Text + lbExtension.Text;

				DialogResult result = dialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					string fileName = Path.GetFileNameWithoutExtension(dialog.FileName);
					// A name ending in " ######## ####.sql" (eight digits, then four) counts as
					// timestamped. The 14 characters removed are the space, eight digits, space
					// and four digits. For example, "shop 12345678 1234" becomes "shop".
					chkAppendTimestamp.Checked = Regex.IsMatch(dialog.FileName, @"^.* \d{8} \d{4}.sql$");
					if (chkAppendTimestamp.Checked)
						fileName = fileName.Substring(0, fileName.Length - 14);
					edFileName.Text = fileName;

					string chosenDirectory = Path.GetDirectoryName(dialog.FileName);

					if (!string.Equals(dialog.InitialDirectory, chosenDirectory, StringComparison.InvariantCultureIgnoreCase))
					{
						edPath.Text = chosenDirectory;
					}
					UpdateButtons();
				}
				return result;
			}
		}

		protected override ICollection GetCustomDatabases(bool force)
		{
			return ((SchemaExportWizard)Wizard).GetDatabases(force);
		}

		private void OnSelectTemplate(string xml)
		{
			// A reload is requested before LoadState so the page re-reads the wizard settings the
			// template set; the template text is assigned after loading.
			NextTimeReload();
			LoadState();
			loadProjectControl.TemplateText = xml;
		}

		private void GenerateFileName()
		{
			string name = null;
			// Setting autoChanging stops OnFileNameChanged from treating this programmatic edit as
			// a user edit; finally resets it even if name generation throws.
			autoChanging = true;
			try
			{
				string fileName = edFileName.Text;
				// A typed name is kept; the timestamp goes to the extension label only, which
				// UpdateExtension recomputes from the checkbox.
				if (nameChanged)
				{
					UpdateExtension(false);
					name = fileName;
				}
				else
				{
					name = GenerateFileName(initialDirectory, DatabaseControl.Text.ToLower());
				}
				edFileName.Text = name;
			}
			finally
			{
				autoChanging = false;
			}
		}

		/// <summary>
		/// compress is true only when called from the compression checkbox handler. The previous
		/// label text is passed in so SchemaExport.GenerateExtension can derive the new one from
		/// it.
		/// </summary>
		private void UpdateExtension(bool compress)
		{
			lbExtension.Text = SchemaExport.GenerateExtension(compress, gbCompression.Checked, chkAppendTimestamp.Checked, lbExtension.Text);
			exportWizard.FileNameEnd = lbExtension.Text;
		}

		private int GetCompressionIndex(CompressionLevel compression)
		{
			for (int i = 0; i < compressionLevels.Length; i++)
			{
				if (compressionLevels[i] == compression)
					return i;
			}
			// An unknown level falls back to the Default entry instead of leaving the combo
			// without a selection.
			return 3; // Default compression index
		}

		private EncryptionItem GetEncryptionItem(EncryptionAlgorithm encryption)
		{
			foreach (EncryptionItem item in cbEncryption.Properties.Items)
			{
				if (item.GetAlgorithm() == encryption)
					return item;
			}
			return (EncryptionItem)cbEncryption.Properties.Items[0]; // None
		}

		/// <summary>
		/// For example, an original caption "Export" and database "shop" give "Export - shop"; an
		/// empty name restores "Export".
		/// </summary>
		private void UpdateCaption(string databaseName)
		{
			if (string.IsNullOrEmpty(databaseName))
				exportWizard.Caption = originalCaption;
			else
				exportWizard.Caption = originalCaption + " - " + databaseName;
		}

		#endregion

		#region Generated

		/// <summary>
		/// Besides building the controls, this moves the inherited file name label and editor out
		/// of tlpSelectFilePanel into tlpBottomPanel and puts the path controls in their place.
		/// </summary>
		private void InitializeComponent()
		{
			this.tlpBottomPanel = new TableLayoutPanel();
			this.loadProjectControl = new LoadProjectControl();
			this.chkAppendTimestamp = new CheckEdit();
			this.lbPath = new LabelControl();
			this.lbExtension = new LabelControl();
			this.edPath = new TextEdit();
			this.gbAutodelete = new CheckGroupControl();
			this.lbDays = new LabelControl();
			this.lbQuantityMore = new LabelControl();
			this.lbFilesOlder = new LabelControl();
			this.edQuantityMore = new SpinEdit();
			this.edOlderThan = new SpinEdit();
			this.gbCompression = new CheckGroupControl();
			this.tlpZip = new TableLayoutPanel();
			this.tlpGroup = new TableLayoutPanel();
			this.tlpAutoDelete = new TableLayoutPanel();
			this.cbEncryption = new ComboBoxEdit();
			this.lbEncryptType = new LabelControl();
			this.lbCompressionLevel = new LabelControl();
			this.cbCompressionLevel = new ComboBoxEdit();
			this.lbPassword = new LabelControl();
			this.edPassword = new ButtonEdit();
			this.edCompressionComment = new MemoPopupEdit();
			this.lbCompressionComment = new LabelControl();
			this.gbAutodelete.SuspendLayout();
			((ISupportInitialize)(this.edQuantityMore)).BeginInit();
			((ISupportInitialize)(this.edOlderThan)).BeginInit();
			this.gbCompression.SuspendLayout();

			this.SuspendLayout();

			//
			// tlpGroup
			//
			this.tlpGroup.AutoSize = true;
			this.tlpGroup.ColumnCount = 2;
			this.tlpBottomPanel.SetColumnSpan(this.tlpGroup, 2);
			this.tlpGroup.ColumnStyles.Add(new ColumnStyle());
			this.tlpGroup.ColumnStyles.Add(new ColumnStyle());
			this.tlpGroup.Controls.Add(this.gbAutodelete, 0, 0);
			this.tlpGroup.Controls.Add(this.gbCompression, 1, 0);
			this.tlpGroup.Dock = DockStyle.Fill;
			this.tlpGroup.Location = new System.Drawing.Point(49, 35);
			this.tlpGroup.Padding = new Padding(0);
			this.tlpGroup.Margin = new Padding(0);
			this.tlpGroup.Name = "tlpGroup";
			this.tlpGroup.RowCount = 1;
			this.tlpGroup.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tlpGroup.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.tlpGroup.Size = new System.Drawing.Size(200, 100);
			this.tlpGroup.TabIndex = 1;
			// 
			// chkAppendTimestamp
			// 
			this.chkAppendTimestamp.Enabled = true;
			this.chkAppendTimestamp.Dock = DockStyle.Fill;
			this.chkAppendTimestamp.Properties.AutoWidth = true;
			this.chkAppendTimestamp.Name = "chkAppendTimestamp";
			this.chkAppendTimestamp.TabIndex = 11;
			this.chkAppendTimestamp.CheckedChanged += ChkAppendTimestampCheckedChanged;
			this.chkAppendTimestamp.Text = "&Append timestamp to the file name";
			// 
			// lbPath
			// 
			this.lbPath.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbPath.Name = "lbPath";
			this.lbPath.Text = "Pat&h:";
			this.lbPath.Location = new System.Drawing.Point(20, 110);
			this.lbPath.TabIndex = 5;
			// 
			// edPath
			// 
			this.edPath.Dock = DockStyle.Fill;
			this.edPath.Name = "edPath";
			this.edPath.Text = "";
			this.edPath.TabIndex = 6;
			this.edPath.TextChanged += EdPathTextChanged;
			this.edPath.Margin = new Padding(0);
			// 
			// lbExtension
			// 
			this.lbExtension.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbExtension.Name = "lbExtension";
			this.lbExtension.Text = "";
			this.lbExtension.TabIndex = 10;
			//
			//lbConnection
			//
			this.lbConnection.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbConnection.TabIndex = 1;
			//
			//lbDatabase
			//
			this.lbDatabase.TabIndex = 3;
			//
			// lbFileName
			//
			this.lbFileName.Text = "Output file nam&e:";
			this.lbFileName.TabIndex = 8;
			//
			// edFileName
			//
			this.edFileName.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.edFileName.TabIndex = 9;
			// 
			// tlpAutoDelete
			// 
			this.tlpAutoDelete.AutoSize = true;
			this.tlpAutoDelete.ColumnCount = 3;

			this.tlpAutoDelete.ColumnStyles.Add(new ColumnStyle());
			this.tlpAutoDelete.ColumnStyles.Add(new ColumnStyle());
			this.tlpAutoDelete.ColumnStyles.Add(new ColumnStyle());

			this.tlpAutoDelete.Controls.Add(this.lbFilesOlder, 0, 1);
			this.tlpAutoDelete.Controls.Add(this.lbQuantityMore, 0, 2);
			this.tlpAutoDelete.Controls.Add(this.edOlderThan, 1, 1);
			this.tlpAutoDelete.Controls.Add(this.edQuantityMore, 1, 2);
			this.tlpAutoDelete.Controls.Add(this.lbDays, 2, 1);

			this.tlpAutoDelete.Dock = DockStyle.Fill;
			this.tlpAutoDelete.Location = new System.Drawing.Point(248, 293);
			this.tlpAutoDelete.Name = "tlpAutoDelete"; 
			this.tlpAutoDelete.Padding = new Padding(4);
			this.tlpAutoDelete.RowCount = 4;

			this.tlpAutoDelete.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tlpAutoDelete.RowStyles.Add(new RowStyle());
			this.tlpAutoDelete.RowStyles.Add(new RowStyle());
			this.tlpAutoDelete.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));

			this.tlpAutoDelete.Size = new System.Drawing.Size(374, 52);
			this.tlpAutoDelete.TabIndex = 1;
			// 
			// gbAutodelete
			// 
			this.gbAutodelete.AutoSize = true;
			this.gbAutodelete.Enabled = false;
			this.gbAutodelete.Dock = DockStyle.Fill;
			this.gbAutodelete.Name = "gbAutodelete";
			this.gbAutodelete.Controls.Add(this.tlpAutoDelete);
			this.gbAutodelete.TabIndex = 21;
			this.gbAutodelete.TabStop = false;
			this.gbAutodelete.Text = "Auto delete old &files";
			this.gbAutodelete.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
			// 
			// lbDays
			// 
			this.lbDays.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbDays.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbDays.Location = new System.Drawing.Point(54, 46);
			this.lbDays.Margin = new Padding(0);
			this.lbDays.Name = "lbDays";
			this.lbDays.Padding = new Padding(0, 3, 0, 8);
			this.lbDays.TabIndex = 2;
			this.lbDays.Text = "days";
			// 
			// lbQuantityMore
			// 
			this.lbQuantityMore.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbQuantityMore.Location = new System.Drawing.Point(8, 90);
			this.lbQuantityMore.Margin = new Padding(0);
			this.lbQuantityMore.Name = "lbQuantityMore";
			this.lbQuantityMore.Padding = new Padding(0, 3, 4, 0);
			this.lbQuantityMore.TabIndex = 3;
			this.lbQuantityMore.Text = "&Quantity more than";
			// 
			// lbFilesOlder
			// 
			this.lbFilesOlder.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbFilesOlder.Location = new System.Drawing.Point(8, 46);
			this.lbFilesOlder.Margin = new Padding(0);
			this.lbFilesOlder.Name = "lbFilesOlder";
			this.lbFilesOlder.Padding = new Padding(0, 3, 4, 8);
			this.lbFilesOlder.TabIndex = 0;
			this.lbFilesOlder.Text = "Files older &than";
			// 
			// edQuantityMore
			// 
			this.edQuantityMore.Location = new System.Drawing.Point(2, 87);
			this.edQuantityMore.Dock = DockStyle.Fill;
			this.edQuantityMore.Margin = new Padding(0, 0, 4, 8);
			this.edQuantityMore.Name = "edQuantityMore";
			this.edQuantityMore.Size = new System.Drawing.Size(49, 20);
			this.edQuantityMore.TabIndex = 4;
			this.edQuantityMore.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton() });

			this.edQuantityMore.Properties.IsFloatValue = false;
			this.edQuantityMore.Properties.Mask.EditMask = @"\d{0,4}";
			this.edQuantityMore.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.edQuantityMore.Properties.MaxValue = new System.Decimal(new int[] { 9999, 0, 0, 0 });
			// 
			// edOlderThan
			// 
			this.edOlderThan.Location = new System.Drawing.Point(2, 43);
			this.edOlderThan.Dock = DockStyle.Fill;
			this.edOlderThan.Margin = new Padding(0, 0, 4, 8);
			this.edOlderThan.Name = "edOlderThan";
			this.edOlderThan.Size = new System.Drawing.Size(49, 20);
			this.edOlderThan.TabIndex = 1;
			this.edOlderThan.EditValue = new System.Decimal(new int[] { 30, 0, 0, 0 });
			this.edOlderThan.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton() });
			this.edOlderThan.Properties.IsFloatValue = false;
			this.edOlderThan.Properties.Mask.EditMask = @"\d{0,4}";
			this.edOlderThan.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.edOlderThan.Properties.MaxValue = new System.Decimal(new System.Int32[] { 9999, 0, 0, 0 });
			// 
			// gbCompression
			// 
			this.gbCompression.AutoSize = true;
			this.gbCompression.Dock = DockStyle.Fill;
			this.gbCompression.Name = "gbCompression";
			this.gbCompression.TabStop = false;
			this.gbCompression.Controls.Add(this.tlpZip);
			this.gbCompression.Location = new System.Drawing.Point(39, 157);
			this.gbCompression.Size = new System.Drawing.Size(335, 160);
			this.gbCompression.TabIndex = 23;
			this.gbCompression.Text = "Use compression (&ZIP)";
			this.gbCompression.CheckedChanged += GbCompressionCheckedChanged;
			this.gbCompression.Margin = new Padding(4, 0, 0, 0);
			// 
			// tlpZip
			// 
			this.tlpZip.ColumnCount = 4;
			this.tlpZip.ColumnStyles.Add(new ColumnStyle());
			this.tlpZip.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.tlpZip.ColumnStyles.Add(new ColumnStyle());
			this.tlpZip.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

			this.tlpZip.Controls.Add(this.lbCompressionComment, 2, 0);
			this.tlpZip.Controls.Add(this.edPassword, 3, 2);
			this.tlpZip.Controls.Add(this.cbEncryption, 1, 2);
			this.tlpZip.Controls.Add(this.cbCompressionLevel, 1, 0);
			this.tlpZip.Controls.Add(this.edCompressionComment, 3, 0);
			this.tlpZip.Controls.Add(this.lbCompressionLevel, 0, 0);
			this.tlpZip.Controls.Add(this.lbEncryptType, 0, 2);
			this.tlpZip.Controls.Add(this.lbPassword, 2, 2);

			this.tlpZip.Location = new System.Drawing.Point(216, 116);
			this.tlpZip.Dock = DockStyle.Fill;
			this.tlpZip.AutoSizeMode = AutoSizeMode.GrowOnly;
			this.tlpZip.Padding = new Padding(4);
			this.tlpZip.Name = "tlpZip";
			this.tlpZip.RowCount = 3;

			this.tlpZip.RowStyles.Add(new RowStyle());
			this.tlpZip.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tlpZip.RowStyles.Add(new RowStyle());

			this.tlpZip.Size = new System.Drawing.Size(330, 149);
			this.tlpZip.TabIndex = 24;
			//
			//cbEncoding
			//
			this.cbEncryption.Dock = DockStyle.Fill;
			this.cbEncryption.Location = new System.Drawing.Point(168, 22);
			this.cbEncryption.Margin = new Padding(0, 0, 8, 0);
			this.cbEncryption.Name = "cbEncoding";
			this.cbEncryption.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.cbEncryption.Size = new System.Drawing.Size(160, 20);
			this.cbEncryption.TabIndex = 25;
			//
			//lbEncryptType
			//
			this.lbEncryptType.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbEncryptType.Dock = DockStyle.Fill;
			this.lbEncryptType.AutoSizeMode = LabelAutoSizeMode.Default;
			this.lbEncryptType.Location = new System.Drawing.Point(168, 3);
			this.lbEncryptType.Margin = new Padding(0);
			this.lbEncryptType.Name = "lbEncryptType";
			this.lbEncryptType.Padding = new Padding(0, 3, 4, 0);
			this.lbEncryptType.Size = new System.Drawing.Size(41, 13);
			this.lbEncryptType.TabIndex = 4;
			this.lbEncryptType.Text = "E&ncryption:";
			// 
			//lbCompressionLevel
			// 
			this.lbCompressionLevel.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbCompressionLevel.Dock = DockStyle.Fill;			
			this.lbCompressionLevel.Location = new System.Drawing.Point(3, 3);
			this.lbCompressionLevel.Margin = new Padding(0);
			this.lbCompressionLevel.Name = "lbCompressionLevel";
			this.lbCompressionLevel.Padding = new Padding(0, 3, 4, 8);
			this.lbCompressionLevel.Size = new System.Drawing.Size(29, 13);
			this.lbCompressionLevel.TabIndex = 0;
			this.lbCompressionLevel.Text = "Le&vel:";
			//
			//cbCompressionLevel
			//
			this.cbCompressionLevel.Dock = DockStyle.Fill;
			this.cbCompressionLevel.Location = new System.Drawing.Point(3, 22);
			this.cbCompressionLevel.Margin = new Padding(0, 0, 8, 8);
			this.cbCompressionLevel.Name = "cbCompressionLevel";
			this.cbCompressionLevel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.cbCompressionLevel.Size = new System.Drawing.Size(159, 20);
			this.cbCompressionLevel.TabIndex = 1;
			// 
			// lbPassword
			// 
			this.lbPassword.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbPassword.Dock = DockStyle.Fill;
			this.lbPassword.Location = new System.Drawing.Point(168, 48);
			this.lbPassword.Margin = new Padding(0);
			this.lbPassword.Name = "lbPassword";
			this.lbPassword.Padding = new Padding(0, 3, 4, 0);
			this.lbPassword.Size = new System.Drawing.Size(50, 13);
			this.lbPassword.TabIndex = 26;
			this.lbPassword.Text = "Pa&ssword:";
			// 
			//edPassword
			// 
			this.edPassword.Dock = DockStyle.Fill;
			this.edPassword.Location = new System.Drawing.Point(168, 67);
			this.edPassword.Margin = new Padding(0);
			this.edPassword.Name = "edPassword";
			this.edPassword.Properties.AutoHeight = false;
			this.edPassword.Properties.UseSystemPasswordChar = true;
			this.edPassword.Properties.NullValuePrompt = "Enter password";
			this.edPassword.Properties.NullValuePromptShowForEmptyValue = true;
			this.edPassword.TabIndex = 27;
			this.edPassword.MouseLeave += EdPasswordMouseLeave;
			this.edPassword.ButtonClick += EdPasswordButtonClick;
			this.edPassword.ButtonPressed += EdPasswordButtonPressed;
			// 
			// edCompressionComment
			// 
			this.edCompressionComment.Dock = DockStyle.Fill;
			this.edCompressionComment.Location = new System.Drawing.Point(3, 112);
			this.edCompressionComment.Margin = new Padding(0);
			this.edCompressionComment.Name = "edCompressionComment";
			this.edCompressionComment.TabIndex = 3;
			//
			//lbCompressionComment
			//
			this.lbCompressionComment.AutoSizeMode = LabelAutoSizeMode.Horizontal;
			this.lbCompressionComment.Dock = DockStyle.Fill;			
			this.lbCompressionComment.Location = new System.Drawing.Point(3, 93);
			this.lbCompressionComment.Margin = new Padding(0);
			this.lbCompressionComment.Name = "lbCompressionComment";
			this.lbCompressionComment.Padding = new Padding(0, 3, 4, 8);
			this.lbCompressionComment.Size = new System.Drawing.Size(49, 13);
			this.lbCompressionComment.TabIndex = 2;
			this.lbCompressionComment.Text = "Co&mment:";
			//
			// loadProjectControl
			//

			this.loadProjectControl.AutoSize = true;
			this.loadProjectControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.loadProjectControl.Dock = DockStyle.Top;
			this.loadProjectControl.Padding = new Padding(8, 8, 8, 0);
			this.loadProjectControl.Name = "loadProjectControl";

			//
			// tlpBottomPanel
			//
			this.tlpBottomPanel.AutoSize = true;
			this.tlpBottomPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tlpBottomPanel.Dock = DockStyle.Top;
			this.tlpBottomPanel.Padding = new Padding(8, 0, 8, 0);
			this.tlpBottomPanel.Name = "tlpBottomPanel";
			this.tlpBottomPanel.ColumnCount = 2;
			this.tlpBottomPanel.RowCount = 4;
			this.tlpBottomPanel.Controls.Add(this.lbFileName, 0, 0);
			this.tlpBottomPanel.Controls.Add(this.edFileName, 0, 1);
			this.tlpBottomPanel.Controls.Add(this.lbExtension, 1, 1);
			this.tlpBottomPanel.Controls.Add(this.chkAppendTimestamp, 0, 2);
			this.tlpBottomPanel.Controls.Add(this.tlpGroup, 0, 3);
			this.tlpBottomPanel.RowStyles.Add(new RowStyle());
			this.tlpBottomPanel.RowStyles.Add(new RowStyle());
			this.tlpBottomPanel.RowStyles.Add(new RowStyle());
			this.tlpBottomPanel.RowStyles.Add(new RowStyle());
			this.tlpBottomPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.tlpBottomPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

			this.tlpSelectFilePanel.Controls.Remove(this.lbFileName);
			this.tlpSelectFilePanel.Controls.Remove(this.edFileName);
			this.tlpSelectFilePanel.Controls.Add(this.lbPath, 0, 0);
			this.tlpSelectFilePanel.Controls.Add(this.edPath, 0, 1);


			this.Controls.AddRange(new Control[] {					
					this.loadProjectControl,
					this.tlpBottomPanel});



			this.Location = new System.Drawing.Point(0, 72);
			this.Name = "SchemaExportConnectionPage";
			this.Size = new System.Drawing.Size(510, 475);
			this.gbAutodelete.ResumeLayout(false);
			this.gbAutodelete.PerformLayout();
			((ISupportInitialize)(this.edQuantityMore)).EndInit();
			((ISupportInitialize)(this.edOlderThan)).EndInit();
			this.gbCompression.ResumeLayout(false);
			this.gbCompression.PerformLayout();
			this.ResumeLayout(false);

		}



		/// <summary>
		/// Replaces designer texts with resource strings, so it must run after InitializeComponent.
		/// </summary>
		private void Localize()
		{
			this.chkAppendTimestamp.Text = ProviderRes.SchemaExportConnectionPage_chkAppendTimestamp_Text;
			this.lbPath.Text = ProviderRes.SchemaExportConnectionPage_lbPath_Text;
			this.lbFileName.Text = ProviderRes.SchemaExportConnectionPage_lbFileName_Text;
			this.lbDays.Text = ProviderRes.SchemaExportConnectionPage_lbDays_Text;
			this.lbQuantityMore.Text = ProviderRes.SchemaExportConnectionPage_lbQuantityMore_Text;
			this.lbFilesOlder.Text = ProviderRes.SchemaExportConnectionPage_lbFilesOlder_Text;
			this.lbCompressionLevel.Text = ProviderRes.SchemaExportConnectionPage_lbCompressionLevel_Text;
			this.lbCompressionComment.Text = ProviderRes.SchemaExportConnectionPage_lbCompressionComment_Text;
			this.gbAutodelete.Text = ProviderRes.SchemaExportConnectionPage_gbAutodelete_Text;
			this.gbCompression.Text = ProviderRes.SchemaExportConnectionPage_gbCompression_Text;
			this.lbEncryptType.Text = ProviderRes.SchemaExportConnectionPage_lbEncryptType_Text;
			this.lbPassword.Text = ProviderRes.SchemaExportConnectionPage_lbPassword_Text;
		}
		private void DatabaseControlSelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignored while loading. Otherwise the wizard's step sequence is recomputed, the
			// caption follows the selection (cleared at index -1), and an untyped file name
			// follows the database.
			if (!IsLoading)
			{
				((Devart.Shell.Wizards.Wizard)Wizard).ChangeSequence();
				UpdateButtons();

				if (DatabaseControl.SelectedIndex == -1)
					UpdateCaption(string.Empty);
				else
				{
					string selected = DatabaseControl.Text;
					UpdateCaption(selected);
					if (!nameChanged)
					{
						// Guards the programmatic assignment so it does not set nameChanged and
						// block later regeneration.
						autoChanging = true;
						try
						{
							edFileName.Text = GenerateFileName(initialDirectory, selected.ToLower());
						}
						finally
						{
							autoChanging = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Leaving the editor masks the password again in case it was revealed by pressing the
		/// button.
		/// </summary>
		private void EdPasswordMouseLeave(object sender, EventArgs e)
		{
			edPassword.Properties.UseSystemPasswordChar = true;
		}

		private void EdPasswordButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			// The password shows in plain text only while the editor button is held; ButtonClick
			// and MouseLeave mask it again.
			edPassword.Properties.UseSystemPasswordChar = false;
		}

		private void EdPasswordButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			edPassword.Properties.UseSystemPasswordChar = true;
		}

		private void ChkAppendTimestampCheckedChanged(object sender, EventArgs e)
		{
			this.OnAppendTimestampCheckedChanged();
		}

		private void GbCompressionCheckedChanged(object sender, EventArgs e)
		{
			if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
				this.UpdateExtension(true);
		}

		#endregion

		private void OnTemplateSaved(object sender, EventArgs e)
		{
			var currentSequence = exportWizard.Steps;
			// Once the wizard's step flags include FinishPage or Page3, the page is left
			// untouched; otherwise the template list is refreshed and the page is reloaded.
			if ((currentSequence & UISequenceSteps.FinishPage) == UISequenceSteps.FinishPage || (currentSequence & UISequenceSteps.Page3) == UISequenceSteps.Page3)
				return;

			loadProjectControl.LoadTemplateList(exportWizard.CustomTemplates.ItemList);
			OnSelectTemplate(string.Empty);
		}

		private void EdPathTextChanged(object sender, EventArgs e)
		{
			// The directory reaches the wizard immediately. Routing through OnFileNameChanged
			// means a user edit of the path also sets nameChanged and copies edFileName into the
			// wizard.
			exportWizard.SetOutputDirectory(edPath.Text);
			OnFileNameChanged();
		}
	}
}
