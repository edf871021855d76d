// Stand-in for the IDE's SQL language services: name converter, code formatter and their settings.
using System;
using Devart.Shell;

namespace Devart.DbForge
{
  [Flags]
  public enum ValidateOptions
  {
    None = 0,
    /// <summary>Quote the name when it needs quoting.</summary>
    QuoteIfNeeded = 0x1,
    /// <summary>The name may hold a schema part.</summary>
    SchemaIncluded = 0x2,
    /// <summary>Compare ignoring case.</summary>
    CaseInsensitive = 0x4,
    /// <summary>Ignore a left quote when comparing.</summary>
    LeftQuote = 0x8,
    /// <summary>Ignore a right quote when comparing.</summary>
    RightQuote = 0x10,
    /// <summary>Quote reserved words too.</summary>
    CheckReservedWords = 0x20,
    SchemaNamePrefix = 0x40,
    BuiltInName = 0x80,
    /// <summary>Quote every reserved word, not only the common ones.</summary>
    FullProhibitedWords = 0x100,
    /// <summary>Quote names with special characters or a first character that is not a letter.</summary>
    SpecificCharsAndFirstLetter = 0x200,
    All = 0x3FF
  }

  public interface ISchemaObjectNameConverter
  {
    string Validate(string name);
    string Validate(string name, ValidateOptions options);
    int Compare(string name1, string name2, ValidateOptions options);
    /// <summary>Joins name parts into a qualified name.</summary>
    string Build(params string[] parts);
    /// <summary>The name as the server stores it: without quotes.</summary>
    string NormalizeObjectName(string name);
  }

  public interface ICodeFormatter
  {
    string FormatText(string text);
    string FormatText(string text, IOptionGroup options, CodeFormatterSettings settings);
  }

  public interface IDbLanguageService
  {
    ISchemaObjectNameConverter NameConverter { get; }
    ICodeFormatter CreateFormatter();
  }

  /// <summary>How the formatter treats one piece of text.</summary>
  public class CodeFormatterSettings
  {
    public CodeFormatterSettings(IIocContainer container)
    {
      Container = container;
    }

    public IIocContainer Container { get; private set; }
    public bool AnsiQuotes { get; set; }
    public string Delimiter { get; set; }
    public bool SyntaxCheckEnabled { get; set; }
  }
}
