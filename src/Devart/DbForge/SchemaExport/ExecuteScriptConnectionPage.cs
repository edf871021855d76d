/*
 * Lets the user pick a script file, its encoding and a target database before a script is
 * executed. When the "ZipSupport" feature is on, picking a .zip file reads the archive for its
 * .sql entry, asks for a password if that entry is encrypted, detects the entry's encoding from
 * its first bytes and shows the archive comment in a panel. The database combo is given an "as in
 * script" item, and picking a specific database shows a warning at the bottom of the page. When
 * the wizard allows database creation, the combo accepts typed names and a checkbox for creating
 * the database is shown, which SaveState and LoadStateInternal pass to and from the wizard.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Devart.Shell.Common.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Ionic.Zip;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Common;
using Devart.Shell.Images;

namespace Devart.DbForge.SchemaExport
{
	public class ExecuteScriptConnectionPage : SchemaConnectionPage
	{
		#region Private members
		private LabelControl lbArchiveComment;
		private MemoEdit edArchiveCommnent;
		private GroupControl gbArchiveInfo;
		private LabelControl lbSqlFilename;
		private CheckEdit chkCreateIfExists;
		private ExecuteScriptWizard wizard;
		private PictureBox pnPicture;
		private LabelControl lbWarningText;
		private BarManager barManager;
		/// <summary>
		/// Message shown when a specific database is chosen. It starts as
		/// ProviderSR.WarningExecuteToDatabase and can be replaced through WarningText.
		/// </summary>
		private string warningText;
		#endregion

		#region Init & dispose

		public ExecuteScriptConnectionPage(IWizard wizard)
			: base(wizard)
		{
			InitializeComponent();
			InitializeLocalization();
			this.warningText = ProviderSR.WarningExecuteToDatabase;
			// The cast throws if the wizard passed in is not an ExecuteScriptWizard.
			this.wizard = (ExecuteScriptWizard)wizard;
			if (this.wizard.AllowDatabaseCreation)
			{
				// A standard text edit style lets the user type a database name that is not in the
				// list, so a database that does not exist yet can be named.
				DatabaseControl.Properties.TextEditStyle = TextEditStyles.Standard;
				DatabaseControl.Properties.AutoComplete = false;
				// This handler only enables chkCreateIfExists, so it is attached only when that
				// checkbox can be shown.
				DatabaseControl.SelectedIndexChanged += this.cbDatabase_SelectedIndexChanged;
				this.chkCreateIfExists.Visible = true;
			}
			if (!String.IsNullOrEmpty(this.wizard.DatabaseCaption))
			{
				this.lbDatabase.Text = this.wizard.DatabaseCaption;
			}
			// Attached for every wizard and detached in Dispose.
			DatabaseControl.EditValueChanged += this.cbDatabase_EditValueChanged;
			this.initialDirectory = GetInitialDirectory();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DatabaseControl.EditValueChanged -= this.cbDatabase_EditValueChanged;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Internal properties
		
		public string WarningText
		{
			get { return this.warningText; }
			set { this.warningText = value; }
		}
		#endregion

		#region Override
		
		protected override bool CustomDatabases
		{
			get { return true; }
		}

		
		protected override bool UseEncodings
		{
			get { return true; }
		}

		protected override FileDialog FileDialog
		{
			get
			{
				FileDialog fileDialog = base.FileDialog;
				// Without zip support the dialog offers only SQL files and any file.
				fileDialog.Filter = ServiceManager.Features.IsAvailable("ZipSupport") ?
					DbStringsRes.SchemaImportFileFilter : DbStringsRes.SqlFileFilter + "|" + GlossaryRes.AnyFileFilter;
				return fileDialog;
			}
		}
		
		public override void SaveState()
		{
			base.SaveState();
			// The checkbox is visible only when the wizard allows database creation; otherwise the
			// wizard's setting is left untouched.
			if (this.chkCreateIfExists.Visible)
			{
				this.wizard.SetCreateDbIfNotExists(this.chkCreateIfExists.Checked);
			}
		}
		
		protected override void UpdateFileInfo(string fileName)
		{
			if (!ServiceManager.Features.IsAvailable("ZipSupport"))
			{
				base.UpdateFileInfo(fileName);
				return;
			}
			string extension = Path.GetExtension(fileName);
			// The extension test ignores case, so ".ZIP" also takes the archive path.
			if (String.Compare(extension, ".zip", true) == 0)
			{
				string fileNameInArchive;
				string comment;
				string password;
				Encoding encoding;
				try
				{
					GetInfoFromZipArchive(fileName, out fileNameInArchive, out encoding, out comment, out password);
					// The password stays empty when the entry is not encrypted or the prompt was
					// cancelled.
					this.wizard.Password = password;
				}
				catch (ArgumentException)
				{
					// The error text is shown in the comment box before the MessageException
					// reaches the caller.
					this.lbSqlFilename.Text = String.Empty;
					this.edArchiveCommnent.Text = DbErrorsRes.ErrorSeveralSqlInArchive;
					this.gbArchiveInfo.Visible = true;
					this.edArchiveCommnent.Visible = true;
					this.lbArchiveComment.Visible = true;
					throw new MessageException(DbErrorsRes.ErrorSeveralSqlInArchive);
				}
				SetEncoding(encoding);
				this.lbSqlFilename.Text = fileNameInArchive;
				this.edArchiveCommnent.Text = comment;
				this.gbArchiveInfo.Visible = true;
				// The comment box and its label are hidden when the archive has no comment.
				if (this.edArchiveCommnent.Text == String.Empty)
				{
					this.edArchiveCommnent.Visible = false;
					this.lbArchiveComment.Visible = false;
				}
				else
				{
					this.edArchiveCommnent.Visible = true;
					this.lbArchiveComment.Visible = true;
				}
			}
			else
			{
				// Any file other than a zip hides the archive panel of the last zip.
				this.gbArchiveInfo.Visible = false;
				base.UpdateFileInfo(fileName);
			}
		}

		
		private void GetInfoFromZipArchive(string fileName, out string fileNameInArchive, out Encoding encoding, out string comment, out string password)
		{
			comment = string.Empty;
			password = string.Empty;
			using (ZipFile zf = ZipFile.Read(fileName))
			{
				if (string.IsNullOrEmpty(zf.Comment))
				{
					comment = string.Empty;
				}
				else
				{
					// The library returns the comment decoded as code page 437. Encoding it back
					// to 437 bytes recovers the raw bytes, which are then decoded with the system
					// default code page.
					comment = Encoding.Default.GetString(Encoding.GetEncoding(437).GetBytes(zf.Comment));
				}
				ZipEntry currentEntry = null;
				foreach (ZipEntry entry in zf)
				{
					// The extension test ignores case, so an entry named "SCRIPT.SQL" is counted. A
					// second .sql entry throws ArgumentException, which UpdateFileInfo reports as
					// "several SQL files in archive".
					if (String.Compare(Path.GetExtension(entry.FileName), ".sql", true) == 0)
					{
						if (currentEntry != null)
						{
							throw new ArgumentException();
						}
						currentEntry = entry;
					}
				}

				// An archive with no .sql entry shows the error text in place of a file name and
				// raises no exception.
				if (currentEntry == null)
				{
					fileNameInArchive = DbErrorsRes.ErrorNoSqlInArchive;
					encoding = Encoding.Default;
					return;
				}
				fileNameInArchive = currentEntry.FileName;

				if (currentEntry.UsesEncryption)
				{
					// The prompt repeats until a password passes CheckZipPassword or the dialog is
					// closed without OK. On cancel the password stays empty and the encrypted entry,
					// which cannot be read without it, is not opened: the default encoding is taken.
					while (true)
					{
						CustomValueEditor passwordEditor = new CustomValueEditor(string.Empty,
							string.Format(ProviderSR.ZipPassword_Text, Path.GetFileName(fileName)),	ProviderSR.ZipPassword_Caption,
							GlossaryRes.OkButton);
						passwordEditor.UsePasswordChar = true;
						passwordEditor.ShowDialog();
						if (passwordEditor.DialogResult != DialogResult.OK)
						{
							passwordEditor.Dispose();
							encoding = Encoding.Default;
							return;
						}

						string newPass = (string) passwordEditor.Result;
						passwordEditor.Dispose();

						// The password is checked against the archive file before it is set on the
						// entry.
						if (ZipFile.CheckZipPassword(fileName, newPass))
						{
							password = newPass;
							currentEntry.Password = password;
							break;
						}

						ServiceManager.Messages.ShowWarning(this, ProviderSR.ZipPassword_Warning);
					}
				}

				using (Stream stream = currentEntry.OpenReader())
				{
					// Up to four leading bytes are passed to FileUtils.GetEncoding. An entry
					// shorter than two bytes, such as an empty one, falls back to the default
					// encoding.
					byte[] buffer = new byte[4];
					int readed = stream.Read(buffer, 0, 4);
					if (readed < 2)
					{
						encoding = Encoding.Default;
					}
					else
					{
						encoding = FileUtils.GetEncoding(buffer);
					}
				}
			}
		}

		protected override ICollection GetCustomDatabases(bool force)
		{
			// Without connection support the combo gets an empty list.
			if (wizard.ConnectionSupport == null)
			{
				return new string[0];
			}

			wizard.ConnectionSupport.Open();
			ArrayList databases = new ArrayList(wizard.ConnectionSupport.GetDatabaseNames(force));
			// "As in script" goes first, so a server with databases A and B yields [AsInScript, A,
			// B].
			databases.Insert(0, ProviderSR.AsInScript);
			return databases;
		}

		protected override void LoadStateInternal(bool reload)
		{
			base.LoadStateInternal(reload);
			// The checkbox and the default database are applied only on reload.
			if (!reload)
			{
				return;
			}
			if (this.chkCreateIfExists.Visible)
			{
				this.chkCreateIfExists.Checked = this.wizard.GetCreateDbIfNotExists();
			}
			// An empty database name falls back to running against the database named in the
			// script.
			if (String.IsNullOrEmpty(DatabaseName))
			{
				DatabaseControl.EditValue = ProviderSR.AsInScript;
			}
			UpdateWarningText();
		}

		
		private void UpdateWarningText()
		{
			// The warning shows for any item past index 1, or for typed text that matches no item
			// (index -1 with non-empty text). Indices 0 and 1 never show it.
			if (DatabaseControl.SelectedIndex > 1 || ((DatabaseControl.SelectedIndex == -1) && (DatabaseControl.EditValue != null) && (!String.IsNullOrEmpty(DatabaseControl.EditValue.ToString()))))
			{
				ShowWarningText(this.warningText);
			}
			else
			{
				ShowWarningText(null);
			}
		}
		
		private void ShowWarningText(string text)
		{
			if (String.IsNullOrEmpty(text))
			{
				this.pnPicture.Visible = false;
				this.lbWarningText.Visible = false;
				return;
			}

			// The 32x32 warning image is loaded once and kept for later calls.
			if (this.pnPicture.Image == null)
			{
				this.pnPicture.Image = XamlImage.Load(ShellImages.Warning, 32, 32, true);
			}
			this.pnPicture.Visible = true;
			this.lbWarningText.Visible = true;
			this.lbWarningText.Text = text;
			this.lbWarningText.BringToFront();
			// Places the label 6 pixels above the bottom edge. With a page height of 400 and a
			// label height of 50, Top becomes 344.
			this.lbWarningText.Top = (Size.Height - this.lbWarningText.Height - 6);
		}
		
		private string GetInitialDirectory()
		{
			// The registry value "DbImportFolder" is read, with the user's Documents folder as the
			// default.
			return RegUtils.GetDirectoryFromRegistry(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DbImportFolder", true);
		}

		/// <summary>
		/// Initializes the component.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbArchiveComment = new DevExpress.XtraEditors.LabelControl();
			this.edArchiveCommnent = new DevExpress.XtraEditors.MemoEdit();
			this.gbArchiveInfo = new DevExpress.XtraEditors.GroupControl();
			this.lbSqlFilename = new DevExpress.XtraEditors.LabelControl();
			this.chkCreateIfExists = new DevExpress.XtraEditors.CheckEdit();
			this.pnPicture = new System.Windows.Forms.PictureBox();
			this.lbWarningText = new DevExpress.XtraEditors.LabelControl();
			this.gbArchiveInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbFileName
			// 
			this.lbFileName.Location = new System.Drawing.Point(20, 61);
			this.lbFileName.TabIndex = 5;
			// 
			// edFileName
			// 
			this.edFileName.Location = new System.Drawing.Point(20, 77);
			this.edFileName.Size = new System.Drawing.Size(363, 21);
			this.edFileName.TabIndex = 6;
			// 
			// lbFileEncoding
			// 
			this.lbFileEncoding.Location = new System.Drawing.Point(20, 106);
			this.lbFileEncoding.Text = "SQL file &encoding:";
			this.lbFileEncoding.TabIndex = 9;
			// 
			// cbFileEncoding
			// 
			this.cbFileEncoding.Location = new System.Drawing.Point(20, 122);
			this.cbFileEncoding.Size = new System.Drawing.Size(448, 22);
			this.cbFileEncoding.TabIndex = 10;
			this.cbFileEncoding.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			// 
			// lbArchiveComment
			// 
			this.lbArchiveComment.AutoSize = true;
			this.lbArchiveComment.Location = new System.Drawing.Point(10, 40);
			this.lbArchiveComment.Name = "lbArchiveComment";
			this.lbArchiveComment.Size = new System.Drawing.Size(56, 13);
			this.lbArchiveComment.TabIndex = 1;
			this.lbArchiveComment.Text = "Co&mment:";
			// 
			// edArchiveCommnent
			// 
			this.edArchiveCommnent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.edArchiveCommnent.Location = new System.Drawing.Point(8, 56);
			this.edArchiveCommnent.Name = "edArchiveCommnent";
			this.edArchiveCommnent.Properties.ReadOnly = true;
			this.edArchiveCommnent.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.edArchiveCommnent.Size = new System.Drawing.Size(430, 78);
			this.edArchiveCommnent.TabIndex = 2;
			this.edArchiveCommnent.Properties.WordWrap = false;
			// 
			// gbArchiveInfo
			// 
			this.gbArchiveInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.gbArchiveInfo.Controls.Add(this.lbSqlFilename);
			this.gbArchiveInfo.Controls.Add(this.edArchiveCommnent);
			this.gbArchiveInfo.Controls.Add(this.lbArchiveComment);
			this.gbArchiveInfo.Location = new System.Drawing.Point(11, 168);
			this.gbArchiveInfo.Name = "gbArchiveInfo";
			this.gbArchiveInfo.Size = new System.Drawing.Size(466, 138);
			this.gbArchiveInfo.TabIndex = 11;
			this.gbArchiveInfo.TabStop = false;
			this.gbArchiveInfo.Text = "Archive information:";
			this.gbArchiveInfo.Visible = false;
			// 
			// lbSqlFilename
			// 
			this.lbSqlFilename.AutoSize = true;
			this.lbSqlFilename.Location = new System.Drawing.Point(10, 26);
			this.lbSqlFilename.Name = "lbSqlFilename";
			this.lbSqlFilename.Size = new System.Drawing.Size(71, 13);
			this.lbSqlFilename.TabIndex = 0;
			this.lbSqlFilename.Text = "SQL file name:";
			// 
			// chkCreateIfExists
			// 
			this.chkCreateIfExists.Name = "chkCreateIfExists";
			this.chkCreateIfExists.Text = "Create database if not e&xists";
			this.chkCreateIfExists.Size = new System.Drawing.Size(215, 13);
			this.chkCreateIfExists.TabIndex = 4;
			this.chkCreateIfExists.Location = new System.Drawing.Point(260, 55);
			this.chkCreateIfExists.Visible = false;
			this.chkCreateIfExists.Dock = DockStyle.Fill;
			// 
			// pnPicture
			// 
			this.pnPicture.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.pnPicture.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.pnPicture.Location = new System.Drawing.Point(20, 355);
			this.pnPicture.Name = "pnPicture";
			this.pnPicture.Size = new System.Drawing.Size(32, 32);
			this.pnPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pnPicture.TabIndex = 0;
			this.pnPicture.Visible = false;
			// 
			// lbWarningText
			// 
			this.lbWarningText.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right));
			this.lbWarningText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.lbWarningText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.lbWarningText.Name = "lbWarningText";
			this.lbWarningText.Location = new System.Drawing.Point(60, 356);
			this.lbWarningText.Size = new System.Drawing.Size(400, 50);
			this.tlpConnectionDatabasePanel.ColumnCount = 2;
			this.tlpConnectionDatabasePanel.RowCount = 3;
			this.tlpConnectionDatabasePanel.RowStyles.Add(new RowStyle());
			this.tlpConnectionDatabasePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			this.tlpConnectionDatabasePanel.Controls.Add(this.chkCreateIfExists, 1, 2);

			// 
			// ExecuteScriptConnectionPage
			// 
			this.Name = "ExecuteScriptConnectionPage";
			this.Controls.Add(this.gbArchiveInfo);
			this.Controls.Add(this.pnPicture);
			this.Controls.Add(this.lbWarningText);
			this.Size = new System.Drawing.Size(488, 400);
			this.gbArchiveInfo.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		
		/// <summary>
		/// Replaces the designer texts with resource strings, so it must run after
		/// InitializeComponent.
		/// </summary>
		private void InitializeLocalization()
		{
			this.lbFileEncoding.Text = ProviderRes.ExecuteScriptConnectionPage_lbFileEncoding_Text;
			this.lbArchiveComment.Text = ProviderRes.ExecuteScriptConnectionPage_lbArchiveComment_Text;
			this.gbArchiveInfo.Text = ProviderRes.ExecuteScriptConnectionPage_gbArchiveInfo_Text;
			this.lbSqlFilename.Text = ProviderRes.ExecuteScriptConnectionPage_lbSqlFilename_Text;
			this.chkCreateIfExists.Text = ProviderRes.ExecuteScriptConnectionPage_chkCreateIfExists_Text;
		}
		#endregion

		#region Event Handlers
		
		private void cbDatabase_EditValueChanged(object sender, EventArgs e)
		{
			// With no database chosen, "as in script" is added if it is missing and then selected.
			// It is inserted at index 1 when the list already has items and at index 0 when it is
			// empty.
			if (!DatabaseControl.HasSelectedDatabase)
			{
				if (!DatabaseControl.Properties.Items.Contains(ProviderSR.AsInScript))
				{
					DatabaseControl.Properties.Items.Insert(DatabaseControl.Properties.Items.Count == 0 ? 0 : 1, ProviderSR.AsInScript);
				}
				DatabaseControl.SelectedItem = ProviderSR.AsInScript;
			}
			this.UpdateWarningText();
		}

		private void cbDatabase_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Creating the database makes no sense when the script's own database is used, so the
			// checkbox is disabled then.
			this.chkCreateIfExists.Enabled = (DatabaseControl.SelectedItem != ProviderSR.AsInScript);
		}

		#endregion

	}
}
