// Stand-in for the IDE shell's command-line framework: the parsed command line, the provider base with its
// option reading and event pump, the provider attribute, usage and execution errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell
{
  public interface ICommandLineOption
  {
    string Name { get; }
    string Value { get; }
  }

  public interface ICommandLine
  {
    string Argument { get; }
    IList<ICommandLineOption> Options { get; }
  }

  public enum CommandLineOutputFormatType { Console, Text }

  public enum CommandLineErrorCodes { Success = 0, UsageError = 1, ExecutionError = 2, DbError = 3 }

  /// <summary>A command line written wrongly: the exit code is UsageError.</summary>
  public class CommandLineUsageException : Exception
  {
    public CommandLineUsageException(string message) : base(message)
    {
    }
  }

  /// <summary>A command that failed while running, with the exit code to return.</summary>
  public class CommandLineException : Exception
  {
    public CommandLineException(CommandLineErrorCodes errorCode, string message) : this(errorCode, message, null)
    {
    }

    public CommandLineException(CommandLineErrorCodes errorCode, string message, Exception innerException) : base(message, innerException)
    {
      ErrorCode = errorCode;
    }

    public CommandLineErrorCodes ErrorCode { get; private set; }
  }

  /// <summary>Names the argument (such as "script") a provider class runs; Feature is the edition feature it needs.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandLineProviderAttribute : Attribute
  {
    public CommandLineProviderAttribute(string argument)
    {
      Argument = argument;
    }

    public string Argument { get; private set; }
    public string Feature { get; set; }
  }

  /// <summary>
  /// A command-line provider: ReadOption takes each option, CheckForRequiredOptions names a missing one,
  /// DoWork runs BeforeDoWork and DoWorkInternal and returns the exit code.
  /// </summary>
  public abstract class BaseCommandLineProvider
  {
    readonly Dictionary<string, string> shortNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> readOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    bool progressBegun;

    /// <summary>Set by a provider when its asynchronous operation has ended.</summary>
    protected bool operationDone;

    public string Argument { get; private set; }
    public bool CancelRequested { get; set; }

    /// <summary>True after a progress line was written and not yet ended by a line break.</summary>
    protected bool ProgressBegun => progressBegun;

    /// <summary>Lets the window messages of the running process (when it has windows) through while a provider waits.</summary>
    public static void DoEvents()
    {
      if (Application.OpenForms.Count > 0)
        Application.DoEvents();
      System.Threading.Thread.Sleep(10);
    }

    /// <summary>Makes shortName another name of the option longName.</summary>
    protected void RegShortOptionName(string shortName, string longName) => shortNames[shortName] = longName;

    /// <summary>The full option name of a short one, or the name itself.</summary>
    protected string GetLongOptionName(string name) => name != null && shortNames.TryGetValue(name, out string longName) ? longName : name;

    /// <summary>Refuses an option given twice for the argument, under its own or its short name.</summary>
    protected void ValidateOption(string argument, string name)
    {
      string longName = GetLongOptionName(name);
      if (!string.IsNullOrEmpty(longName) && !readOptions.Add(longName))
        throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, "The option /{0} is given more than once for /{1}.", longName, argument));
    }

    /// <summary>Takes an option no provider level knows: refused as an unknown switch.</summary>
    public virtual void ReadOption(string argument, ICommandLineOption option)
    {
      throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, "Unknown switch /{0}.", option.Name));
    }

    /// <summary>The name of a required option that is missing, or null.</summary>
    protected virtual string CheckForRequiredOptions(string argument) => null;

    protected virtual void BeforeDoWork(ICommandLine commandLine)
    {
    }

    protected abstract int DoWorkInternal(ICommandLine commandLine);

    /// <summary>Reads the options of the command line, checks the required ones, and runs the command.</summary>
    public int DoWork(ICommandLine commandLine)
    {
      Argument = commandLine.Argument;
      readOptions.Clear();
      foreach (ICommandLineOption option in commandLine.Options)
        ReadOption(commandLine.Argument, option);
      string missing = CheckForRequiredOptions(commandLine.Argument);
      if (missing != null)
        throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, "The option /{0} is required for /{1}.", missing, commandLine.Argument));
      operationDone = false;
      BeforeDoWork(commandLine);
      return DoWorkInternal(commandLine);
    }

    public virtual void CancelAsync()
    {
      CancelRequested = true;
    }

    public virtual IDictionary<string, string> GetArgumentsDescription() => new Dictionary<string, string>();

    public virtual IDictionary<string, string> GetOptionsDescription(string argument, CommandLineOutputFormatType formatType) => new Dictionary<string, string>();

    /// <summary>Rewrites the current console line with a progress text.</summary>
    protected void WriteProgressMessage(string message)
    {
      progressBegun = true;
      Console.Write("\r" + message);
    }

    /// <summary>Writes a message on a line of its own, ending a progress line first.</summary>
    protected void WriteMessage(string message)
    {
      if (progressBegun)
      {
        Console.WriteLine();
        progressBegun = false;
      }
      Console.WriteLine(message);
    }
  }

  public static class CommandLineUtils
  {
    /// <summary>An encoding given by its code page number or its name, such as 65001 or utf-8.</summary>
    public static Encoding GetEncoding(string value)
    {
      try
      {
        return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out int codePage)
          ? Encoding.GetEncoding(codePage) : Encoding.GetEncoding(value);
      }
      catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
      {
        throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, "Unknown encoding '{0}'.", value));
      }
    }
  }
}
