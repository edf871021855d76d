using System;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.UI.Interfaces;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Wizards;
using Xunit;

/// <summary>The wizards and the options page opened the way the host opens them, under Xvfb, with no server.</summary>
public class WizardTests
{
  static readonly Assembly Backend = typeof(SchemaExport).Assembly;

  // The host's part: [IocRegistration] classes register into the SQL Server container; the provider lists databases.
  static WizardTests()
  {
    var builder = new IocContainerBuilder((IocContainer)ServiceManager.GetContainer(Constants.SqlProviderId));
    foreach (Type type in Backend.GetTypes())
      if (type.IsDefined(typeof(IocRegistrationAttribute), false))
        ((IIocModuleRegistration)Activator.CreateInstance(type)).Register(builder);
    builder.Register<DatabaseComboBoxPresenter, IDatabaseComboBoxPresenter>();
  }

  static T Create<T>(string typeName) => (T)Activator.CreateInstance(Backend.GetType(typeName, true), true);

  static Button Button(Wizard wizard, string name) => (Button)((Form)wizard.Window).Controls.Find(name, true)[0];

  static void Open(Control page)
  {
    using (var form = new Form())
    {
      form.Controls.Add(page);
      form.Show();
      (page as WizardPage)?.LoadState();
      Application.DoEvents();
    }
  }

  [Fact]
  public void GenerateScriptWizard_OpensItsPagesAndStopsAtTheConnectionWithoutOne()
  {
    var wizard = Create<SchemaExportWizard>("SqlSchemaExportWizards.SqlGenerateScriptWizard");
    wizard.Execute();
    try
    {
      Assert.IsType<SchemaExportConnectionPage>(wizard.CurrentPage);
      // No server, so no connection to choose: the page does not let the wizard go on.
      Assert.False(Button(wizard, "btnNext").Enabled);
      Button(wizard, "btnNext").PerformClick();
      Assert.Equal("PageSchemaConnection", wizard.CurrentPageId);
      foreach (Type page in new[] { typeof(DdlOptionsPage), typeof(ErrorOptionsPage), typeof(SchemaExportFinishPage) })
        Open((Control)Activator.CreateInstance(page, wizard));
    }
    finally
    {
      ((Form)wizard.Window).Close();
    }
  }

  [Fact]
  public void ExecuteScriptWizard_OpensItsFilePageAndWaitsForFileAndConnection()
  {
    var wizard = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<ExecuteScriptWizard>();
    Assert.Equal("SqlExecuteScriptWizard", wizard.GetType().Name);
    wizard.Execute();
    try
    {
      Assert.Equal("PageExecuteScriptFile", wizard.CurrentPageId);
      Assert.IsType<ExecuteScriptConnectionPage>(wizard.CurrentPage);
      Assert.False(Button(wizard, "btnAction").Enabled);
    }
    finally
    {
      ((Form)wizard.Window).Close();
    }
  }

  [Fact]
  public void OptionsPage_EditsBothGroupsAndSavesOnlyWhenApplied()
  {
    var page = Create<ProfileDdlOptionsControl>("SqlGenerateScriptOptions.SqlGenerateScriptOptionPage");
    IOptionGroup saved = ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptsWizard");
    bool before = (bool)saved.GetValue("GenerateComments");
    using (var form = new Form())
    {
      form.Controls.Add(page);
      form.Show();
      page.LoadToControls();
      var profiles = (DevExpress.XtraEditors.ComboBoxEdit)typeof(ProfileDdlOptionsControl).GetField("cbOptionsProfile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
      Assert.Equal(2, profiles.Properties.Items.Count);
      var edited = (IOptionGroup)profiles.SelectedItem;
      Assert.Equal("SqlServerGenerateScriptsWizard", edited.GetType().Name);
      edited.SetValue("GenerateComments", !before);
      Assert.Equal(before, saved.GetValue("GenerateComments"));
      page.ApplyChanges();
    }
    Assert.Equal(!before, saved.GetValue("GenerateComments"));
    saved.SetValue("GenerateComments", before);
  }

  [Fact]
  public void OptionAttributes_NameKeysTheResourceClassesHold()
  {
    const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
    foreach (Type type in Backend.GetTypes())
      foreach (MemberInfo member in type.GetMembers(all))
        foreach (StringResourceAttribute attribute in member.GetCustomAttributes(typeof(StringResourceAttribute), true))
          Assert.True(attribute.ResourceType.GetProperty(attribute.Key) != null, type.Name + "." + member.Name + ": " + attribute.ResourceType.Name + "." + attribute.Key);
  }
}
