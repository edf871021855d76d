/*
 * Routes everything written through this TextWriter to caller-supplied delegates. Strings and line
 * breaks go to the string callback with a false flag, and single characters go to the char
 * callback; Encoding only reports the value given to the constructor.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;


namespace CallbackWriters
{
  /// <summary>
  /// Passes written text to callbacks.
  /// </summary>
  internal class CallbackTextWriter : TextWriter
  {

    private Encoding encoding;
    private Action<string, bool> WriteStringEvent;
    private Action<char> WriteCharEvent;
    
    public CallbackTextWriter(Encoding textEncoding, Action<string, bool> writeString, Action<char> writeChar)
    {
      encoding = textEncoding;
      WriteStringEvent = writeString;
      WriteCharEvent = writeChar;
    }

    public override Encoding Encoding
    {
      get { return encoding; }
    }

    public override void Write(string s)
    {
      WriteStringEvent(s, false);
    }

    public override void WriteLine()
    {
      // The line break is Environment.NewLine, sent through the same string callback as ordinary
      // text.
      WriteStringEvent(Environment.NewLine, false);
    }

    public override void Write(char c)
    {
      WriteCharEvent(c);
    }
  }
}
