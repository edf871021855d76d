/*
 * Tests the schema export project file and two static helpers of the export. A template with every
 * setting filled, compression included, is saved to XML and loaded into a new template; the new
 * template's Options start as a fresh copy of the wizard's option group, and every value read back
 * must match. Malformed files must be refused with a MessageException that names the file.
 * GenerateExtension and CalculateMode are checked on their edge cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Devart.DbForge;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Ionic.Zlib;
using Xunit;

public class SchemaExportTemplateTests
{
  /// <summary>
  /// Cloned so that setting values in a fact leaves the application's shared option group
  /// unchanged.
  /// </summary>
  static IOptionGroup Options() => (IOptionGroup)ServiceManager.Options.GetOptionGroup("SqlServerGenerateScriptsWizard").Clone();

  [Fact]
  public void ProjectFile_SavedAndLoaded_GivesTheSameSettings()
  {
    var saved = new SchemaExportTemplate
    {
      Provider = Constants.SqlProviderId, ConnectionName = "local", ConnectionString = "Data Source=srv;Initial Catalog=Shop",
      Database = "Shop", OutputDirectory = Path.GetTempPath(), BaseFileName = "shop", Mode = SchemaExportMode.Data,
      AppendTimestamp = true, MaxDays = 7, MaxFilesCount = 3, Options = Options(),
      DatabaseObjects = new Dictionary<string, IList<string>> { { "Table", new List<string> { "dbo.A", "dbo.B" } } }
    };
    // The archive comment has leading and trailing spaces and a CRLF, to check that whitespace and
    // the line break survive the round trip.
    saved.CompressionInfo = new CompressionInfo(true, " two\r\nlines ", CompressionLevel.BestCompression, Ionic.Zip.EncryptionAlgorithm.WinZipAes256, "secret");
    saved.Options.SetValue("ScriptIndexes", false);
    saved.Options.SetValue("ErrorHandlingMode", ErrorHandlingMode.Continue);
    saved.Options.SetValue("LogFileName", "run.log");
    string file = Path.GetTempFileName();
    // With a null encoding, XmlTextWriter writes UTF-8.
    using (var writer = new XmlTextWriter(file, null))
      saved.SaveToXml(writer);

    // A fresh copy of the option group is set before loading; the saved option values are checked
    // in it afterwards.
    var loaded = new SchemaExportTemplate { Options = Options() };
    loaded.LoadFromFile(file);
    File.Delete(file);

    Assert.Equal(saved.Provider, loaded.Provider);
    Assert.Equal(new object[] { "local", saved.ConnectionString, "Shop", saved.OutputDirectory, "shop", SchemaExportMode.Data, true, 7, 3 },
      new object[] { loaded.ConnectionName, loaded.ConnectionString, loaded.Database, loaded.OutputDirectory, loaded.BaseFileName, loaded.Mode, loaded.AppendTimestamp, loaded.MaxDays, loaded.MaxFilesCount });
    Assert.Equal(new[] { "dbo.A", "dbo.B" }, loaded.DatabaseObjects["Table"]);
    Assert.True(loaded.CompressionInfo.Compress);
    Assert.Equal(CompressionLevel.BestCompression, loaded.CompressionInfo.CompressionLevel);
    Assert.Equal(Ionic.Zip.EncryptionAlgorithm.WinZipAes256, loaded.CompressionInfo.Encryption);
    // XML parsing turns CRLF into LF, so the comment's line breaks are normalized back to CRLF
    // before comparing.
    Assert.Equal(" two\r\nlines ", loaded.CompressionInfo.ArchiveComment.Replace("\r\n", "\n").Replace("\n", "\r\n"));
    Assert.Equal(false, loaded.Options.GetValue("ScriptIndexes"));
    Assert.Equal(ErrorHandlingMode.Continue, loaded.Options.GetValue("ErrorHandlingMode"));
    Assert.Equal("run.log", loaded.Options.GetValue("LogFileName"));
  }

  [Fact]
  public void MalformedProjectFile_IsRefusedWithItsMessage()
  {
    string file = Path.GetTempFileName();
    // Well-formed XML, but with the wrong root element.
    File.WriteAllText(file, "<?xml version=\"1.0\"?>\r\n<Settings />");
    var wrongRoot = Assert.Throws<MessageException>(() => new SchemaExportTemplate { Options = Options() }.LoadFromFile(file));
    Assert.Contains(file, wrongRoot.Message);
    Assert.Contains("<ExportTemplate>", wrongRoot.Message);

    File.WriteAllText(file, "<ExportTemplate><Database>Shop</ExportTemplate>");
    var notXml = Assert.Throws<MessageException>(() => new SchemaExportTemplate { Options = Options() }.LoadFromFile(file));
    Assert.StartsWith("The file " + file + " is not a valid project file (line 1)", notXml.Message);
    File.Delete(file);
  }

  [Fact]
  public void GenerateExtension_NamesZipOrSqlWithTheCleanupStamp()
  {
    // With a path as the last argument, only its extension changes to .zip and the folder is kept.
    Assert.Equal(Path.Combine("out", "db.zip"), SchemaExport.GenerateExtension(true, true, true, Path.Combine("out", "db.sql")));
    // With every flag false the result is just .sql, whatever name is passed.
    Assert.Equal(".sql", SchemaExport.GenerateExtension(false, false, false, "ignored"));
    // From an empty name the result is a space, eight digits, a space, four digits and .zip; \A
    // and \z anchor the whole string.
    Assert.Matches(new Regex(@"\A [0-9]{8} [0-9]{4}\.zip\z"), SchemaExport.GenerateExtension(false, true, true, string.Empty));
  }

  [Fact]
  public void CalculateMode_NeedsStructureOrData()
  {
    Assert.Equal(SchemaExportMode.All, SchemaExport.CalculateMode(true, true));
    Assert.Equal(SchemaExportMode.Metadata, SchemaExport.CalculateMode(true, false));
    Assert.Equal(SchemaExportMode.Data, SchemaExport.CalculateMode(false, true));
    // Asking for neither structure nor data is refused with ArgumentException.
    Assert.Throws<ArgumentException>(() => SchemaExport.CalculateMode(false, false));
  }
}
