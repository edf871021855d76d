/*
 * Checks the SQL text that the base DML generator builds from a table's full name and a list of
 * column descriptions. Each column description carries a key flag for WHERE use and the values of
 * the rows. The helpers Table and Column build those inputs, and each fact passes them to one
 * Generate method and compares the exact string, line breaks included. The last fact instead
 * resolves the SQL provider's script builder after the host has loaded, turns on bulk insert with
 * an enforced column list, and collects every statement it raises to see how rows are split into
 * batches.
 */
using System.Collections;
using System.Collections.Generic;
using Devart.DbForge;
using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.SqlServer.DbObjects;
using Devart.Shell;
using Xunit;

public class DmlGeneratorTests
{
  /// <summary>
  /// xUnit makes a new instance of the class for each fact, so each fact gets its own generator.
  /// </summary>
  readonly DmlGenerator generator = new DmlGenerator(null);

  /// <summary>
  /// ObjectColumnsCount is the table's column count. The default 2 matches the two-column lists
  /// most facts pass, and the insert fact passes -1 to see the column list dropped.
  /// </summary>
  static DmlParameters Table(int columnsCount = 2) => new DmlParameters { ObjectFullName = "[dbo].[T]", ObjectColumnsCount = columnsCount };

  // The base generator writes values as given; a provider's subclass quotes them.
  static DmlColumnInfo Column(string name, bool key, params object[] values) =>
    new DmlColumnInfo(name, "int", "int", new ArrayList(values)) { IsConditional = key, IsSelectable = true };

  [Fact]
  public void Insert_WritesColumnListOnlyWhenTheCountIsKnownOrEnforced()
  {
    var columns = new List<DmlColumnInfo> { Column("[Id]", true, 1), Column("[Name]", false, "N'O''Neil'") };
    // The count 2 equals the two columns given, so the header lists them.
    Assert.Equal("INSERT INTO [dbo].[T]([Id], [Name]) VALUES\r\n(1, N'O''Neil')", generator.GenerateInsert(Table(), columns));
    // With -1 the column list is left out, so the VALUES row must follow the table's own column
    // order.
    Assert.Equal("INSERT INTO [dbo].[T] VALUES\r\n(1, N'O''Neil')", generator.GenerateInsert(Table(-1), columns));
    // No ObjectColumnsCount is set here, yet EnforceColumnList alone is enough for the list to be
    // written.
    Assert.Equal("INSERT INTO [dbo].[T]([Id], [Name]) VALUES\r\n(1, N'O''Neil')", generator.GenerateInsert(new DmlParameters { ObjectFullName = "[dbo].[T]", EnforceColumnList = true }, columns));
  }

  [Fact]
  public void UpdateAndDelete_MatchKeyColumns_NullAsIsNull()
  {
    // Columns with IsConditional go to WHERE and the rest go to SET; a single key value is matched
    // with =.
    Assert.Equal("UPDATE [dbo].[T] SET [Name] = 'b' WHERE [Id] = 1",
      generator.GenerateUpdate(Table(), new List<DmlColumnInfo> { Column("[Id]", true, 1), Column("[Name]", false, "'b'") }));
    // A null key value becomes IS NULL, because = NULL never matches in SQL.
    Assert.Equal("UPDATE [dbo].[T] SET [Name] = 'b' WHERE [Id] IS NULL",
      generator.GenerateUpdate(Table(), new List<DmlColumnInfo> { Column("[Id]", true, new object[] { null }), Column("[Name]", false, "'b'") }));
    // Several values of one key column become IN(...) over the non-null ones, kept in their order
    // 1, 2, with the null split out as an OR ... IS NULL term.
    Assert.Equal("DELETE FROM [dbo].[T] WHERE [Id] IN(1, 2) OR [Id] IS NULL",
      generator.GenerateDelete(Table(), new List<DmlColumnInfo> { Column("[Id]", true, 1, null, 2) }));
    // Two key columns are joined with AND, each matched on its own value.
    Assert.Equal("DELETE FROM [dbo].[T] WHERE [A] = 1 AND [B] IS NULL",
      generator.GenerateDelete(Table(), new List<DmlColumnInfo> { Column("[A]", true, 1), Column("[B]", true, new object[] { null }) }));
    // With no columns there is no condition, so the whole table is emptied with TRUNCATE TABLE
    // rather than DELETE.
    Assert.Equal("TRUNCATE TABLE [dbo].[T]", generator.GenerateDelete(Table(), new List<DmlColumnInfo>()));
  }

