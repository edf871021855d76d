/*
 * Exports the schema of a throwaway SQLite database, once with the compression feature on and once
 * with it off, and checks the output of each run. Export builds a template that asks for
 * compression with an AES-256 password, opens the resolved connection, starts the operation, and
 * pumps events until Done fires or 30 seconds pass. It then returns the file the operation wrote.
 * The feature flag alone decides whether the result is a zip or plain SQL.
 */
using System;
using System.IO;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Ionic.Zip;
using Ionic.Zlib;
using Mono.Data.Sqlite;
using Xunit;

// Job 1, zip and password: the export as the script command line drives it, with a template that asks for compression.
// A project file never holds the password (CompressionInfo.SaveToXml), so the template is built here as the command line builds it.
public class ZipExportTests
{
  static string Export(string folder)
  {
    global::Host.Program.Load();
    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "shop.db")))
    {
      connection.Open();
      // The table puts a known statement in the script for the assertions to find.
      new SqliteCommand("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT)", connection).ExecuteNonQuery();
    }
    var operation = new SqlServerExport.SqlSchemaExport();
    operation.SchemaExportTemplate = new SchemaExportTemplate
    {
      Options = (IOptionGroup)ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptsWizard").Clone(),
      BaseFileName = "shop", Database = "shop", OutputDirectory = folder, ConnectionString = "Data Source=" + folder + ";Initial Catalog=shop",
      CompressionInfo = new CompressionInfo(true, "", CompressionLevel.Default, EncryptionAlgorithm.WinZipAes256, "secret")
    };
    // This resolves from the template's connection string, so the template must be assigned first.
    operation.ConnectionSupport = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IDataConnectionSupport>(new object[] { operation.SchemaExportTemplate.ConnectionString });
    operation.ConnectionSupport.Open();
    bool done = false;
    operation.Done += (s, e) => done = true;
    operation.Start(false);
    // Start returns before the work ends, so events are pumped here to let Done arrive; a timeout
    // leaves done false and fails the assertion below.
    for (DateTime end = DateTime.Now.AddSeconds(30); !done && DateTime.Now < end; )
      BaseCommandLineProvider.DoEvents();
    Assert.True(done);
    return operation.FileName;
  }

  static string Folder()
  {
    // Each export gets a fresh folder, because reusing the first database would make the second
    // CREATE TABLE fail.
    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(folder);
    return folder;
  }

  [Fact]
  public void Export_WithCompressionOn_IsAZipWithPassword_AndOffIsPlainSql()
  {
    string file;
    ServiceManager.Features.SetAvailable("SchemaExportCompression", true);
    try { file = Export(Folder()); }
    finally { ServiceManager.Features.SetAvailable("SchemaExportCompression", false); }
    Assert.Equal(".zip", Path.GetExtension(file));
    using (var zip = ZipFile.Read(file))
    using (var sql = new MemoryStream())
    {
      ZipEntry entry = Assert.Single(zip.Entries);
      Assert.Equal("shop.sql", entry.FileName);
      // A wrong password must throw, which proves the entry is encrypted.
      Assert.Throws<BadPasswordException>(() => entry.ExtractWithPassword(new MemoryStream(), "wrong"));
      entry.ExtractWithPassword(sql, "secret");
      Assert.Contains("CREATE TABLE Customers", System.Text.Encoding.Default.GetString(sql.ToArray()));
    }

    file = Export(Folder());
    Assert.Equal(".sql", Path.GetExtension(file));
    Assert.Contains("CREATE TABLE Customers", File.ReadAllText(file));
  }
}
