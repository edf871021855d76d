// Stand-in for the shell services and small types the wizards and pages call: global settings, error
// reporting, option edit sessions, path validation results, the StringBuilder trim and connection creation flags.
using System;
using System.Text;

namespace Devart.Shell
{
  /// <summary>The shell's global settings; present only in the full IDE.</summary>
  public interface IGlobalsService
  {
  }

  /// <summary>Tells the errors meant for the user as they are from those to report.</summary>
  public interface IErrorReportService
  {
    bool IsMessageException(object sender, Exception exception);
  }

  public class ErrorReportService : IErrorReportService
  {
    public bool IsMessageException(object sender, Exception exception) => exception is MessageException || exception is OperationCanceledException;
  }

  /// <summary>Edit sessions on the option groups: an edited copy, committed into the group or dropped.</summary>
  public interface IOptionService
  {
    IOptionGroup StartEditGroup(string name);
    void FinishEditGroup(string name, bool commit);
  }
}

namespace Devart.Shell.Common.Utils
{
  /// <summary>What FileUtils.ValidatePath found.</summary>
  public enum ValidatePathResult { Ok, File, Directory, RelativePath, IdenticalPath, NotExists, Invalid }

  [Flags]
  public enum ValidatePathOptions { None = 0, Relative = 1, CheckFileExists = 2 }
}

namespace Devart.Shell.Common
{
  public static class StringBuilderExtensions
  {
    /// <summary>Removes white space from both ends of the builder's text.</summary>
    public static StringBuilder Trim(this StringBuilder sb)
    {
      int end = sb.Length;
      while (end > 0 && char.IsWhiteSpace(sb[end - 1]))
        end--;
      sb.Length = end;
      int start = 0;
      while (start < sb.Length && char.IsWhiteSpace(sb[start]))
        start++;
      return sb.Remove(0, start);
    }
  }
}

namespace Devart.DbForge
{
  /// <summary>How DbForgeUtils.CreateConnection makes a connection.</summary>
  [Flags]
  public enum ConnectionCreationOptions { None = 0, UseWindowHandle = 1, UseConnectionCache = 2 }
}
