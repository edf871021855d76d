using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Wizards;
using Mono.Data.Sqlite;
using Xunit;

/// <summary>The wizards and the options page, opened from the host window the way its user opens them, under Xvfb.</summary>
public class WizardTests : IDisposable
{
  static readonly Assembly Backend = typeof(SchemaExport).Assembly;
  static readonly List<string> Messages = new List<string>();
  static readonly Timer timer = new Timer { Interval = 100 };

  static WizardTests()
  {
    Host.Program.Load();
    // The modal message boxes of the stand-in shell, while a test of this class runs: each is recorded and answered with its button named Answer, or else its first.
    timer.Tick += (s, e) =>
    {
      foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
      {
        Messages.Add(box.GetType().Name + ": " + string.Join(" ", AllControls(box).OfType<Label>().Select(l => l.Text)));
        if (box is Devart.DbForge.UI.CommadLineSettingsEditor.CmdSettingsEditorForm editor)
          Messages.Add(editor.CommandText);
        if (box.GetType() == typeof(Form))
          AllControls(box).OfType<Button>().OrderBy(b => b.Text != Answer).First().PerformClick();
        else
          box.Close();
      }
    };
  }

  // Each test starts as a user who has not run the wizard before: no remembered session settings (the timestamp).
  public WizardTests()
  {
    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(ServiceManager.Shell.GetRegistryRoot(Microsoft.Win32.RegistryHive.CurrentUser) + "Session Manager", false);
    timer.Start();
  }

  public void Dispose() => timer.Stop();

  static IEnumerable<Control> AllControls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

