// Stand-in for the IDE's engine utilities: the log file, the character buffer (CharList) the export fills,
// the provider ids, and the error handling modes of the option groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Devart.DbForge
{
  public static class Constants
  {
    /// <summary>The SQL Server provider: the key of its IoC container.</summary>
    public static readonly Guid SqlProviderId = new Guid("8A6CF4C2-9F5E-4B0B-9D3E-6C2E1C3B7A51");
  }

  /// <summary>What an operation does when an error occurs: ask the user, go on past it, or stop.</summary>
  public enum ErrorHandlingMode { Prompt, Continue, Abort }

  /// <summary>A log written line by line, each line stamped with the time.</summary>
  public class LogFile : IDisposable
  {
    readonly string path;
    readonly Encoding encoding;
    StreamWriter writer;

    public LogFile(string path, Encoding encoding)
    {
      this.path = path;
      this.encoding = encoding;
    }

    /// <summary>Opens the file for appending; fails when it cannot be written.</summary>
    public void Start()
    {
      writer = new StreamWriter(path, true, encoding) { AutoFlush = true };
    }

    public void Write(string text) => writer?.Write(text);

    public void WriteLine(string text) => writer?.WriteLine(string.IsNullOrEmpty(text) ? text : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ", CultureInfo.InvariantCulture) + text);

    public void WriteError(string text) => WriteLine("Error: " + text);

    public void Dispose()
    {
      writer?.Dispose();
      writer = null;
    }
  }

  /// <summary>A growing list of characters whose array can be read directly.</summary>
  public class CharList : IList<char>
  {
    char[] data;
    int count;

    public CharList(int capacity)
    {
      data = new char[Math.Max(capacity, 16)];
    }

    /// <summary>The underlying array; the first Count characters are the list.</summary>
    public char[] RawData => data;
    public int Count => count;
    public bool IsReadOnly => false;

    public char this[int index]
    {
      get { return index < count ? data[index] : throw new ArgumentOutOfRangeException(nameof(index)); }
      set { if (index < count) data[index] = value; else throw new ArgumentOutOfRangeException(nameof(index)); }
    }

    void Reserve(int more)
    {
      if (count + more > data.Length)
        Array.Resize(ref data, Math.Max(data.Length * 2, count + more));
    }

    public void Add(char item)
    {
      Reserve(1);
      data[count++] = item;
    }

    public void AddRange(string text)
    {
      if (string.IsNullOrEmpty(text))
        return;
      Reserve(text.Length);
      text.CopyTo(0, data, count, text.Length);
      count += text.Length;
    }

    public void AddRange(char[] chars, int index, int length)
    {
      Reserve(length);
      Array.Copy(chars, index, data, count, length);
      count += length;
    }

    public void Clear() => count = 0;

    public override string ToString() => new string(data, 0, count);

    public int IndexOf(char item) => Array.IndexOf(data, item, 0, count);
    public bool Contains(char item) => IndexOf(item) >= 0;
    public void CopyTo(char[] array, int arrayIndex) => Array.Copy(data, 0, array, arrayIndex, count);

    public void Insert(int index, char item)
    {
      Reserve(1);
      Array.Copy(data, index, data, index + 1, count - index);
      data[index] = item;
      count++;
    }

    public void RemoveAt(int index)
    {
      Array.Copy(data, index + 1, data, index, count - index - 1);
      count--;
    }

    public bool Remove(char item)
    {
      int index = IndexOf(item);
      if (index >= 0)
        RemoveAt(index);
      return index >= 0;
    }

    public IEnumerator<char> GetEnumerator()
    {
      for (int i = 0; i < count; i++)
        yield return data[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
