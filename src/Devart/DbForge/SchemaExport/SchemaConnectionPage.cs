/*
 * A wizard page for choosing the connection, database and SQL file, which keeps these values on
 * the owning SchemaWizard. Its properties read and write the wizard directly and cast Wizard each
 * time, so the page must be hosted by a SchemaWizard. A flag records whether the file name came
 * from the browse dialog. A file-name change clears it, and OnBrowse sets it only after
 * base.OnBrowse returns OK, so a name picked in the dialog keeps it set. SaveState copies the
 * control texts back into the wizard.
 */
using DevExpress.XtraEditors;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Devart.Shell.Forms;
using Devart.Shell.Interfaces;
using Devart.Shell.Utils;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

namespace Devart.DbForge.SchemaExport
{
  public abstract class SchemaConnectionPage : ConnectionPage
  {
    /// <summary>
    /// True from a successful browse until the next file-name change.
    /// </summary>
    bool isWindowsCheckFile = false;
    public SchemaConnectionPage(IWizard wizard)
      : base(wizard)
    {
      InitializeComponent();
    }

    protected bool nameChanged = false;

    protected bool IsWindowsCheckFile
    {
      get
      {
        return isWindowsCheckFile;
      }
    }

    protected override FileDialog FileDialog
    {
      get
      {
        // Each access builds a new open dialog with the SQL file filter.
        FileDialog fileDialog =  new OpenFileDialog();
        fileDialog.Filter = DbStringsRes.SqlFileFilter;
        return fileDialog;
      }
    }

    protected override string DatabaseName
    {
      get
      {
        return ((SchemaWizard)Wizard).DatabaseName;
      }
      set
      {
        ((SchemaWizard)Wizard).DatabaseName = value; 
      }
    }

    protected override string ConnectionName
    {
      get
      {
        return ((SchemaWizard)Wizard).ConnectionName;
      }
      set
      {
        ((SchemaWizard)Wizard).ConnectionName = value;
      }
    }

    protected override Encoding FileEncoding
    {
      get
      {
        return ((SchemaWizard)Wizard).FileEncoding;
      }
      set
      {
        ((SchemaWizard)Wizard).FileEncoding = value;
      }
    }

    protected override bool CustomDatabases 
    {
      get 
      {
        return ((SchemaWizard)Wizard).CustomDatabases;
      } 
    }

    protected override void LoadStateInternal(bool reload)
    {
      base.LoadStateInternal(reload);
      // A non-reload call does only the base handling.
      if (!reload)
        return;
      DatabaseControl.Enabled = ((SchemaWizard)Wizard).AllowDatabaseSelection;
      // Each reload resets CanContinue to false.
      CanContinue = false;
      string fileName = ((SchemaWizard)Wizard).FileName;
      // With no stored file name the dialog starts in the folder a subclass remembered, else in the
      // documents folder; otherwise it starts in the stored file's folder.
      initialDirectory = string.IsNullOrEmpty(fileName) ? initialDirectory ?? RegUtils.GetApplicationDocumentsDirectory(true) : System.IO.Path.GetDirectoryName(fileName);
    }

    protected override void OnFileNameChanged()
    {
      isWindowsCheckFile = false;
      base.OnFileNameChanged();
    }

    /// <summary>
    /// True only while OnBrowse runs the base browse, so handlers that fire during it can tell a
    /// dialog-driven change from a typed one.
    /// </summary>
    protected bool autoChanging = false;

    protected override DialogResult OnBrowse()
    {
      autoChanging = true;
      DialogResult result = base.OnBrowse();
      if (result == DialogResult.OK)
        isWindowsCheckFile = true;
      autoChanging = false;
      return result;
    }

    public override void SaveState()
    {
      base.SaveState();
      var schemaWizard = Wizard as SchemaWizard;
      schemaWizard.ConnectionName = ConnectionControl.Text;
      schemaWizard.FileName = edFileName.Text;
      schemaWizard.DatabaseName = DatabaseControl.Text;
    }

    protected override System.Collections.ICollection GetCustomDatabases(bool force)
    {
      // The force flag is passed to the wizard unchanged.
      return ((SchemaWizard)Wizard).GetDatabases(force);
    }

    private void InitializeComponent()
    {
      SuspendLayout();
      Location = new Point(0, 72);
      Name = "SchemaConnectionPage";
      Size = new Size(488, 344);
      ResumeLayout(false);
    }
  }
}
