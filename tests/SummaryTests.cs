using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Mono.Data.Sqlite;
using Xunit;

// The tests share the host's one shell (services, containers, connections): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Job 8: the summary pane of the explorer node selected, asked of the controller the host's summary service hands out.
public class SummaryTests
{
  // The explorer's objects (database, Tables folder, table Orders, view Items) of a server folder with the database shop.
  static ISummaryObject[] Objects()
  {
    global::Host.Program.Load();
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "shop.db")))
    {
      connection.Open();
      new SqliteCommand("CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Item TEXT); CREATE INDEX IX_Item ON Orders (Item); CREATE VIEW Items AS SELECT Item FROM Orders", connection).ExecuteNonQuery();
    }
    var support = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IDataConnectionSupport>(new object[] { "Data Source=" + folder + ";Initial Catalog=shop" });
    object database = Children(support).OfType<IDbObject>().First(d => d.Name == "shop");
    IList folders = Children(database);
    return new[] { database, folders[0], Children(folders[0])[0], Children(folders[1])[0] }.Cast<ISummaryObject>().ToArray();
  }

  static IList Children(object parent)
  {
    var children = new ArrayList();
    ((IContainerObject)parent).CreateChildren(children, null, false, SchemaType.Server, null);
    return children;
  }

  // The summary of the object as the host's summary pane asks for it: the text, then a line a row (its values but images).
  static string Summary(ISummaryObject summaryObject)
  {
    ISummaryController controller = ServiceManager.GetService<ISummaryWindowService>().GetController(summaryObject.GetType());
    Assert.NotNull(controller);
    GetSummaryInfoEventArgs result = null;
    var done = new ManualResetEvent(false);
    controller.GetSummaryInfoCompleted += (s, e) => { result = e; done.Set(); };
    controller.GetSummaryInfoAsync(summaryObject, summaryObject, summaryObject.SupportedTypes, false);
    Assert.True(done.WaitOne(10000));
    Assert.Null(result.Error);
    return result.Result.Text + "\n" + string.Join("\n", result.Result.Properties.Values.Select(row => string.Join("|", row.Cast<object>().Where(value => !(value is System.Drawing.Image)))));
  }

  [Fact]
  public void Table_ShowsItsDdlAndMemberCounts()
  {
    string summary = Summary(Objects()[2]);
    Assert.Contains("CREATE TABLE Orders", summary);
    Assert.Contains("Columns|2", summary);
    Assert.Contains("Indexes|1", summary);
  }

  [Fact]
  public void DatabaseFolderAndView_ShowTheirChildrenOrDdl()
  {
    ISummaryObject[] objects = Objects();
    string database = Summary(objects[0]);
    Assert.Contains("CREATE DATABASE [shop]", database);
    Assert.Matches("Tables\\|1\n.*Views\\|1", database);
    Assert.Contains("Orders", Summary(objects[1]));
    Assert.Contains("CREATE VIEW Items", Summary(objects[3]));
  }
}
