// Stand-in for the IDE's DbForgeUtils helpers the modules call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Devart.Shell;

namespace Devart.DbForge
{
  public static class DbForgeUtils
  {
    static readonly Dictionary<DataTable, HashSet<object>> tableOwners = new Dictionary<DataTable, HashSet<object>>();

    /// <summary>The comment opening a generated script: date, and the database when asked.</summary>
    public static string GenerateScriptHeader(IDataConnectionSupport connectionSupport, bool includeDatabase)
    {
      var sb = new StringBuilder();
      sb.AppendLine("--");
      sb.AppendLine("-- Script date " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
      if (includeDatabase && connectionSupport != null && !string.IsNullOrEmpty(connectionSupport.Database))
        sb.AppendLine("-- Database " + connectionSupport.Database);
      sb.AppendLine("--");
      return sb.ToString();
    }

    /// <summary>The object type as words for messages: "StoredProcedure" gives "stored procedure", plural "stored procedures".</summary>
    public static string GetStringResourceByType(string objectType, bool plural)
    {
      string words = Regex.Replace(objectType ?? string.Empty, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
      if (!plural || words.Length == 0)
        return words;
      if (words.EndsWith("y"))
        return words.Substring(0, words.Length - 1) + "ies";
      return words + (words.EndsWith("s") || words.EndsWith("x") ? "es" : "s");
    }

    public static T GetOptionValue<T>(IOptionGroup options, string name, T defaultValue)
    {
      if (options != null && options.IsOptionSupported(name))
        return (T)options.GetValue(name);
      return defaultValue;
    }

    public static string TrimObjectName(string name) => name?.Trim();

    /// <summary>Counts the owners sharing a result table.</summary>
    public static void AddReferenceToDataTable(DataTable table, object owner)
    {
      lock (tableOwners)
      {
        HashSet<object> owners;
        if (!tableOwners.TryGetValue(table, out owners))
          tableOwners[table] = owners = new HashSet<object>();
        owners.Add(owner);
      }
    }

    /// <summary>Drops an owner; the table is disposed when its last owner lets it go.</summary>
    public static void ReleaseDataTable(DataTable table, object owner)
    {
      lock (tableOwners)
      {
        HashSet<object> owners;
        if (!tableOwners.TryGetValue(table, out owners) || !owners.Remove(owner) || owners.Count > 0)
          return;
        tableOwners.Remove(table);
      }
      table.Dispose();
    }
  }
}
