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

    /// <summary>The encoding the first bytes of a file (its byte order mark) name; the system default when none.</summary>
    public static Encoding GetEncoding(byte[] buffer)
    {
      if (buffer.Length >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
        return Encoding.UTF8;
      if (buffer.Length >= 2 && buffer[0] == 0xFF && buffer[1] == 0xFE)
        return Encoding.Unicode;
      if (buffer.Length >= 2 && buffer[0] == 0xFE && buffer[1] == 0xFF)
        return Encoding.BigEndianUnicode;
      return Encoding.Default;
    }

    /// <summary>The length of the file in megabytes; 0 when it does not exist.</summary>
    public static long GetFileLength(string fileName) => File.Exists(fileName) ? new FileInfo(fileName).Length / (1024 * 1024) : 0;

    /// <summary>The path cut in the middle with "..." to at most maxLength characters.</summary>
    public static string GetShortPath(string path, int maxLength)
    {
      if (path == null || path.Length <= maxLength)
        return path;
      int head = (maxLength - 3) / 2;
      return path.Substring(0, head) + "..." + path.Substring(path.Length - (maxLength - 3 - head));
    }

    /// <summary>
    /// Makes the path absolute against baseDirectory (or the current folder) and says what it is: Invalid for a
    /// malformed path; with CheckFileExists File, Directory or NotExists; else IdenticalPath when it equals
    /// currentPath, RelativePath when it was relative, Ok otherwise.
    /// </summary>
    public static ValidatePathResult ValidatePath(ref string path, string baseDirectory, ValidatePathOptions options, string currentPath)
    {
      if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return ValidatePathResult.Invalid;
      bool relative = !Path.IsPathRooted(path);
      path = Path.GetFullPath(relative && !string.IsNullOrEmpty(baseDirectory) ? Path.Combine(baseDirectory, path) : path);
      if ((options & ValidatePathOptions.CheckFileExists) != 0)
        return File.Exists(path) ? ValidatePathResult.File : Directory.Exists(path) ? ValidatePathResult.Directory : ValidatePathResult.NotExists;
      if (!string.IsNullOrEmpty(currentPath) && string.Equals(path, Path.GetFullPath(currentPath), System.StringComparison.OrdinalIgnoreCase))
        return ValidatePathResult.IdenticalPath;
      return relative && (options & ValidatePathOptions.Relative) != 0 ? ValidatePathResult.RelativePath : ValidatePathResult.Ok;
    }

    /// <summary>The name with each character a file name cannot hold replaced by '_'.</summary>
    public static string ValidateDocumentName(string name)
    {
      char[] invalid = Path.GetInvalidFileNameChars();
      return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    public static void ClearReadOnlyAttribute(string path)
    {
      if (File.Exists(path))
        File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
    }
  }
}
