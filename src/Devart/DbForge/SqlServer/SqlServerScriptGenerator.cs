/*
 * Adapts the SQL script generator to SQL Server. It turns the current local time into a literal
 * for a date or time column, and it maps each T-SQL type name to a column description with a
 * default literal. Both overrides first reduce the incoming type name with BaseTypeName, so
 * "[nvarchar](50)" and "NVARCHAR" are handled alike.
 */
namespace Devart.DbForge.SqlServer
{
  using System;
  using System.Globalization;

  using Devart.DbForge.DbObjectControllers;
  using Devart.DbForge.DbObjects;
  using Devart.Shell;

  /// <summary>
  /// The SQL Server script generator: T-SQL date literals and the default literal of each type.
  /// </summary>
  internal sealed class SqlServerScriptGenerator : SqlScriptGenerator
  {
    public SqlServerScriptGenerator(IIocContainer container)
      : base(container)
    {
    }

    /// <summary>
    /// DateTime.Now is local time with no offset. The invariant culture keeps digits and separators
    /// fixed whatever the machine's locale. date gives year-month-day, time gives 24-hour
    /// hours:minutes:seconds, and every other type, including datetimeoffset and non-date types,
    /// gets the date, a T, and the time with milliseconds.
    /// </summary>
    protected override string GetCurrentDateTime(string dataType)
    {
      switch (BaseTypeName(dataType))
      {
        case "date":
          return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        case "time":
          return DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        default:
          return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
      }
    }

    protected override DbColumnType GetColumnType(string typeName)
    {
      string name = BaseTypeName(typeName);
      var type = new DbColumnType { TypeName = name };
      switch (name)
      {
        // Date and time types only get IsDateTime here; their DefaultValue is left unset.
        case "date": case "time": case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset":
          type.IsDateTime = true;
          break;
        case "bit": case "tinyint": case "smallint": case "int": case "bigint": case "decimal": case "numeric":
        case "money": case "smallmoney": case "float": case "real":
          type.DefaultValue = "0";
          break;
        case "char": case "varchar": case "text":
          type.DefaultValue = "''";
          break;
        case "nchar": case "nvarchar": case "ntext": case "sysname": case "xml":
          type.DefaultValue = "N''";
          break;
        case "binary": case "varbinary": case "image":
          type.DefaultValue = "0x";
          break;
        // Any type not listed, such as uniqueidentifier or a user-defined type, falls back to the
        // NULL literal.
        default:
          type.DefaultValue = "NULL";
          break;
      }
      return type;
    }

    /// <summary>The type name without length and quotes, in lower case: "[nvarchar](50)" gives "nvarchar".</summary>
    static string BaseTypeName(string typeName)
    {
      // Trace for "[nvarchar](50)": trimming brackets at both ends leaves "nvarchar](50)", because
      // the last character is ")". The "(" is found at index 9, the prefix "nvarchar]" loses its
      // "]", and the result is "nvarchar". A null name becomes empty and so reaches the default
      // branches.
      string name = (typeName ?? string.Empty).Trim().Trim('[', ']');
      int bracket = name.IndexOf('(');
      if (bracket >= 0)
        name = name.Substring(0, bracket).Trim().TrimEnd(']');
      return name.ToLowerInvariant();
    }
  }
}
