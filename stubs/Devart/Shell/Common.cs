// Stand-in for the IDE shell's small common types: generic event arguments, utilities, argument guard.
using System;
using System.Text;

namespace Devart.Shell
{
  public class EventArgs<T> : EventArgs
  {
    public EventArgs(T value)
    {
      Value = value;
    }

    public T Value { get; private set; }
  }
}

namespace Devart.Shell.Common.Utils
{
  public static class MiscUtils
  {
    /// <summary>True for null and for a database null.</summary>
    public static bool IsNull(object value) => value == null || value is DBNull;

    /// <summary>Puts the comment prefix before every line of the text.</summary>
    public static string CommentString(string text, string commentPrefix)
    {
      var sb = new StringBuilder();
      string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
      for (int i = 0; i < lines.Length; i++)
      {
        if (i > 0)
          sb.AppendLine();
        sb.Append(commentPrefix).Append(' ').Append(lines[i]);
      }
      return sb.ToString();
    }

    /// <summary>A time stamp for FinishTiming.</summary>
    public static long StartTiming() => System.Diagnostics.Stopwatch.GetTimestamp();

    /// <summary>Seconds since the StartTiming stamp.</summary>
    public static double FinishTiming(long start) => (System.Diagnostics.Stopwatch.GetTimestamp() - start) / (double)System.Diagnostics.Stopwatch.Frequency;

    /// <summary>f of the object when it is a T; otherwise the default given.</summary>
    public static TResult ReturnIfImplements<T, TResult>(object obj, Func<T, TResult> f, TResult defaultValue) => obj is T t ? f(t) : defaultValue;
  }
}

namespace Devart
{
  public static class Guard
  {
    public static void ArgumentNotNull(object value, string paramName)
    {
      if (value == null)
        throw new ArgumentNullException(paramName);
    }

    public static void ArgumentNotNegative(int value, string paramName)
    {
      if (value < 0)
        throw new ArgumentOutOfRangeException(paramName);
    }
  }
}
