// Stand-in for the IDE shell's error list and text editor types the modules name.
namespace Devart.Shell
{
  public enum ErrorCategory { Error, Warning, Message }

  public enum OutputLevel { None, Normal, Manual }

  /// <summary>A span of text: its start line and column.</summary>
  public class TextSpan
  {
    public int StartLine, StartColumn;

    /// <summary>The first line of the span.</summary>
    public int Top { get { return StartLine; } set { StartLine = value; } }
    /// <summary>The first column of the span.</summary>
    public int Left { get { return StartColumn; } set { StartColumn = value; } }
  }

  public interface IError
  {
    IErrorProvider Provider { get; }
    ErrorCategory Category { get; }
    string Description { get; }
    string Moniker { get; }
    TextSpan Span { get; }
  }

  public interface IErrorProvider
  {
    IError AddError(ErrorCategory category, string description, string moniker, object value);
    bool CanNavigate(IError error);
    void NavigateToError(IError error);
    void OnRemoveError(IError error);
  }

  public class Error : IError
  {
    public Error(IErrorProvider provider, ErrorCategory category, string description, string moniker, TextSpan span)
    {
      Provider = provider;
      Category = category;
      Description = description;
      Moniker = moniker;
      Span = span;
    }

    public IErrorProvider Provider { get; private set; }
    public ErrorCategory Category { get; private set; }
    public string Description { get; private set; }
    public string Moniker { get; private set; }
    public TextSpan Span { get; private set; }
  }

  public interface ITextMarker
  {
  }

  public interface ITextAddress
  {
  }
}
