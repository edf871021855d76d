/*
 * Invokes the Generate Script As commands as the explorer's context menu does and checks the
 * script text they produce. Nodes builds a fresh SQLite database folder and asks the SQL
 * provider's connection support for the database object and its child folders. It then wraps the
 * database, the first table and the first view in Node objects whose parents follow the explorer's
 * tree. Invoke runs a command on one node and returns the text of the single SQL document it
 * opens; the clipboard fact checks that no document opens.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Devart.Shell.Common;
using Mono.Data.Sqlite;
using Xunit;

// Job 3: Generate Script As from the explorer's context menu, through the host's loader and command service.
public class GenerateScriptAsTests
{
  // The explorer's nodes of a server folder with the database shop: the database, the table Orders, the view Items; then what the sql adds.
  static Node[] Nodes(string sql = "")
  {
    global::Host.Program.Load();
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "shop.db")))
    {
      connection.Open();
      // Other exists so that a table's script can be shown not to include its neighbour; any extra
      // sql is appended after the view's statement.
      new SqliteCommand("CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Item TEXT); CREATE TABLE Other (Id INTEGER); CREATE VIEW Items AS SELECT Item FROM Orders" + sql, connection).ExecuteNonQuery();
    }
    var support = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IDataConnectionSupport>(new object[] { "Data Source=" + folder + ";Initial Catalog=shop" });
    var database = Children(support).OfType<IDbObject>().First(d => d.Name == "shop");
    // The folders come in the order the provider creates them; the first is used as Tables and the
    // second as Views.
    var folders = Children(database).Cast<DbObjectCollection>().ToList();
    var dbNode = new Node("shop", database, null);
    // Each object node sits under a folder node, which sits under the database node, giving each
    // node the parent chain it has in the explorer.
    return new[] { dbNode, new Node("Orders", Children(folders[0])[0], new Node("Tables", folders[0], dbNode)), new Node("Items", Children(folders[1])[0], new Node("Views", folders[1], dbNode)) };
  }

  static IList Children(object parent)
  {
    var children = new ArrayList();
    ((IContainerObject)parent).CreateChildren(children, null, false, SchemaType.Server, null);
    return children;
  }

  [Fact]
  public void InsertUpdateProcedure_OfATableWhoseKeyIsTheLastColumn_SetsTheOtherColumns()
  {
    // Lines is appended through the sql parameter, with its key as the last column.
    var database = (IDbObject)Nodes("; CREATE TABLE Lines (Item TEXT, Qty INTEGER, Id INTEGER PRIMARY KEY)")[0].NodeObject;
    // The table object is created from the connection support by name and type, not taken from the
    // tree.
    var lines = database.ConnectionSupport.CreateObjectByType("Lines", true, false, false, null, "Table");
    string script = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<ISqlScriptGenerator>().Generate(new[] { lines }, GenerateContentType.InsertUpdateStoredProcedure);
    // Both non-key columns are set, separated by a comma, right before WHERE, so the key Id is not
    // in the SET list.
    Assert.Matches(@"SET\s+\[Item\] = @Item,\s+\[Qty\] = @Qty\s+WHERE", script);
  }

  // Invokes the command as the explorer's context menu does; the text of the SQL document it opens.
  static string Invoke(string command, INode node)
  {
    // Counting before and after proves exactly one new document opened, which is then the last
    // one.
    int count = ServiceManager.Documents.Count();
    Assert.True(ServiceManager.Commands.Invoke(ServiceManager.Commands.Commands.First(c => c.Id == "SchemaExportGenerateScriptAs" + command), node));
    Assert.Equal(count + 1, ServiceManager.Documents.Count());
    return ((ISqlDocument)ServiceManager.Documents.Last()).Text;
  }

  [Fact]
  public void Create_OfATable_OpensItsCreateScript()
  {
    string script = Invoke("Create", Nodes()[1]);
    Assert.Contains("CREATE TABLE Orders", script);
    Assert.DoesNotContain("Other", script);
  }

  [Fact]
  public void ScriptTypes_CreateKeepsTheSavedOption_CreateOrAlterForcesIt_DropAndCreateDropsFirst()
  {
    INode view = Nodes()[2];
    // This option group is shared by the whole application, so the finally block sets it back to
    // true.
    IOptionGroup saved = ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptAs");
    // With UseCreateOrAlter off, plain Create must write CREATE VIEW, while CreateOrAlter writes
    // CREATE OR ALTER regardless of this option.
    saved.SetValue("UseCreateOrAlter", false);
    try
    {
      Assert.Contains("CREATE VIEW Items", Invoke("Create", view));
      Assert.Contains("CREATE OR ALTER VIEW Items", Invoke("CreateOrAlter", view));
      string script = Invoke("DropAndCreate", view);
      // The range 0 to the CREATE position means the DROP is present and comes before the CREATE.
      Assert.InRange(script.IndexOf("DROP VIEW [dbo].[Items]"), 0, script.IndexOf("CREATE VIEW Items"));
      // The view's CREATE is written only once in the drop-and-create script.
      Assert.Single(Regex.Matches(script, "CREATE VIEW"));
    }
    finally
    {
      saved.SetValue("UseCreateOrAlter", true);
    }
  }

  [Fact]
  public void Database_ScriptsTheDatabaseAndAllItsObjects()
  {
    INode database = Nodes()[0];
    string script = Invoke("Create", database);
    // (.|\n)* spans line breaks, since . alone does not match \n. The required order is database,
    // USE, both tables, then the view.
    Assert.Matches(@"CREATE DATABASE \[shop\](.|\n)*USE \[shop\](.|\n)*CREATE TABLE Orders(.|\n)*CREATE TABLE Other(.|\n)*VIEW Items", script);
    script = Invoke("DropAndCreate", database);
    // The database's DROP comes before its CREATE, and the objects are still scripted after it.
    Assert.InRange(script.IndexOf("DROP DATABASE [shop]"), 0, script.IndexOf("CREATE DATABASE [shop]"));
    Assert.Contains("CREATE TABLE Other", script);
  }

  [Fact]
  public void Clipboard_TakesTheScriptAndNoDocumentOpens()
  {
    INode table = Nodes()[1];
    int count = ServiceManager.Documents.Count();
    Assert.True(ServiceManager.Commands.Invoke(ServiceManager.Commands.Commands.First(c => c.Id == "SchemaExportGenerateScriptAsCreateClipboard"), table));
    // The document count is unchanged because the script went to the clipboard instead.
    Assert.Equal(count, ServiceManager.Documents.Count());
    Assert.Contains("CREATE TABLE Orders", Clipboard.GetText());
  }
}
