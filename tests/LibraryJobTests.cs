/*
 * Runs the import strategies, the refactoring entry operation and the DML generator helper against
 * a database that the SQL provider's connection support creates in a fresh folder. Customers
 * creates database Shop with a two-column Customers table and returns the table object from a
 * connection whose catalog is Shop. Import drives a strategy in a fixed order: Initialize,
 * BeginScript, BeginDmlForObject, ProcessDmlValues, EndDmlForObject, Commit, EndScript. The two
 * rows come from a DataTable and are turned into values by Helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Devart.DbForge;
using Devart.DbForge.DataImport;
using Devart.DbForge.DataImport.Strategies;
using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.DbObjectControllers.Refactoring;
using Devart.DbForge.SqlServer.DbObjects;
using Devart.Shell;
using RefactorEntryOperations;
using Xunit;

/// <summary>Jobs 10-12 on the SQL Server stand-in, with the provider container filled as the host fills it.</summary>
public class LibraryJobTests
{
  /// <summary>
  /// Resolved each time from the SQL provider's container, which the host fills in the static
  /// constructor.
  /// </summary>
  static IIocContainer Container => ServiceManager.GetContainer(Constants.SqlProviderId);

  static LibraryJobTests()
  {
    global::Host.Program.Load();
  }

  static IDbTable Customers()
  {
    // A GUID name keeps each call's server folder apart.
    string folder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(folder);
    // The cast to object keeps the string from binding to the Resolve overload that takes a
    // string, which elsewhere serves as a registration name.
    using (IDbConnection connection = Container.Resolve<IDataConnectionSupport>((object)("Data Source=" + folder)).LockIDbConnection(null))
      foreach (string sql in new[] { "CREATE DATABASE Shop", "USE Shop", "CREATE TABLE Customers (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL)" })
      {
        IDbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
      }
    // The table object is read through a second connection support whose catalog is Shop.
    return (IDbTable)Container.Resolve<IDataConnectionSupport>((object)("Data Source=" + folder + ";Initial Catalog=Shop"))
      .CreateObjectByType("Customers", true, false, false, null, "Table");
  }

  class Helper : IDataImportHelper
  {
    /// <summary>
    /// Always reports two columns. Each row becomes the Id as read and the Name wrapped as an
    /// N'...' literal.
    /// </summary>
    public int ColumnsCount => 2;
    public IList<object> ReadValues(IDataReader reader, object[] buffer, ref ErrorAction action) => new object[] { reader[0], "N'" + reader[1] + "'" };
    /// <summary>
    /// Any error is rethrown, so a failing row fails the fact instead of being skipped.
    /// </summary>
    public void ProcessError(Exception exception, ref ErrorAction action, bool canContinue, string message, int row) => throw exception;
  }

  /// <summary>
  /// An operation that does no work, passed where ProcessDmlValues takes an operation.
  /// </summary>
  class Operation : Devart.Shell.Common.AsyncOperation.AsyncOperation
  {
    public Operation() : base(null, true) { }
    protected override void DoWork() { }
  }

  static void Import(IDataImportSynchronizationStrategy strategy, SynchronizeType type, string file)
  {
    IDbTable table = Customers();
    var options = new SimpleOptionGroup();
    options.AddOption("SynchronizeType", type);
    options.AddOption("SynchronizationFileName", file);
    // With no timestamp, the file keeps exactly the given name, so the file fact can read it back.
    options.AddOption("AddTimestampToSynchronizationFileName", false);
    options.AddOption("ExecuteAsSingleTransaction", false);
    var helper = new DmlGeneratorHelper(Container);
    var rows = new DataTable();
    rows.Columns.Add("Id", typeof(int));
    rows.Columns.Add("Name");
    rows.Rows.Add(1, "Ann");
    rows.Rows.Add(2, "Bob");
    strategy.Initialize(options, new Helper(), null, true);
    strategy.BeginScript(table);
    strategy.BeginDmlForObject(DmlType.Insert, helper.CreateDmlParameters(table), helper.CreateDmlColumns(true, table.Columns, table.Columns, null, false, false, true, options));
    // Throw is the starting action; both it and the row counter are passed by ref so the strategy
    // can update them.
    ErrorAction action = ErrorAction.Throw;
    int row = 0;
    strategy.ProcessDmlValues(rows.CreateDataReader(), FileFormats.Csv, new Operation(), ref action, ref row);
    strategy.EndDmlForObject();
    strategy.Commit();
    strategy.EndScript();
  }

  [Fact]
  public void FileStrategy_WritesTheRowsAsAnInsertScript()
  {
    string file = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N") + ".sql");
    // The strategy is disposed before the file is read.
    using (var strategy = new DataImportFileStrategy(Container))
      Import(strategy, SynchronizeType.File, file);
    // Each row gets its own INSERT ending in a semicolon, under a comment header. CRLF is
    // normalized and trailing whitespace trimmed before the end of the file is compared.
    Assert.EndsWith("-- Inserting data into table dbo.Customers\n--\nINSERT INTO dbo.Customers(Id, Name) VALUES\n(1, N'Ann');\nINSERT INTO dbo.Customers(Id, Name) VALUES\n(2, N'Bob');",
      File.ReadAllText(file).Replace("\r\n", "\n").TrimEnd());
  }

  [Fact]
  public void DirectStrategy_HandsOutEachStatementWithTheRunningCount()
  {
    var strategy = new DataImportDirectStrategy(Container);
    var events = new List<string>();
    // Both events write to one list so their interleaving is checked: each statement is followed
    // by the number of rows processed so far, 1 and then 2.
    strategy.StatementReady += (sender, e) => events.Add(e.StatementText);
    strategy.RecordProcessed += (sender, e) => events.Add(e.Value.ToString());
    Import(strategy, SynchronizeType.Direct, null);
    Assert.Equal(new[] { "INSERT INTO dbo.Customers(Id, Name) VALUES\r\n(1, N'Ann')", "1", "INSERT INTO dbo.Customers(Id, Name) VALUES\r\n(2, N'Bob')", "2" }, events);
  }

  [Fact]
  public void RefactorEntryOperation_RunsTheBuilderOrElseTheSummarizer()
  {
    IDbTable table = Customers();
    // The table and new name Clients make this a build run. The summarizer set on it must not run,
    // which GetResultText staying null shows.
    var build = new RefactorEntryOperation(table, null, "Clients");
    build.SetEntriesBuilder((original, local, newName) => new List<IDbObjectRefactorEntry> {
      new DbObjectRefactorEntry(new DbObjectRefactorItem { OriginalText = original.Name, RenameWithText = newName }, null, null) });
    build.SetEntriesSummarizer(entries => "not run");
    build.Start(false);
    Assert.True(build.WaitUntilDone());
    Assert.Equal("Clients", build.GetResultEntries().Single().MainItem.RenameWithText);
    Assert.Null(build.GetResultText());

    // Built from existing entries, this operation runs only the summarizer.
    var summarize = new RefactorEntryOperation(build.GetResultEntries());
    summarize.SetEntriesSummarizer(entries => string.Join(";", entries.Select(e => e.MainItem.OriginalText + "->" + e.MainItem.RenameWithText)));
    summarize.Start(false);
    Assert.True(summarize.WaitUntilDone());
    Assert.Equal("Customers->Clients", summarize.GetResultText());
  }

  [Fact]
  public void DmlGeneratorHelper_MakesParametersAndColumnsFromTheTable()
  {
    IDbTable table = Customers();
    var helper = new DmlGeneratorHelper(Container);
    DmlParameters parameters = helper.CreateDmlParameters(table);
    // The full name is dbo.Customers without brackets, and the column count comes back as 0.
    Assert.Equal(new object[] { "dbo.Customers", 0 }, new object[] { parameters.ObjectFullName, parameters.ObjectColumnsCount });
    // One row of values is given, so each column's Values[0] is that row's value in column order.
    var columns = helper.CreateDmlColumns(true, table.Columns, table.Columns, new List<object[]> { new object[] { 7, "N'Ann'" } }, true, false, true, null);
    // ColumnLength is 0 for int and 50 for nvarchar(50).
    Assert.Equal(new[] { "Id int 0 7", "Name nvarchar(50) 50 N'Ann'" }, columns.Select(c => c.ColumnName + " " + c.Type + " " + c.ColumnLength + " " + c.Values[0]));
    // The provider's generator, cast to the base class, still writes the column list when the
    // count is 0.
    Assert.Equal("INSERT INTO dbo.Customers(Id, Name) VALUES\r\n(7, N'Ann')", ((DmlGenerator)Container.Resolve<IDmlGenerator>()).GenerateInsert(parameters, columns));
  }
}
