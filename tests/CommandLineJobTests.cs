/*
 * Runs the host's script and execute commands end to end against a throwaway database folder, then
 * checks exit codes, written files, stored rows and printed text. Server builds each test's folder
 * and seed rows, Query reads and changes that same database directly, and Host inserts the
 * connection option so every call targets the folder. Tests that read printed output swap
 * Console.Out and restore it in a finally block, so a failed assertion never leaves the console
 * redirected for later tests.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Ionic.Zip;
using Mono.Data.Sqlite;
using Xunit;

// Jobs 4 and 5: the script and execute command lines, started through the host as its user starts them.
public class CommandLineJobTests
{
  // A server folder with the database shop: one table and two rows.
  static string Server()
  {
    // A random name under the temp path gives every test its own database, so tests that add rows
    // or tables never see each other's.
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    Query(folder, "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL); INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob')");
    return folder;
  }

  static object Query(string folder, string sql)
  {
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "shop.db")))
    {
      connection.Open();
      using (var command = new SqliteCommand(sql, connection))
        return command.ExecuteScalar();
    }
  }

  /// <summary>
  /// The connection option goes right after the command, so args[0] must be the command: Host(f,
  /// "/script", "/outputfile:o") becomes "/script", "/connection:Data Source=f;Initial
  /// Catalog=shop", "/outputfile:o".
  /// </summary>
  static int Host(string folder, params string[] args) =>
    global::Host.Program.Main(new[] { args[0], "/connection:Data Source=" + folder + ";Initial Catalog=shop" }.Concat(args.Skip(1)).ToArray());

  [Fact]
  public void Script_ExportsStructureAndData()
  {
    string folder = Server(), output = Path.Combine(folder, "out.sql");
    Assert.Equal(0, Host(folder, "/script", "/outputfile:" + output));
    string script = File.ReadAllText(output);
    Assert.Contains("CREATE TABLE Customers", script);
    Assert.Contains("(2, 'Bob')", script);
  }

  [Fact]
  public void Execute_RunsAScriptAndAZippedScriptWithPassword()
  {
    string folder = Server(), input = Path.Combine(folder, "in.sql"), zip = Path.Combine(folder, "in.zip");
    File.WriteAllText(input, "INSERT INTO Customers (Id, Name) VALUES (3, N'Cid')\nGO\n");
    Assert.Equal(0, Host(folder, "/execute", "/inputfile:" + input));
    Assert.Equal("Cid", Query(folder, "SELECT Name FROM Customers WHERE Id = 3"));

    // The same input path is rewritten with row 4 before zipping, so Dee can only reach the table
    // through the archive.
    File.WriteAllText(input, "INSERT INTO Customers (Id, Name) VALUES (4, N'Dee')\nGO\n");
    using (var file = new ZipFile { Password = "secret" })
    {
      // The empty directory path stores in.sql at the archive's root, and the password set on the
      // ZipFile is the one /zippassword must match.
      file.AddFile(input, string.Empty);
      file.Save(zip);
    }
    Assert.Equal(0, Host(folder, "/execute", "/inputfile:" + zip, "/zippassword:secret"));
    Assert.Equal("Dee", Query(folder, "SELECT Name FROM Customers WHERE Id = 4"));
  }

  [Fact]
  public void Script_EmptyTableGetsItsNoDataCommentOnALineOfItsOwn()
  {
    string folder = Server(), output = Path.Combine(folder, "out.sql");
    // Orders has no rows, so the script must write its no-data comment as a whole line of its own.
    Query(folder, "CREATE TABLE Orders (Id INTEGER)");
    Assert.Equal(0, Host(folder, "/script", "/outputfile:" + output));
    Assert.Contains(File.ReadAllLines(output), line => line == "-- Table dbo.Orders holds no data");
  }

  // Compression is off (the unpaid edition): past 1 MB the export is refused, not ended as a success.
  [Fact]
  public void Script_PastTheExpressLimitIsRefused()
  {
    string folder = Server(), output = Path.Combine(folder, "out.sql");
    // hex of 700000 zero bytes is 1,400,000 '0' characters, each turned into 'x', so this one row
    // alone carries about 1.4 MB.
    Query(folder, "UPDATE Customers SET Name = replace(hex(zeroblob(700000)), '0', 'x') WHERE Id = 1");
    var console = new StringWriter();
    TextWriter saved = System.Console.Out;
    System.Console.SetOut(console);
    try { Assert.Equal(2, Host(folder, "/script", "/outputfile:" + output)); }
    finally { System.Console.SetOut(saved); }
    Assert.DoesNotContain("rows exported", console.ToString());
    Assert.False(File.Exists(output));
  }

  // A project file of the template's settings, with the wizard's options.
  static string Project(string folder, SchemaExportTemplate template, bool decrypt = false)
  {
    string project = Path.Combine(folder, "shop.gsp");
    global::Host.Program.Load();
    template.Options = (IOptionGroup)ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptsWizard").Clone();
    template.Options.SetValue("DecryptEncryptedObjects", decrypt);
    // The writer is disposed before the path is returned, so the project is complete on disk when
    // the host opens it.
    using (var writer = new XmlTextWriter(project, null))
      template.SaveToXml(writer);
    return project;
  }

  // A project's "Delete old files" finds the stamped files of "/outputfile:out.sql" by the name without its extension.
  [Fact]
  public void Script_ProjectWithAutoDelete_DeletesTheOldStampedFiles()
  {
    string folder = Server();
    File.WriteAllText(Path.Combine(folder, "out 20240131 0930.sql"), "old");
    // AppendTimestamp stamps the new file and MaxFilesCount of 1 leaves only one stamped file, so
    // the older one must be deleted.
    string project = Project(folder, new SchemaExportTemplate { Database = "shop", AppendTimestamp = true, MaxFilesCount = 1 });
    Assert.Equal(0, Host(folder, "/script", "/projectfile:" + project, "/outputfile:" + Path.Combine(folder, "out.sql")));
    Assert.Matches(@"out \d{8} \d{4}\.sql$", Directory.GetFiles(folder, "out*").Single());
  }

  // A project saved with "Decrypt encrypted objects" on: the export runs and writes the objects, or in data mode the rows.
  [Fact]
  public void Script_ProjectFileWithDecryptEncryptedObjectsExports()
  {
    string folder = Server();
    // The project itself carries the connection and output location, so Main is called without
    // Host's added connection and without /outputfile, and the result is out.sql in the folder.
    var template = new SchemaExportTemplate { Provider = Constants.SqlProviderId, ConnectionString = "Data Source=" + folder + ";Initial Catalog=shop",
      Database = "shop", OutputDirectory = folder, BaseFileName = "out" };
    Assert.Equal(0, global::Host.Program.Main(new[] { "/script", "/projectfile:" + Project(folder, template, true) }));
    Assert.Contains("CREATE TABLE Customers", File.ReadAllText(Path.Combine(folder, "out.sql")));
    // The same template is saved again in data mode over the same project path, and the rerun's
    // out.sql must now hold the rows.
    template.Mode = SchemaExportMode.Data;
    Assert.Equal(0, global::Host.Program.Main(new[] { "/script", "/projectfile:" + Project(folder, template, true) }));
    Assert.Contains("(2, 'Bob')", File.ReadAllText(Path.Combine(folder, "out.sql")));
  }

  [Fact]
  public void Execute_PrintsTheConnectionWithoutItsPassword()
  {
    string folder = Server(), input = Path.Combine(folder, "in.sql");
    File.WriteAllText(input, "SELECT 1\nGO\n");
    var console = new StringWriter();
    TextWriter saved = System.Console.Out;
    System.Console.SetOut(console);
    try { Assert.Equal(0, Host(folder, "/execute", "/password:secret123", "/inputfile:" + input)); }
    finally { System.Console.SetOut(saved); }
    Assert.Contains(folder, console.ToString());
    Assert.DoesNotContain("secret123", console.ToString());
  }
}
