/*
 * Drives the Execute Script wizard through the UI the host builds, against SQLite files in a fresh
 * temporary folder that a connection in the explorer points at. Server makes that folder and
 * connection, and Open invokes the command and takes the wizard out of its form. Fill sets the
 * file page's controls, and Run presses the action button and pumps messages until the finish page
 * shows. Answer handles the modal windows that open in between by means of a timer. Afterwards
 * each fact reads the database back directly with SQLite to check what the script did, and Dispose
 * removes the connections the fact added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Devart.Shell.Wizards;
using Mono.Data.Sqlite;
using Xunit;

// Jobs 2 and 6: the Execute Script wizard opened from File > Execute Script as the host opens it, its file page filled
// in as the user fills it, under Xvfb, on a stand-in server in a temporary folder.
public class ExecuteScriptWizardTests : IDisposable
{
  /// <summary>
  /// Connections added by Server in this instance, so that Dispose removes exactly these from the
  /// explorer.
  /// </summary>
  readonly List<IDataConnection> connections = new List<IDataConnection>();

  /// <summary>
  /// Loads the host once for the class before any fact runs, because every fact needs the commands
  /// and containers it registers.
  /// </summary>
  static ExecuteScriptWizardTests()
  {
    global::Host.Program.Load();
  }

  // A server folder with the database shop (one table, one row) and a connection to it in the explorer.
  string Server()
  {
    // A random name gives each call its own folder, so facts never share a database file.
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    // Query opens shop.db in the folder, which SQLite creates on first open, and writes the table
    // and its first row.
    Query(folder, "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL); INSERT INTO Customers VALUES (1, 'Ann')");
    // GetType with true throws when the type is absent instead of returning null.
    Type connection = typeof(global::Host.Program).Assembly.GetType("Host.Connection", true);
    // The connection string names the folder as data source and shop as catalog, matching the
    // shop.db file that Query writes.
    connections.Add((IDataConnection)Activator.CreateInstance(connection, "Data Source=" + folder + ";Initial Catalog=shop", null));
    // Adding it to the explorer's list is what lets Fill later select this connection by the
    // folder's name.
    ServiceManager.Connections.Add(connections.Last());
    return folder;
  }

  // The explorer gets back the connections it had, for the tests that follow.
  public void Dispose() => connections.ForEach(ServiceManager.Connections.Remove);

  /// <summary>
  /// Runs one statement on &lt;database&gt;.db in the folder and returns the first column of the
  /// first row, or null when there is no row. The connection is closed again before returning, so
  /// the file is not held open between wizard runs.
  /// </summary>
  static object Query(string folder, string sql, string database = "shop")
  {
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, database + ".db")))
    {
      connection.Open();
      using (var command = new SqliteCommand(sql, connection))
        return command.ExecuteScalar();
    }
  }

  /// <summary>
  /// Walks the base types because GetField does not return private fields declared on a base class.
  /// If no level has the name, it throws MissingFieldException.
  /// </summary>
  static T Field<T>(object owner, string name)
  {
    for (Type type = owner.GetType(); type != null; type = type.BaseType)
    {
      FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
      if (field != null)
        return (T)field.GetValue(owner);
    }
    throw new MissingFieldException(name);
  }

  /// <summary>
  /// A name that GetProperty does not find leaves null, and the call then throws.
  /// </summary>
  static T Property<T>(object owner, string name) =>
    (T)owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

  /// <summary>
  /// Searches every nested control of the wizard's form by name and takes the first match; an
  /// absent name throws.
  /// </summary>
  static Button Button(Wizard wizard, string name) => (Button)((Form)wizard.Window).Controls.Find(name, true)[0];

  // File > Execute Script: the command's handler opens the wizard modeless.
  static ExecuteScriptWizard Open()
  {
    // First throws if no command has this id.
    Command command = ServiceManager.Commands.Commands.First(c => c.Id == "ExecuteScript");
    Assert.True(ServiceManager.Commands.Invoke(command, null));
    // Last picks the newest open form with this name.
    Form form = Application.OpenForms.Cast<Form>().Last(f => f.Name == "ExecuteScriptWizard");
    // The form keeps its wizard in a field named wizard, which is read through reflection.
    return Field<ExecuteScriptWizard>(form, "wizard");
  }

  // The file page as the user fills it: the file, the connection of the folder, the database.
  static void Fill(ExecuteScriptWizard wizard, string file, string folder, string database)
  {
    // The cast holds only while the wizard is still on its connection page.
    var page = (ExecuteScriptConnectionPage)wizard.CurrentPage;
    Property<ComboBox>(page, "ConnectionControl").SelectedItem = Path.GetFileName(folder);
    Field<TextBox>(page, "edFileName").Text = file;
    // The database is typed as text rather than picked from the list.
    Property<ComboBox>(page, "DatabaseControl").Text = database;
    // Pumps messages so the page handles the changes. For a zip, the password prompts appear here,
    // which is why Answer is set up before Fill.
    Application.DoEvents();
  }

  // Execute, then wait for the finish page.
  static void Run(ExecuteScriptWizard wizard)
  {
    Button(wizard, "btnAction").PerformClick();
    // At most 300 rounds of 50 ms, about 15 seconds, pass before the assertion reports that the
    // finish page was never reached.
    for (int i = 0; i < 300 && !(wizard.CurrentPage is FinishPage); i++)
    {
      Application.DoEvents();
      System.Threading.Thread.Sleep(50);
    }
    Assert.IsType<FinishPage>(wizard.CurrentPage);
  }

  // Answers the modal windows that open next, one answer each, in order; each answer gets the window and its text.
  static List<string> Answer(params Action<Form>[] answers)
  {
    // Filled as dialogs are seen, so the caller can inspect it after Fill or a click returns.
    var seen = new List<string>();
    // A Windows Forms timer ticks on the UI thread, so it still fires inside a modal dialog's own
    // message loop and can act on that dialog.
    var timer = new Timer { Interval = 50 };
    Form last = null;
    timer.Tick += (s, e) =>
    {
      // Takes the newest modal form other than the last one answered, so a dialog that has not
      // closed yet is not answered twice.
      Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f != last);
      // A dialog that is created but not yet shown is left for a later tick.
      if (dialog == null || !dialog.Visible)
        return;
      last = dialog;
      // The dialog's text is all its labels, nested ones included, joined by spaces. The count of
      // dialogs seen so far picks the answer to use.
      seen.Add(string.Join(" ", Controls(dialog).OfType<Label>().Select(l => l.Text)));
      answers[seen.Count - 1](dialog);
      // After the last answer the timer stops, and any later dialogs are left alone.
      if (seen.Count == answers.Length)
        timer.Stop();
    };
    timer.Start();
    return seen;
  }

  /// <summary>
  /// Depth-first: each control comes first, then all its descendants.
  /// </summary>
  static IEnumerable<Control> Controls(Control parent) =>
    parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

  /// <summary>
  /// Clicks the first button anywhere in the dialog whose caption equals the text exactly.
  /// </summary>
  static Action<Form> Press(string button) => dialog => Controls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();

  static Action<Form> Type(string text) => dialog =>
  {
    Controls(dialog).OfType<TextBox>().First().Text = text;
    Press("OK")(dialog);
  };

  static void Close(ExecuteScriptWizard wizard)
  {
    if (wizard.Window != null)
      ((Form)wizard.Window).Close();
  }

  static string Zip(string folder, string sql, string password)
  {
    // The script is written, packed into in.zip at the archive root (empty directory path), then
    // deleted, so only the zip is left in the folder.
    string input = Path.Combine(folder, "in.sql"), zip = Path.Combine(folder, "in.zip");
    File.WriteAllText(input, sql);
    // In this zip library, Password set before AddFile encrypts the entries added afterwards.
    using (var file = new Ionic.Zip.ZipFile { Password = password })
    {
      file.AddFile(input, string.Empty);
      file.Save(zip);
    }
    File.Delete(input);
    return zip;
  }

  [Fact]
  public void Job2_RunsAScriptFileAgainstTheChosenDatabase()
  {
    string folder = Server(), input = Path.Combine(folder, "in.sql");
    // GO ends the batch, the way SQL Server scripts separate batches.
    File.WriteAllText(input, "INSERT INTO Customers (Id, Name) VALUES (2, N'Bob')\nGO\n");
    ExecuteScriptWizard wizard = Open();
    try
    {
      Fill(wizard, input, folder, "shop");
      Run(wizard);
      Assert.Equal("Bob", Query(folder, "SELECT Name FROM Customers WHERE Id = 2"));
      Assert.Equal(SR.ExecuteScriptFinishPage_Successfully, ((FinishPage)wizard.CurrentPage).SummaryText);
    }
    finally
    {
      Close(wizard);
    }
  }

  [Fact]
  public void Job2_RunsTheScriptOfAZipWithThePasswordTheUserEnters()
  {
    string folder = Server(), zip = Zip(folder, "INSERT INTO Customers (Id, Name) VALUES (3, N'Cid')\nGO\n", "secret");
    ExecuteScriptWizard wizard = Open();
    try
    {
      // The first password prompt gets a wrong password, the warning that follows is closed with
      // OK, and the second prompt gets the right password.
      var prompts = Answer(Type("wrong"), Press("OK"), Type("secret"));
      Fill(wizard, zip, folder, "shop");
      // All three dialogs were shown and answered while Fill pumped messages.
      Assert.Equal(3, prompts.Count);
      // The second window is the wrong-password warning.
      Assert.Contains(ProviderSR.ZipPassword_Warning, prompts[1]);
      Run(wizard);
      Assert.Equal("Cid", Query(folder, "SELECT Name FROM Customers WHERE Id = 3"));
      Assert.Equal(SR.ExecuteScriptFinishPage_Successfully, ((FinishPage)wizard.CurrentPage).SummaryText);
    }
    finally
    {
      Close(wizard);
    }
  }

  [Fact]
  public void Job6_SaveAsCommandLineShowsTheExecuteCommand()
  {
    string folder = Server(), input = Path.Combine(folder, "in.sql");
    File.WriteAllText(input, "SELECT 1\n");
    ExecuteScriptWizard wizard = Open();
    try
    {
      Fill(wizard, input, folder, "shop");
      string text = null;
      // The command-line window is modal, so the timer reads its text and closes it while
      // PerformClick is still waiting.
      Answer(dialog => { text = ((Devart.DbForge.UI.CommadLineSettingsEditor.CmdSettingsEditorForm)dialog).CommandText; dialog.Close(); });
      Button(wizard, "btnCommandLine").PerformClick();
      Assert.StartsWith("/execute ", text);
      // The connection string is quoted as a whole because it contains a semicolon.
      Assert.Contains("/connection:\"Data Source=" + folder + ";Initial Catalog=shop\"", text);
      Assert.Contains("/database:shop", text);
      Assert.Contains("/inputfile:\"" + input + "\"", text);
    }
    finally
    {
      Close(wizard);
    }
  }

  [Fact]
  public void ErrorPaths_MissingFileWrongZipPasswordAndAFailingStatement()
  {
    string folder = Server(), missing = Path.Combine(folder, "none.sql");
    ExecuteScriptWizard wizard = Open();
    try
    {
      // A file that does not exist is refused on the file page.
      Fill(wizard, missing, folder, "shop");
      // Set up before the click; the click runs the page's check, and the warning it shows is
      // answered with OK.
      var warnings = Answer(Press("OK"));
      Button(wizard, "btnAction").PerformClick();
      Assert.Contains(string.Format(ErrorsRes.FileNotExists, missing), warnings.Single());
      // After the refusal the wizard stays on the file page.
      Assert.IsType<ExecuteScriptConnectionPage>(wizard.CurrentPage);

      // A zip whose password prompt is cancelled fails at its run, and nothing runs.
      string zip = Zip(folder, "INSERT INTO Customers (Id, Name) VALUES (4, N'Dee')\nGO\n", "secret");
      // Cancel closes the one password prompt that opens while Fill pumps messages, so the run
      // starts with no password.
      Answer(Press("Cancel"));
      Fill(wizard, zip, folder, "shop");
      Run(wizard);
      Assert.Equal(SR.ExecuteScriptFinishPage_Failed, ((FinishPage)wizard.CurrentPage).SummaryText);
      // Query returns null because the row with Id 4 was never inserted.
      Assert.Null(Query(folder, "SELECT Name FROM Customers WHERE Id = 4"));
    }
    finally
    {
      Close(wizard);
    }

    // A failing statement is counted, its error goes to the IDE's error list, and the wizard goes on to the next one:
    // errors are ignored in this wizard.
    string input = Path.Combine(folder, "in.sql");
    // The first batch names a table that does not exist; the second batch is valid and must still
    // run.
    File.WriteAllText(input, "INSERT INTO Nowhere VALUES (1)\nGO\nINSERT INTO Customers (Id, Name) VALUES (5, N'Eve')\nGO\n");
    // A new wizard is opened, since the previous one was closed.
    wizard = Open();
    try
    {
      Fill(wizard, input, folder, "shop");
      Run(wizard);
      Assert.Equal("Eve", Query(folder, "SELECT Name FROM Customers WHERE Id = 5"));
      Assert.Equal(SR.ExecuteScriptFinishPage_Failed, ((FinishPage)wizard.CurrentPage).SummaryText);
      // The result text includes the error count, 1.
      Assert.Contains("1", ((FinishPage)wizard.CurrentPage).ResultText);
      // The newest entry in the error list is the one this run added.
      IError error = ServiceManager.ErrorList[ServiceManager.ErrorList.Count - 1];
      Assert.Contains("Nowhere", error.Description);
      // The error's span is checked to start at Top 1, the line of the failing batch.
      Assert.Equal(1, error.Span.Top);
    }
    finally
    {
      Close(wizard);
    }
  }

  [Fact]
  public void CreateDatabase_MakesTheMissingTargetDatabaseBeforeTheScriptRuns()
  {
    string folder = Server(), input = Path.Combine(folder, "in.sql");
    File.WriteAllText(input, "CREATE TABLE Orders (Id INT)\nGO\nINSERT INTO Orders VALUES (7)\nGO\n");
    // Main runs as it would from the command line, without the wizard, and 0 is its success exit
    // code. The target database name contains a space.
    Assert.Equal(0, global::Host.Program.Main(new[] { "/execute", "/connection:Data Source=" + folder + ";Initial Catalog=shop",
      "/database:new db", "/inputfile:" + input, "/createdatabase" }));
    // The new database is a separate file, new db.db, in the same folder. ExecuteScalar returns
    // SQLite integers as long, hence the Convert before comparing with 7.
    Assert.Equal(7, Convert.ToInt32(Query(folder, "SELECT Id FROM Orders", "new db")));
  }
}
