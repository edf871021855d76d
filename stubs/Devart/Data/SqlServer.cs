// Stand-in for the host's SQL Server data provider: its connection string builder.
using System.Data.Common;

namespace Devart.Data.SqlServer
{
  /// <summary>A SQL Server connection string; a malformed one is refused with ArgumentException.</summary>
  public class SqlConnectionStringBuilder : DbConnectionStringBuilder
  {
    public SqlConnectionStringBuilder(string connectionString)
    {
      ConnectionString = connectionString;
    }

    /// <summary>The database: "Initial Catalog", or its other name "Database".</summary>
    public string InitialCatalog
    {
      get
      {
        object value;
        if (TryGetValue("Initial Catalog", out value) || TryGetValue("Database", out value))
          return (string)value;
        return string.Empty;
      }
      set { this["Initial Catalog"] = value; }
    }
  }
}
