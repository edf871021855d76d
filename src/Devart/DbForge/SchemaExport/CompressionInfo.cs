/*
 * Holds the archive settings for a schema export (whether to compress, the level, the encryption
 * algorithm, the archive comment and the password) and round-trips them through XML. SaveToXml
 * writes a Compression element that has children only when Compress is set. LoadFromXml resets
 * compress, level and comment, then walks the reader up to the end of Compression, and turns
 * Compress on when a CompressLevel element appears. The password is neither written to nor read
 * from XML.
 */
using System;

using Ionic.Zlib;
using Ionic.Zip;

using Devart.DbForge.SchemaExport;
using System.Windows.Forms;
using Devart.Shell.Controls;

#pragma warning disable 1591

namespace Devart.DbForge.SchemaExport
{      
 public class CompressionInfo     
{
  private bool FCompress;
  private string FArchiveComment;
  private CompressionLevel FCompressionLevel;
  private EncryptionAlgorithm FEncryption;
  private string FPassword;

  /// <summary>
  /// Default instance: no compression, empty comment, default level, no encryption and an empty
  /// password.
  /// </summary>
  public CompressionInfo() : this(false, "", CompressionLevel.Default, EncryptionAlgorithm.None, String.Empty)
  {
  }

  public CompressionInfo(bool compress, string archiveComment, CompressionLevel level, EncryptionAlgorithm encryption, string password)
  {
    FCompress = compress;
    FArchiveComment = archiveComment;
    FCompressionLevel = level;
    FEncryption = encryption;
    FPassword = password;
  }

  public bool Compress
  {
    get
    {
      return FCompress;
    }
    set
    {
      FCompress = value;
    }
  }

  public string ArchiveComment
  {
    get
    {
      return FArchiveComment;
    }
    set
    {
      FArchiveComment = value;
    }
  }

  public CompressionLevel CompressionLevel
  {
    get
    {
      return FCompressionLevel;
    }
    set
    {
      FCompressionLevel = value;
    }
  }

  public EncryptionAlgorithm Encryption
  {
    get
    {
      return FEncryption;
    }
    set
    {
      FEncryption = value;
    }
  }

  public string Password
  {
    get
    {
      return FPassword;
    }
    set
    {
      FPassword = value;
    }
  }

  public void SaveToXml(System.Xml.XmlWriter writer)
  {
    writer.WriteStartElement("Compression");
    if (Compress)
    {
      writer.WriteStartElement("CompressLevel");
      writer.WriteString(CompressionLevel.ToString());
      writer.WriteEndElement();
      writer.WriteStartElement("CompressEncrypted");
      writer.WriteString(Encryption.ToString());
      writer.WriteEndElement();
      writer.WriteStartElement("CompressComment");
      // xml:space="preserve" keeps leading, trailing and repeated whitespace of the comment when
      // it is read back.
      writer.WriteAttributeString("xml", "space", null, "preserve");
      writer.WriteString(ArchiveComment);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }

  public void LoadFromXml(System.Xml.XmlReader reader)
  {
    // Encryption and Password are not reset here, so earlier values remain when the XML has no
    // CompressEncrypted element.
    Compress = false;
    CompressionLevel = CompressionLevel.Default;
    ArchiveComment = "";
    do
    {
        // Empty elements are skipped because they have no text node to read, so an empty
        // CompressLevel leaves Compress false.
        if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
        {

            switch (reader.Name)
              {
                case "CompressLevel":
                  // CompressLevel on its own marks the settings as compressed, matching SaveToXml,
                  // which writes it only when Compress is true.
                  Compress = true;
                  // Moves to the text node, whose Value is the element text. A member name such as
                  // "Default" parses, while an unknown name throws ArgumentException and falls
                  // back to Default.
                  reader.Read();
                  try
                  {
                    CompressionLevel = (CompressionLevel)Enum.Parse(CompressionLevel.GetType(), reader.Value);
                  }
                  catch (ArgumentException)
                  {
                    CompressionLevel = CompressionLevel.Default;
                  }
                  break;
                case "CompressComment":
                  reader.Read();
                  ArchiveComment = reader.Value;
                  break;
                case "CompressEncrypted":
                  reader.Read();
                  try
                  {
                    Encryption = (EncryptionAlgorithm)Enum.Parse(Encryption.GetType(), reader.Value);
                  }
                  catch (ArgumentException)
                  {
                    Encryption = EncryptionAlgorithm.None;
                  }
                  break;
              }
            // In a do-while loop, continue jumps to the while condition, which reads the next
            // node.
            continue;
        }
        // Stops at the closing Compression tag or at a self-closing Compression element, which
        // SaveToXml writes when Compress is false, and leaves the reader on that node.
        if (reader.Name == "Compression" && (reader.NodeType == System.Xml.XmlNodeType.EndElement || reader.IsEmptyElement))
          break;
    }
    while (reader.Read());
  }
}

}

#pragma warning restore
