/*
 * Execute-script wizard preset for SQL Server: the constructor fixes the provider, the database
 * caption and ignoreAll, and CreatePage adds a warning to the script file page.
 */
namespace Devart.DbForge.SchemaExport.SqlServer
{
  using Shell.Wizards;
  using DbForge.SqlServer;

  public class SqlExecuteScriptWizard : ExecuteScriptWizard
  {
    public SqlExecuteScriptWizard()
      : base()
    {
      ignoreAll = true;
      Provider = Constants.SqlProviderId;
      DatabaseCaption = MsSqlRes.SqlDataConnectionEditor_lbDatabase_Text;
    }

    protected override WizardPage CreatePage()
    {
      WizardPage result = base.CreatePage();

      if(result.Id == "PageExecuteScriptFile")
        ((ExecuteScriptConnectionPage)result).WarningText = MsSqlSR.WarningExecuteToSchema;

      return result;
    }
  }
}
