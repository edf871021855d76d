// Stand-in for the IDE shell's own description (IShell), its tracer, message exception and small services.
using System;
using System.Diagnostics;

namespace Devart.Shell
{
  public enum IdeType { Application, Console, SqlDocument, Standalone }

  public enum BuildType { Release, Debug }

  public class ProductInfo
  {
    public BuildType BuildType { get; set; } = BuildType.Release;
  }

  public interface IShell
  {
    IdeType IdeType { get; }
    ProductInfo ProductInfo { get; }
    string ApplicationName { get; }
  }

  /// <summary>The shell as the host starts it: a window application unless the host says console.</summary>
  public class ShellService : IShell
  {
    public IdeType IdeType { get; set; } = IdeType.Application;
    public ProductInfo ProductInfo { get; } = new ProductInfo();
    public string ApplicationName { get; set; } = "Back end";

    /// <summary>The language of the user interface.</summary>
    public System.Globalization.CultureInfo LocaleInfo => System.Globalization.CultureInfo.CurrentUICulture;

    /// <summary>The shell's registry key under the hive, ending with a backslash.</summary>
    public string GetRegistryRoot(Microsoft.Win32.RegistryHive hive) => @"Software\Back end\";
  }

  public interface IOutputService
  {
    void OutputString(string pane, string text, bool activate);
    void EndGroup(string pane, string footer, bool activate);
  }

  /// <summary>Something that runs, such as an automated test session.</summary>
  public interface IRunnable
  {
    bool IsRunning { get; }
  }

  /// <summary>An error whose message is meant for the user as it is.</summary>
  public class MessageException : Exception
  {
    public MessageException(string message) : base(message)
    {
    }

    public MessageException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  /// <summary>Diagnostic output of the shell; the stand-in writes to the trace listeners.</summary>
  public static class Tracer
  {
    public static void WriteException(Exception exception) => Trace.WriteLine(exception);

    public static void WriteInfoLine(string text) => Trace.WriteLine(text);

    public static void WriteLine(string text) => Trace.WriteLine(text);
  }
}