  // A server folder with the database shop: one table and two rows, then what the sql adds.
  static string Server(string sql = "")
  {
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "shop.db")))
    {
      connection.Open();
      using (var command = new SqliteCommand("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL); INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob');" + sql, connection))
        command.ExecuteNonQuery();
    }
    return folder;
  }

  static T Create<T>(string typeName) => (T)Activator.CreateInstance(Backend.GetType(typeName, true), true);

  static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

  static void Pump(int times = 5)
  {
    for (int i = 0; i < times; i++)
    {
      Application.DoEvents();
      System.Threading.Thread.Sleep(20);
    }
  }

  /// <summary>The host's main window with a connection to the folder's server; a menu item clicked opens its wizard.</summary>
  static Form HostWindow(string folder)
  {
    var window = (Form)Activator.CreateInstance(typeof(Host.Program).Assembly.GetType("Host.MainForm", true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
      new object[] { new[] { "Data Source=" + folder + ";Initial Catalog=shop" } }, null);
    window.Show();
    return window;
  }

  static Form Click(Form window, string menu, string item)
  {
    var before = Application.OpenForms.Cast<Form>().ToList();
    ((MenuStrip)window.MainMenuStrip).Items.Cast<ToolStripMenuItem>().First(m => m.Text == menu).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
    Pump();
    return Application.OpenForms.Cast<Form>().Except(before).Single();
  }

  static void Press(Form wizard, string button)
  {
    Find<Button>(wizard, button).PerformClick();
    Pump();
  }

  /// <summary>Walks the Generate Script wizard from the connection page to its end: Next on every page, then the action.</summary>
  static void Generate(Form wizard, string folder, string name, string log = null)
  {
    Find<ComboBox>(wizard, "cbConnection").SelectedItem = Path.GetFileName(folder);
    Find<ComboBox>(wizard, "cbDatabase").SelectedItem = "shop";
    Find<TextBox>(wizard, "edPath").Text = folder;
    Find<TextBox>(wizard, "edFileName").Text = name;
    for (int i = 0; i < 5 && Find<Button>(wizard, "btnNext").Enabled; i++)
    {
      Press(wizard, "btnNext");
      if (log != null && wizard.Controls.Find("edLogFile", true).FirstOrDefault()?.Visible == true)
      {
        Find<CheckBox>(wizard, "chkWriteLog").Checked = true;
        Find<TextBox>(wizard, "edLogFile").Text = log;
      }
    }
    Press(wizard, "btnAction");
    for (int i = 0; i < 200 && !Find<Button>(wizard, "btnAction").Text.Contains("Finish"); i++)
      Pump(1);
  }

  /// <summary>The objects page of the Generate Script wizard, for the folder's database shop: its tree.</summary>
  static TreeView ObjectsTree(Form wizard, string folder)
  {
    Find<ComboBox>(wizard, "cbConnection").SelectedItem = Path.GetFileName(folder);
    Find<ComboBox>(wizard, "cbDatabase").SelectedItem = "shop";
    Press(wizard, "btnNext");
    return Find<TreeView>(wizard, "hcObjects");
  }

  [Fact]
  public void GenerateScript_FromTheDatabaseMenu_ExportsStructureAndDataAndOpensTheScript()
  {
    string folder = Server();
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      var tree = ObjectsTree(wizard, folder);
      // The objects page shows the database's folders and objects, all checked.
      TreeNode tables = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Tables");
      tables.Expand();
      Assert.Equal(new[] { "dbo.Customers" }, tables.Nodes.Cast<TreeNode>().Select(n => n.Text));
      Assert.True(tables.Checked && tables.Nodes[0].Checked);
      Press(wizard, "btnBack");

      Generate(wizard, folder, "shop");
      string file = Directory.GetFiles(folder, "shop*.sql").Single();
      Assert.Matches(@"shop \d{8} \d{4}\.sql$", file);
      string script = File.ReadAllText(file);
      Assert.Contains("USE [shop]", script);
      Assert.Contains("CREATE TABLE Customers", script);
      Assert.Contains("(2, 'Bob')", script);
      AllControls(wizard).OfType<FinishPage>().Single().OpenResultCheckBox.Checked = true;
      Press(wizard, "btnAction");
      Assert.Contains(ServiceManager.Documents, d => d.Moniker == file && d.Text == script);
    }
    finally
    {
      window.Close();
    }
  }

  // Choosing objects: the tree had no check boxes (NodeCheckMode.Shift), and unchecking "All objects" closed the program (OSHC:566).
  [Theory]
  [InlineData(false)]
  [InlineData(true)]
  public void GenerateScript_ExportsOnlyTheCheckedTable(bool uncheckAllObjects)
  {
    string folder = Server("CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Total INT); INSERT INTO Orders VALUES (7, 20)");
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      var tree = ObjectsTree(wizard, folder);
      Assert.True(tree.CheckBoxes);
      TreeNode tables = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Tables");
      tables.Expand();
      if (uncheckAllObjects)
      {
        var allObjects = Find<CheckBox>(wizard, "chkAllObjects");
        allObjects.Checked = false;
        Assert.Equal(CheckState.Unchecked, allObjects.CheckState);
        tables.Nodes[0].Checked = true;
        Assert.Equal(CheckState.Indeterminate, allObjects.CheckState);
      }
      else
        tables.Nodes[1].Checked = false;
      Press(wizard, "btnBack");

      Generate(wizard, folder, "shop");
      string script = File.ReadAllText(Directory.GetFiles(folder, "shop*.sql").Single());
      Assert.Contains("CREATE TABLE Customers", script);
      Assert.Contains("(2, 'Bob')", script);
      Assert.DoesNotContain("Orders", script);
      Press(wizard, "btnAction");
    }
    finally
    {
      window.Close();
    }
  }

  // Checking a view back, with Tables still all checked, makes Views mean all views again, not a list of names.
  [Fact]
  public void GenerateScript_ACollectionCheckedAgainMeansAllItsObjects()
  {
    string folder = Server("CREATE VIEW Names AS SELECT Name FROM Customers");
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      TreeNode views = ObjectsTree(wizard, folder).Nodes.Cast<TreeNode>().Single(n => n.Text == "Views");
      views.Expand();
      views.Nodes[0].Checked = false;
      views.Nodes[0].Checked = true;
      IDictionary<string, List<string>> selected = AllControls(wizard).OfType<ObjectSelectHierarchyControl>().Single().SelectedObjects;
      Assert.Empty(selected["View"]);
      Assert.Empty(selected["Table"]);
    }
    finally
    {
      window.Close();
    }
  }

  // SGSW:182-204 dropped the output-file callback: a script already at the target was replaced without asking.
  [Fact]
  public void GenerateScript_AsksBeforeReplacingAnExistingScript()
  {
    string folder = Server();
    File.WriteAllText(Path.Combine(folder, "shop.sql"), "old");
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Find<CheckBox>(wizard, "chkAppendTimestamp").Checked = false;
      Messages.Clear();
      Generate(wizard, folder, "shop");
      Assert.Contains(Messages, m => m.Contains("shop.sql' already exists"));
      Press(wizard, "btnAction");
    }
    finally
    {
      window.Close();
    }
  }

  // EOP:127 made a relative log name rooted ("/a.log"); the engine resolves a relative one against the output folder.
  [Fact]
  public void GenerateScript_RelativeLogFileIsWrittenBesideTheScriptAndOpens()
  {
    string folder = Server();
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Generate(wizard, folder, "shop", "a.log");
      Assert.Contains("Exported 2 rows of Customers", File.ReadAllText(Path.Combine(folder, "a.log")));
      // Open Log File shows the log in a document window of the shell (Process.Start on a .log ended the program here).
      AllControls(wizard).OfType<Button>().Single(b => b.Text == "Open Log File").PerformClick();
      Assert.Contains("Exported 2 rows of Customers", ServiceManager.Documents.Single(d => d.Moniker == Path.Combine(folder, "a.log")).Text);
      Press(wizard, "btnAction");
    }
    finally
    {
      window.Close();
    }
  }

  // SECP:430-440: toggling "Append timestamp" put the database's name back over a typed one; the stamp belongs to the extension label only.
  [Fact]
  public void GenerateScript_TypedFileNameIsKeptWhenTheTimestampIsToggled()
  {
    var window = HostWindow(Server());
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Find<TextBox>(wizard, "edFileName").Text = "mybackup";
      Find<CheckBox>(wizard, "chkAppendTimestamp").Checked = false;
      Assert.Equal("mybackup.sql", Find<TextBox>(wizard, "edFileName").Text + Find<Label>(wizard, "lbExtension").Text);
      Find<CheckBox>(wizard, "chkAppendTimestamp").Checked = true;
      Assert.Matches(@"^mybackup \d{8} \d{4}\.sql$", Find<TextBox>(wizard, "edFileName").Text + Find<Label>(wizard, "lbExtension").Text);
      Press(wizard, "btnCancel");
    }
    finally
    {
      window.Close();
    }
  }

  // The button the modal-box answerer presses when a box has it; otherwise the first.
  static string Answer;

  // SEW:1746 took "Yes" (ignore this error) for "ignore all" and let "Ignore all" ask again at the next error.
  [Theory]
  [InlineData("Yes", 3)]
  [InlineData("Ignore All Errors", 1)]
  public void GenerateScript_ErrorPrompt_YesIgnoresOneErrorIgnoreAllTheRest(string answer, int prompts)
  {
    // Two tables whose rows the server cannot read: a computed column fails on the stored value; and a view it cannot describe (its table is gone).
    string folder = Server("CREATE TABLE T2 (X INT); CREATE VIEW V AS SELECT X FROM T2; DROP TABLE T2; CREATE TABLE A (Doc TEXT); CREATE TABLE B (Doc TEXT); INSERT INTO A VALUES ('x'); INSERT INTO B VALUES ('x'); " +
      "ALTER TABLE A ADD COLUMN Tag AS (json(Doc)); ALTER TABLE B ADD COLUMN Tag AS (json(Doc))");
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Messages.Clear();
      Answer = answer;
      Generate(wizard, folder, "shop");
      Assert.Equal(prompts, Messages.Count(m => m.Contains("Error exporting")));
      Assert.Contains("(2, 'Bob')", File.ReadAllText(Directory.GetFiles(folder, "shop*.sql").Single()));
      Press(wizard, "btnAction");
    }
    finally
    {
      Answer = null;
      window.Close();
    }
  }

  // Job 6; the file name comes from the database of the explorer's connection (SECP:311 looked it up in an empty list).
  [Fact]
  public void GenerateScript_SaveAsCommandLine_ShowsACommandTheHostRuns()
  {
    string folder = Server();
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Find<TextBox>(wizard, "edPath").Text = folder;
      Press(wizard, "btnNext");
      Messages.Clear();
      Press(wizard, "btnCommandLine");
      string command = Messages.Last();
      // The output file is named without the page's timestamp: a command line run stamps it with the time of its own run.
      Assert.StartsWith("/script /connection:\"Data Source=" + folder + ";Initial Catalog=shop\" /database:shop /outputfile:\"" + Path.Combine(folder, "shop.sql") + "\"", command);
      string[] args = System.Text.RegularExpressions.Regex.Matches(command, "/\\w+:\"[^\"]*\"|\\S+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value.Replace("\"", "")).ToArray();
      Assert.Equal(0, Host.Program.Main(args));
      Assert.Contains("CREATE TABLE Customers", File.ReadAllText(args[3].Substring("/outputfile:".Length)));
      Press(wizard, "btnCancel");
    }
    finally
    {
      window.Close();
    }
  }

  // Job 7: Tools > Options > Generate Script > General edits the wizard's group; the next wizard run uses what was applied.
  [Fact]
  public void OptionsPage_AppliedWizardOptionsReachTheNextExport()
  {
    var page = (ProfileDdlOptionsControl)Activator.CreateInstance(ServiceManager.Options.OptionPages.Single(p => p.Value.Name == "SqlGenerateScriptOptionPage").Value, true);
    IOptionGroup saved = ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptsWizard");
    using (var form = new Form())
    {
      form.Controls.Add(page);
      form.Show();
      page.LoadToControls();
      var profiles = (DevExpress.XtraEditors.ComboBoxEdit)typeof(ProfileDdlOptionsControl).GetField("cbOptionsProfile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
      Assert.Equal(2, profiles.Properties.Items.Count);
      var edited = (IOptionGroup)profiles.SelectedItem;
      Assert.Equal("SqlServerGenerateScriptsWizard", edited.GetType().Name);
      edited.SetValue("ScriptUseDatabase", false);
      Assert.True((bool)saved.GetValue("ScriptUseDatabase"));
      page.ApplyChanges();
    }
    string folder = Server();
    var window = HostWindow(folder);
    try
    {
      Form wizard = Click(window, "Database", "Generate Script...");
      Generate(wizard, folder, "shop");
      Assert.DoesNotContain("USE [shop]", File.ReadAllText(Directory.GetFiles(folder, "shop*.sql").Single()));
      Press(wizard, "btnAction");
    }
    finally
    {
      saved.SetValue("ScriptUseDatabase", true);
      window.Close();
    }
  }

  static Button Button(Wizard wizard, string name) => (Button)((Form)wizard.Window).Controls.Find(name, true)[0];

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
  public void OptionAttributes_NameKeysTheResourceClassesHold()
  {
    const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
    foreach (Type type in Backend.GetTypes())
      foreach (MemberInfo member in type.GetMembers(all))
        foreach (StringResourceAttribute attribute in member.GetCustomAttributes(typeof(StringResourceAttribute), true))
          Assert.True(attribute.ResourceType.GetProperty(attribute.Key) != null, type.Name + "." + member.Name + ": " + attribute.ResourceType.Name + "." + attribute.Key);
  }
}
