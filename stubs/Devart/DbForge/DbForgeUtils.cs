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

    /// <summary>The folder the feature last used, else the user's documents folder.</summary>
    public static string GetFeatureDefaultPath(string key) =>
      Devart.Shell.Common.Utils.RegUtils.GetDirectoryFromRegistry(Devart.Shell.Common.Utils.RegUtils.GetApplicationDocumentsDirectory(false), key, true);

    /// <summary>Throws a MessageException when the file cannot be written (created or appended to).</summary>
    public static void CheckFileWriteAccess(string fileName)
    {
      bool existed = System.IO.File.Exists(fileName);
      try
      {
        using (new System.IO.FileStream(fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write))
        {
        }
        if (!existed)
          System.IO.File.Delete(fileName);
      }
      catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
      {
        throw new MessageException(e.Message, e);
      }
    }

    /// <summary>
    /// The connection with the connection string: with UseConnectionCache one of the user's connections with that
    /// string, else a new one from the provider's container. ArgumentException when the provider has none.
    /// </summary>
    public static IDataConnection CreateConnection(Guid provider, Guid id, string fileName, object owner, string connectionString, string connectionName, ConnectionCreationOptions options, bool open)
    {
      if ((options & ConnectionCreationOptions.UseConnectionCache) != 0 && ServiceManager.TryGetService<IDataConnectionService>() is IDataConnectionService connections)
        foreach (IDataConnection connection in connections)
          if (connection.ConnectionSupport != null && connection.ConnectionSupport.Provider == provider && connection.ConnectionSupport.ConnectionString == connectionString)
            return connection;
      IIocContainer container = ServiceManager.GetContainer(provider);
      if (string.IsNullOrEmpty(connectionString) || !container.IsRegistered<IDataConnectionSupport>())
        throw new ArgumentException("The connection string is empty or the provider makes no connections.", nameof(connectionString));
      IDataConnectionSupport support = container.Resolve<IDataConnectionSupport>(connectionString);
      if (open)
        support.Open();
      return support.DataConnection;
    }

    /// <summary>Opens the folder in the system's file manager.</summary>
    public static void ShellOpenDirectory(string folder, List<string> select) =>
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
  }
}
