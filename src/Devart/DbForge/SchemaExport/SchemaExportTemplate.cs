/*
 * Holds the settings of a saved schema export job and round-trips them through an XML template.
 * The settings cover the connection, the target database, the output folder and file naming, the
 * object selection, retention limits, compression and an option group. SaveToXml writes an
 * ExportTemplate root with one child element per setting, then the compression block, the object
 * selection grouped by type, and the options. LoadFromFile opens the file and hands the reader to
 * LoadFromXml, which scans every element and dispatches on its name. LoadFromFile turns I/O,
 * access and parse errors into a MessageException. Elements absent from the file leave the
 * matching values as they were, and Options must be assigned before loading or saving.
 */
namespace Devart.DbForge.SchemaExport
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;

  using System.Xml;

  using Devart.Shell;

  public class SchemaExportTemplate
  {
    private string connectionName;
    private string connectionString;

    private string outputDirectory;
    /// <summary>
    /// Kept in step with outputDirectory by the OutputDirectory setter: variables such as %TEMP%
    /// are expanded there, and the value is null when the directory is null.
    /// </summary>
    private string outputDirectoryExpanded;
    private string baseFileName;

    private IDictionary<string, IList<string>> databaseObjects;
    private IOptionGroup options;

    private DateTime lastUsedDate;

    private bool appendTimestamp;

    private CompressionInfo compressionInfo;

    /// <summary>
    /// Defaults to All, which is also the value LoadFromXml falls back to when a stored mode name
    /// can't be parsed.
    /// </summary>
    private SchemaExportMode mode = SchemaExportMode.All;
    private int maxDays;
    private int maxFilesCount;
    private string database;

    private Guid provider;

    public Guid Provider
    {
        get { return provider; }
        set { provider = value; }
    }

    public string ConnectionName
    {
      get { return connectionName; }
      set { connectionName = value; }
    }

    public string ConnectionString
    {
      get { return connectionString; }
      set { connectionString = value; }
    }

    public string Database
    {
      get { return database; }
      set { database = value; }
    }

    public string OutputDirectory
    {
      get 
      { 
          return outputDirectory; 
      }

      set
      {
          outputDirectory = value;
          // Expanding once here gives readers of OutputDirectoryExpanded a ready path, while
          // SaveToXml writes back the raw text with its variables intact.
          outputDirectoryExpanded = outputDirectory == null ? null : Environment.ExpandEnvironmentVariables(outputDirectory);
      }
    }

    public string OutputDirectoryExpanded
    {
      get { return outputDirectoryExpanded; }
    }

    public string BaseFileName
    {
      get { return baseFileName; }
      set { baseFileName = value; }
    }

    /// <summary>
    /// Maps an object type name to the object names chosen for it; loading sets null rather than an
    /// empty map when the file lists no types.
    /// </summary>
    public IDictionary<string, IList<string>> DatabaseObjects
    {
      get { return databaseObjects; }
      set { databaseObjects = value; }
    }

    public IOptionGroup Options
    {
      get { return options; }
      set { options = value; }
    }

    public DateTime LastUsedDate
    {
      get { return lastUsedDate; }
      set { lastUsedDate = value; }
    }

    public bool AppendTimestamp
    {
      get { return appendTimestamp; }
      set { appendTimestamp = value; }
    }

    public CompressionInfo CompressionInfo
    {
        get
        {
            // Created on first read, even after null was assigned, so SaveToXml and the
            // Compression case of LoadFromXml always have an instance to work with.
            if (compressionInfo == null)
            {
                compressionInfo = new CompressionInfo();
            }
            
            return compressionInfo;
        }
        set
        {
            compressionInfo = value;
        }
    }

    public SchemaExportMode Mode
    {
      get { return mode; }
      set { mode = value; }
    }

    public int MaxDays
    {
      get { return maxDays; }
      set { maxDays = value; }
    }

    public int MaxFilesCount
    {
      get { return maxFilesCount; }
      set { maxFilesCount = value; }
    }

    public void SaveToXml(XmlTextWriter writer)
    {
      writer.WriteStartDocument();
      writer.WriteComment(" Devart (www.vendor.example), export template file");
      writer.WriteComment(" Modifying this generated file will probably render it invalid ");

      writer.WriteStartElement("ExportTemplate");
      // Written with the invariant culture so the attribute text doesn't depend on the machine's
      // locale.
      writer.WriteAttributeString("FormatVersion", 1.ToString(CultureInfo.InvariantCulture));

      writer.WriteStartElement("LastSuccessfullDate");
      // The sortable pattern gives a culture-independent yyyy-MM-ddTHH:mm:ss text, which
      // LoadFromXml parses back with the invariant format info.
      writer.WriteString(lastUsedDate.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern));
      writer.WriteEndElement();

      writer.WriteStartElement("Provider");
      writer.WriteString(Provider.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("ConnectionName");
      // A null or empty value yields a self-closing element, which LoadFromXml skips, so on load
      // the field keeps whatever value it already had.
      writer.WriteString(ConnectionName);
      writer.WriteEndElement();

      writer.WriteStartElement("ConnectionString");
      writer.WriteString(ConnectionString);
      writer.WriteEndElement();

      writer.WriteStartElement("Database");
      writer.WriteString(Database);
      writer.WriteEndElement();

      writer.WriteStartElement("OutputDirectory");
      writer.WriteString(OutputDirectory);
      writer.WriteEndElement();

      writer.WriteStartElement("BaseFileName");
      writer.WriteString(BaseFileName);
      writer.WriteEndElement();

      writer.WriteStartElement("Mode");
      writer.WriteString(Mode.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("AppendTimestamp");
      writer.WriteString(AppendTimestamp.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();

      writer.WriteStartElement("MaxDays");
      writer.WriteString(MaxDays.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();

      writer.WriteStartElement("MaxFilesCount");
      writer.WriteString(MaxFilesCount.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();

      // Written before the object list and the options; reading does not rely on this order,
      // because LoadFromXml dispatches on element names.
      this.CompressionInfo.SaveToXml(writer);

      SaveDatabaseObjects(writer);

      writer.WriteStartElement("Options");
      // The option group writes its own content inside the Options element, so options must be
      // non-null at this point.
      options.Save(writer);
      writer.WriteEndElement();

      writer.WriteEndElement();
      writer.WriteEndDocument();
    }

    private void SaveDatabaseObjects(XmlTextWriter writer)
    {
      writer.WriteStartElement("DatabaseObjects");

      // Without a selection the element is still written, empty, and loading it again gives a null
      // selection.
      if (databaseObjects != null)
        foreach (string objectType in databaseObjects.Keys)
        {
          // Each stored name becomes one DatabaseObject element, in the list's own order.
          ICollection<string> list = databaseObjects[objectType];
          writer.WriteStartElement("DatabaseObjectType");
          writer.WriteAttributeString("ObjectType", objectType);

          foreach (string obj in list)
          {
            writer.WriteStartElement("DatabaseObject");
            writer.WriteString(obj);
            writer.WriteEndElement();
          }

          writer.WriteEndElement();
        }

      writer.WriteEndElement();
    }

    /// <summary>
    /// Builds the message from the file name, the reader's current line and the expected and actual
    /// element names, then throws it as a MessageException.
    /// </summary>
    private static void ThrowDataFormatError(string fileName, XmlTextReader reader, string expected, string actual)
    {
        throw new MessageException(
          string.Format(CultureInfo.CurrentCulture, ProviderSR.InvalidBackupProject, fileName, reader.LineNumber, expected, actual));
    }

    public void LoadFromXml(string fileName, XmlTextReader reader)
    {
      int formatVersion = 0;

      // MoveToContent skips the XML declaration and the comments that SaveToXml writes, landing
      // the reader on the root element.
      reader.MoveToContent();
      if (reader.Name != "ExportTemplate")
      {
        ThrowDataFormatError(fileName, reader, "ExportTemplate", reader.Name);
      }

      string formatVersionString = reader.GetAttribute("FormatVersion");
      // A non-numeric attribute makes int.Parse throw FormatException, which LoadFromFile reports
      // as an invalid file format.
      if (!string.IsNullOrEmpty(formatVersionString))
        formatVersion = int.Parse(formatVersionString, NumberStyles.Integer);

      while (reader.Read())
      {
        // Only start tags that have content are handled; end tags, text and self-closing elements
        // fall through, so an empty element never changes a field.
        if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
          continue;

        switch (reader.Name)
        {
            case "LastSuccessfullDate":
                // Each simple case steps onto the element's text node and takes its Value, and the
                // outer loop then reads on past the end tag.
                reader.Read();
                // Reset first, so unparsable date text yields MinValue rather than leaving the
                // previous value.
                lastUsedDate = DateTime.MinValue;

                DateTime parsedDate;
                if (DateTime.TryParse(reader.Value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out parsedDate))
                    lastUsedDate = parsedDate;
                break;

            case "Provider":
                reader.Read();
                // The Guid constructor throws FormatException on malformed text, which
                // LoadFromFile turns into a format error.
                this.Provider = new Guid(reader.Value);
                break;

            case "ConnectionName":
                reader.Read();
                connectionName = reader.Value;
                break;

            case "ConnectionString":
                reader.Read();
                connectionString = reader.Value;
                break;

            case "Database":
                reader.Read();
                database = reader.Value;
                break;

            case "OutputDirectory":
                reader.Read();
                OutputDirectory = reader.Value;
                break;

            case "BaseFileName":
                reader.Read();
                baseFileName = reader.Value;
                break;

            case "DatabaseObjects":
                // LoadDatabaseObjects consumes nodes up to the closing DatabaseObjects tag, so the
                // outer loop resumes after the whole block.
                LoadDatabaseObjects(reader);
                break;

            case "Options":
                reader.Read();
                // The option group reads its own content from the current position, so Options
                // must already be assigned here.
                Options.Load(reader);
                break;

            case "AppendTimestamp":
                reader.Read();
                // bool.TryParse accepts True or False in any letter case, which matches what
                // AppendTimestamp.ToString writes; any other text gives false.
                if (!bool.TryParse(reader.Value, out appendTimestamp))
                    appendTimestamp = false;
                break;

            case "Mode":
                reader.Read();
                try
                {
                    // Enum.Parse matches names case-sensitively and throws ArgumentException for
                    // an unknown name, and that case falls back to All.
                    Mode = (SchemaExportMode)Enum.Parse(Mode.GetType(), reader.Value);
                }
                catch (ArgumentException)
                {
                    Mode = SchemaExportMode.All;
                }
                break;

            case "MaxDays":
                reader.Read();
                // NumberStyles.None rejects signs and surrounding whitespace, so a stored -1 fails
                // to parse and becomes 0.
                if (!int.TryParse(reader.Value, NumberStyles.None, CultureInfo.InvariantCulture, out maxDays))
                    maxDays = 0;
                break;

            case "MaxFilesCount":
                reader.Read();
                if (!int.TryParse(reader.Value, NumberStyles.None, CultureInfo.InvariantCulture, out maxFilesCount))
                    maxFilesCount = 0;
                break;

            case "Compression":
                // The compression block reads itself from the current element, and the getter
                // supplies an instance if none exists yet.
                this.CompressionInfo.LoadFromXml(reader);
                break;  
        }
      }
    }

    public void LoadFromFile(string fileName)
    {
      XmlTextReader reader = null;
      Exception ex = null;
      int lineNumber = 0;

      try
      {
          // StreamReader throws when the file is missing or unreadable; those I/O and access
          // errors are rethrown with their own message, while parse errors are collected below.
          reader = new XmlTextReader(new StreamReader(fileName));
          reader.WhitespaceHandling = WhitespaceHandling.None;
          // With a null resolver the reader does not fetch external entities or DTDs while
          // loading.
          reader.XmlResolver = null;
          LoadFromXml(fileName, reader);
      }
      catch (UnauthorizedAccessException e)
      {
          throw new MessageException(e.Message, e);
      }
      catch (IOException e)
      {
          throw new MessageException(e.Message, e);
      }
      catch (XmlException eXml)
      {
        ex = eXml;
      }
      catch (ArgumentNullException eNull)
      {
        ex = eNull;
      }
      catch (ArgumentException eArg)
      {
        ex = eArg;
      }
      catch (InvalidOperationException eInvalid)
      {
        ex = eInvalid;
      }
      catch (FormatException eFormat)
      {
        ex = eFormat;
      }
      finally
      {
        if (reader != null)
        {
          // The line number is taken before the reader is closed, so the error message can point
          // at where parsing stopped.
          lineNumber = reader.LineNumber;
          reader.Close();
        }
      }

      // Thrown after the finally block, so the reader is already closed; the message carries the
      // file name, the line and the inner error text.
      if (ex != null)
      {
        throw new MessageException(string.Format(CultureInfo.CurrentCulture, DbErrorsRes.InvalidXmlFileFormat, fileName, lineNumber, ex.Message));
      }
    }

    /// <summary>
    /// Entered on the opening DatabaseObjects tag, this visits each following node until the
    /// matching end tag, or stops at once for a self-closing element.
    /// </summary>
    private void LoadDatabaseObjects(XmlTextReader reader)
    {
      Dictionary<string, IList<string>> allObjects = new Dictionary<string, IList<string>>();
      do
      {
        // Stopping on the outer end tag leaves the reader there, so LoadFromXml's next Read moves
        // past the whole block.
        if (reader.Name == "DatabaseObjects" && (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement))
          break;

        if (reader.Name == "DatabaseObjectType")
          LoadSingleDatabaseObjectType(reader, allObjects);
      } while (reader.Read());

      // A block with no types gives null, the same result as a template saved without any
      // selection.
      if (allObjects.Count == 0)
        databaseObjects = null;
      else
        databaseObjects = allObjects;
    }

    /// <summary>
    /// Entered on a DatabaseObjectType start tag, this collects the text of each DatabaseObject
    /// child that has content until that type's end tag is reached.
    /// </summary>
    private void LoadSingleDatabaseObjectType(XmlTextReader reader, Dictionary<string, IList<string>> allObjects)
    {
      string objType = reader.GetAttribute("ObjectType");
      List<string> currObjNames = new List<string>();
      
      // Dictionary.Add throws ArgumentException for a repeated ObjectType and
      // ArgumentNullException when the attribute is missing; LoadFromFile reports both as a format
      // error.
      allObjects.Add(objType, currObjNames);

      do
      {
        if (reader.Name == "DatabaseObjectType")
        {
          // A self-closing type element ends here at once, which registers the type with an empty
          // name list.
          if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement)
            break;
        }

        // A self-closing object element holds no name, and reading past it would skip the next one.
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "DatabaseObject" && !reader.IsEmptyElement)
        {
          reader.Read();
          string objName = reader.Value;

          // If the element has no text, Read lands on its end tag, whose Value is empty, so
          // nothing is added.
          if (!string.IsNullOrEmpty(objName))
            currObjNames.Add(objName);
        }
      } while (reader.Read());
    }
  }
}
