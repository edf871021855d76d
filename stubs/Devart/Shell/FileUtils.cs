// Stand-in for the IDE shell's file utilities: paths, encodings of the system and of a file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Devart.Shell.Common.Utils
{
  public static class FileUtils
  {
    /// <summary>The path made absolute against baseDirectory when it is relative.</summary>
    public static string EvaluateAbsolutePath(string baseDirectory, string path)
    {
      if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
        return path;
      return Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(baseDirectory) ? Directory.GetCurrentDirectory() : baseDirectory, path));
    }

    public static void DecomposePath(string path, out string directory, out string fileName)
    {
      directory = Path.GetDirectoryName(path);
      fileName = Path.GetFileName(path);
    }

    /// <summary>The encodings of the system by display name; without the private ("x-") ones when asked.</summary>
    public static List<EncodingInfo> GetSystemEncodings(bool standardOnly)
    {
      IEnumerable<EncodingInfo> encodings = Encoding.GetEncodings();
      if (standardOnly)
        encodings = encodings.Where(info => !info.Name.StartsWith("x-", System.StringComparison.Ordinal));
      return encodings.OrderBy(info => info.DisplayName).ToList();
    }

    /// <summary>The encoding a file's byte order mark names; the system default when it has none.</summary>
    public static Encoding GetFileEncoding(string fileName)
    {
      var bom = new byte[4];
      int read;
      using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
        read = stream.Read(bom, 0, 4);
      if (read >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
        return Encoding.UTF8;
      if (read >= 2 && bom[0] == 0xFF && bom[1] == 0xFE)
        return Encoding.Unicode;
      if (read >= 2 && bom[0] == 0xFE && bom[1] == 0xFF)
        return Encoding.BigEndianUnicode;
      return Encoding.Default;
    }
  }
}
