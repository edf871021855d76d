namespace SqlServerExport
{
  using System.Collections.Generic;

  using Devart.DbForge;
  using Devart.DbForge.Compare;
  using Devart.DbForge.DbObjects;
  using Devart.DbForge.SchemaExport;
  using Devart.DbForge.SqlServer;

  /// <summary>
  /// The SQL Server export. The structure is written by the comparison service, with the comparison
  /// options that the SQL Server option group of the template maps from its own options.
  /// </summary>
  sealed class SqlSchemaExport : SchemaExport
  {
    /// <summary>Text of a value whose size the column does not tell (numbers, dates, unlimited text).</summary>
    const int DefaultValueSize = 16;
    /// <summary>A value of an unlimited (max) column is counted at most this long.</summary>
    const int MaxValueSize = 8000;

    public SqlSchemaExport()
      : base(Constants.SqlProviderId)
    {
      IsComparisonServiceUsed = true;
    }

    /// <summary>
    /// Maps the template's options onto fresh comparison options before each run; the option group also
    /// learns the server, for the options that depend on it.
    /// </summary>
    protected override void InitializeSchemaExport()
    {
      var options = (SqlSchemaExportOptionGroup)SchemaExportTemplate.Options;
      options.ServerInformation = ConnectionSupport.ServerInformation;
      ComparisonOptions = options.SetComparisonOptions(null);
      base.InitializeSchemaExport();
    }

    /// <summary>
    /// The characters a row of the columns adds to the script: each value as long as its column allows
    /// (quoted, N-prefixed) and a separator.
    /// </summary>
    protected override long AnalyzeRowSize(IList<IDbColumn> supportedColumns)
    {
      long size = 0;
      foreach (IDbColumn column in supportedColumns)
      {
        var dbColumn = column as DbColumn;
        int length = dbColumn == null ? 0 : dbColumn.DataType == null ? 0 : dbColumn.DataType.Length;
        if (length <= 0 && dbColumn != null && dbColumn.DataType != null && dbColumn.DataType.Precision > 0)
          length = dbColumn.DataType.Precision + 1;
        size += (length <= 0 ? DefaultValueSize : length > MaxValueSize ? MaxValueSize : length) + 5;
      }
      return size;
    }
  }
}
