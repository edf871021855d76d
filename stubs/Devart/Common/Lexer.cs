// Stand-in for the host's SQL lexer (Devart.Common) and its SQL Server tables: splits text into words,
// quoted names, strings, numbers and symbols, skipping blanks and comments.
using System;
using System.Collections.Generic;
using System.Text;

namespace Devart.Common
{
  [Flags]
  public enum LexerBehavior
  {
    None = 0,
    /// <summary>A tilde is skipped like a blank.</summary>
    SkipTilde = 1,
    /// <summary>Text in double quotes is a string, not a name.</summary>
    SkipDoubleQuote = 2,
    /// <summary>Operators of two characters (&lt;=, &lt;&gt;, ...) are one token.</summary>
    CombineOperators = 4,
    NoViewCodes = 8
  }

  /// <summary>The characters that are symbols, and the reserved words.</summary>
  public class LexerTable
  {
    public LexerTable(string symbols, params string[] keywords)
    {
      Symbols = symbols;
      Keywords = new HashSet<string>(keywords, StringComparer.OrdinalIgnoreCase);
    }

    public string Symbols { get; private set; }
    public HashSet<string> Keywords { get; private set; }
  }

  public enum LexemType { End, Keyword, Identifier, QuotedIdentifier, String, Number, Symbol }

  public class Lexem
  {
    public Lexem(LexemType type, string text)
    {
      Type = type;
      Text = text;
    }

    public LexemType Type { get; private set; }
    public string Text { get; private set; }

    public override string ToString() => Text;
  }

  public class Lexer
  {
    readonly string text;
    readonly LexerTable symbols;
    readonly LexerTable keywords;
    readonly LexerBehavior behavior;
    int position;

    public Lexer(string text, LexerTable symbols, LexerTable keywords, LexerBehavior behavior)
    {
      this.text = text ?? string.Empty;
      this.symbols = symbols;
      this.keywords = keywords;
      this.behavior = behavior;
    }

    /// <summary>The next token; at the end of the text one of type End with empty text.</summary>
    public Lexem GetNextToken()
    {
      SkipBlanks();
      if (position >= text.Length)
        return new Lexem(LexemType.End, string.Empty);
      int start = position;
      char c = text[position];
      if (c == '[')
        return Quoted(start, ']', LexemType.QuotedIdentifier);
      if (c == '\'')
        return Quoted(start, '\'', LexemType.String);
      if (c == '"')
        return Quoted(start, '"', (behavior & LexerBehavior.SkipDoubleQuote) != 0 ? LexemType.String : LexemType.QuotedIdentifier);
      if (char.IsDigit(c))
      {
        while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '.'))
          position++;
        return new Lexem(LexemType.Number, text.Substring(start, position - start));
      }
      if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
      {
        while (position < text.Length && (char.IsLetterOrDigit(text[position]) || "_@#$".IndexOf(text[position]) >= 0))
          position++;
        string word = text.Substring(start, position - start);
        return new Lexem(keywords != null && keywords.Keywords.Contains(word) ? LexemType.Keyword : LexemType.Identifier, word);
      }
      position++;
      if ((behavior & LexerBehavior.CombineOperators) != 0 && position < text.Length
          && Array.IndexOf(new[] { "<=", ">=", "<>", "!=", "!<", "!>", "||", "::" }, text.Substring(start, 2)) >= 0)
        position++;
      return new Lexem(LexemType.Symbol, text.Substring(start, position - start));
    }

    Lexem Quoted(int start, char close, LexemType type)
    {
      position++;
      while (position < text.Length)
      {
        if (text[position++] != close)
          continue;
        if (position < text.Length && text[position] == close)
          position++;
        else
          break;
      }
      return new Lexem(type, text.Substring(start, position - start));
    }

    void SkipBlanks()
    {
      while (position < text.Length)
      {
        char c = text[position];
        if (char.IsWhiteSpace(c) || (c == '~' && (behavior & LexerBehavior.SkipTilde) != 0))
          position++;
        else if (c == '-' && At("--"))
          while (position < text.Length && text[position] != '\n')
            position++;
        else if (c == '/' && At("/*"))
        {
          int end = text.IndexOf("*/", position + 2, StringComparison.Ordinal);
          position = end < 0 ? text.Length : end + 2;
        }
        else
          break;
      }
    }

    bool At(string s) => string.CompareOrdinal(text, position, s, 0, s.Length) == 0;
  }

  /// <summary>The generic SQL tables.</summary>
  public static class SqlLexem
  {
    public static readonly LexerTable Symbols = new LexerTable("(),;.=<>+-*/%!&|^~");
    public static readonly LexerTable Keywords = new LexerTable(string.Empty,
      "CREATE", "ALTER", "DROP", "USE", "DATABASE", "SCHEMA", "TABLE", "VIEW", "INSERT", "UPDATE", "DELETE", "SELECT", "FROM", "WHERE", "GO");
  }
}

namespace DDanu2xbSaJ5iSysXU
{
  using Devart.Common;

  /// <summary>The SQL Server tables of the lexer.</summary>
  public static class SqlLexerTokens
  {
    public static readonly LexerTable CharTable = new LexerTable("(),;.=<>+-*/%!&|^~");
    public static readonly LexerTable KeywordTable = new LexerTable(string.Empty,
      "CREATE", "ALTER", "DROP", "USE", "DATABASE", "SCHEMA", "TABLE", "VIEW", "PROCEDURE", "FUNCTION", "TRIGGER",
      "INSERT", "UPDATE", "DELETE", "SELECT", "FROM", "WHERE", "GO", "SET", "PRINT", "EXEC", "EXECUTE", "BEGIN", "END");
  }
}
