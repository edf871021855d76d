namespace Devart.DbForge.SqlServer
{
  using System;

  using Devart.DbForge.DbObjects;
  using Devart.DbForge.SummaryControllers;

  /// <summary>The summary of a SQL Server database: a folder row for each object collection.</summary>
  internal sealed class SqlDatabaseSummaryController : DbDatabaseSummaryController
  {
    protected override Guid Provider
    {
      get { return Constants.SqlProviderId; }
    }
  }

  /// <summary>The summary of a SQL Server table or view: its DDL and its member collections.</summary>
  internal sealed class SqlTableSummaryController : DbTableSummaryController
  {
    protected override Guid Provider
    {
      get { return Constants.SqlProviderId; }
    }
  }

  internal sealed class SqlColumnSummaryController : DbColumnSummaryController
  {
    protected override Guid Provider
    {
      get { return Constants.SqlProviderId; }
    }
  }

  internal sealed class SqlIndexSummaryController : DbIndexSummaryController
  {
    protected override Guid Provider
    {
      get { return Constants.SqlProviderId; }
    }
  }

  /// <summary>
  /// Registers the SQL Server summary controllers beside the default ones: the connection, databases,
  /// tables and views, columns and indexes.
  /// </summary>
  public static class SqlSummaryControllersRegistrator
  {
    public static void RegisterSummaryControllers(ISummaryWindowService summaryWindowService)
    {
      // As with the default controllers, a controller registered earlier is kept.
      if (summaryWindowService.GetController(typeof(DbTable)) == null)
      {
        summaryWindowService.RegisterController(typeof(IDataConnectionSupport), typeof(ConnectionSummaryController));
        summaryWindowService.RegisterController(typeof(DbDatabase), typeof(SqlDatabaseSummaryController));
        summaryWindowService.RegisterController(typeof(DbTable), typeof(SqlTableSummaryController));
        summaryWindowService.RegisterController(typeof(DbColumn), typeof(SqlColumnSummaryController));
        summaryWindowService.RegisterController(typeof(DbIndex), typeof(SqlIndexSummaryController));
      }
    }
  }
}