  [Fact]
  public void Select_AllColumnsAsStar_OtherwiseListWithWhereAndOrder()
  {
    // No column is conditional and all are selectable, so the list collapses to * and no WHERE or
    // ORDER BY is written.
    Assert.Equal("SELECT * FROM [dbo].[T]", generator.GenerateSelect(Table(), new List<DmlColumnInfo> { Column("[Id]", false), Column("[Name]", false) }));
    var id = Column("[Id]", true, 5);
    id.IsOrderable = true;
    // Id leaves the select list but still filters and orders, so the list no longer covers all
    // columns and is written out.
    id.IsSelectable = false;
    Assert.Equal("SELECT [Name] FROM [dbo].[T] WHERE [Id] = 5 ORDER BY [Id]", generator.GenerateSelect(Table(), new List<DmlColumnInfo> { id, Column("[Name]", false) }));
  }

  [Fact]
  public void Replace_IsInsertThatSetsNonKeyColumns_AndAloneClosesABulkBatch()
  {
    var columns = new List<DmlColumnInfo> { Column("[Id]", true, 1), Column("[Name]", false, "'a'"), Column("[Qty]", false, 3) };
    // Table(3) matches the three columns, so the header lists them. Every non-key column is set
    // from VALUES() of its own name, and the key Id is left out of the update list.
    Assert.Equal("INSERT INTO [dbo].[T]([Id], [Name], [Qty]) VALUES\r\n(1, 'a', 3) ON DUPLICATE KEY UPDATE [Name] = VALUES([Name]), [Qty] = VALUES([Qty])",
      generator.GenerateReplace(Table(3), columns));
    // With null parameters and a lone key column without values, only the ON DUPLICATE KEY clause
    // comes back, and the key itself is the column set.
    Assert.Equal(" ON DUPLICATE KEY UPDATE [Id] = VALUES([Id])", generator.GenerateReplace(null, new List<DmlColumnInfo> { Column("[Id]", true) }));
  }

  // The SQL Server script builder as the import strategies resolve it, bulk INSERT with the column list enforced:
  // every batch's header has the column list, and the rows of a later batch start on the line after it.
  [Fact]
  public void ScriptBuilder_BulkBatchesEnforceTheColumnListAndKeepTheirLayout()
  {
    // Fills the service containers as the host does, so the builder can be resolved by name from
    // the SQL provider's container.
    global::Host.Program.Load();
    var builder = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IScriptBuilder>("ScriptBuilder");
    var options = new SimpleOptionGroup();
    options.AddOption("BulkInsert", true);
    options.AddOption("EnforceColumnList", true);
    builder.Options = options;
    var statements = new List<string>();
    // CRLF is turned into LF so the expected text can be written with \n only.
    builder.StatementReady += (s, e) => statements.Add(e.StatementText.Replace("\r\n", "\n"));
    builder.BeginScript(ScriptType.Dml, null, false);
    // These parameters carry no column count, so only the EnforceColumnList option can put the
    // column list into the header.
    builder.BeginDmlForObject(DmlType.Insert, new DmlParameters { ObjectFullName = "[dbo].[T]" }, new List<DmlColumnInfo> { Column("[Id]", true), Column("[Name]", false) }, null);
    // A 300 000-character value makes the first row fill a batch by itself, so rows 2 and 3 go to
    // a second statement.
    string big = "'" + new string('a', 300000) + "'";
    foreach (object[] row in new[] { new object[] { 1, big }, new object[] { 2, "'b'" }, new object[] { 3, "'c'" } })
      builder.ProcessDmlValues(row);
    builder.EndDmlForObject();
    builder.EndScript();
    // Each statement opens with a line break before INSERT. The second batch repeats the full
    // header, and its rows are joined by a comma and a line break.
    Assert.Equal(new[] { "\nINSERT INTO [dbo].[T]([Id], [Name]) VALUES\n(1, " + big + ")", "\nINSERT INTO [dbo].[T]([Id], [Name]) VALUES\n(2, 'b'),\n(3, 'c')" }, statements);
  }
}
