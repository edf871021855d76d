// Stand-in for the IDE shell's window-side services: documents and their windows, the error list, the
// editor opener, the visual style, the wait cursor and the wait dialog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.Shell;

namespace Devart.Shell
{
  public enum SaveOptions { None, SaveAs }

  public interface IDocumentWindow
  {
    void Activate();
  }

  public interface IDocument
  {
    string Moniker { get; }
    string Text { get; set; }
    bool Modified { get; set; }
    IDocumentWindow Window { get; set; }
  }

  /// <summary>The open documents; a document created from a file holds its text.</summary>
  public class DocumentService : IEnumerable<IDocument>
  {
    readonly List<IDocument> documents = new List<IDocument>();

    public IDocument CreateDocument(string path, string editor, Guid editorId, bool readOnly, object arg1, object arg2, object arg3, bool activate)
    {
      // This stub ignores every argument but path and activate. The document is always a
      // ConnectedDocument holding the file's text, or empty text when no file exists at the path,
      // and readOnly is never applied.
      var document = new ConnectedDocument(path, File.Exists(path) ? File.ReadAllText(path) : string.Empty);
      Add(document);
      if (activate)
        ServiceManager.Windows.CreateDocumentWindow(document).Activate();
      return document;
    }

    public void Add(IDocument document)
    {
      lock (documents)
        documents.Add(document);
    }

    public void SaveDocument(IDocument document, SaveOptions options, object arg)
    {
      // This stub ignores options and arg, so SaveAs also writes to the moniker without asking for
      // a name. A null text is written as an empty file.
      File.WriteAllText(document.Moniker, document.Text ?? string.Empty);
      document.Modified = false;
    }

    public IEnumerator<IDocument> GetEnumerator()
    {
      lock (documents)
        return new List<IDocument>(documents).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A plain window showing a document's text.</summary>
  public class TextDocumentWindow : IDocumentWindow
  {
    readonly IDocument document;
    Form form;

    public TextDocumentWindow(IDocument document)
    {
      this.document = document;
    }

    public void Activate()
    {
      if (form == null || form.IsDisposed)
      {
        form = new Form { Text = Path.GetFileName(document.Moniker), Size = new Size(640, 480) };
        var text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f), Text = document.Text };
        text.TextChanged += (s, e) => { document.Text = text.Text; document.Modified = true; };
        form.Controls.Add(text);
        form.Show(ServiceManager.Windows.DialogOwner);
      }
      form.Activate();
    }
  }

  /// <summary>The errors of the last executions.</summary>
  public class ErrorListService
  {
    readonly List<IError> errors = new List<IError>();

    public object SyncRoot => errors;

    public int Count
    {
      get { lock (errors) return errors.Count; }
    }

    public IError this[int index]
    {
      get { lock (errors) return errors[index]; }
    }

    /// <summary>Raised for each error added, on the thread that adds it.</summary>
    public event Action<IError> ErrorAdded;

    public void AddError(IError error)
    {
      lock (errors)
        errors.Add(error);
      ErrorAdded?.Invoke(error);
    }

    public void RemoveErrors(string moniker)
    {
      lock (errors)
        errors.RemoveAll(e => string.Equals(e.Moniker, moniker, StringComparison.OrdinalIgnoreCase));
    }
  }

  public class UIShellService
  {
    /// <summary>Opens the file in a document window, or activates the one already open.</summary>
    public IDocument OpenEditor(string path, string editorType, Guid editorId, object arg1, object arg2, object arg3, bool activate)
    {
      foreach (IDocument open in ServiceManager.Documents)
      {
        if (string.Equals(open.Moniker, path, StringComparison.OrdinalIgnoreCase))
        {
          open.Window?.Activate();
          return open;
        }
      }
      // editorType, editorId and the three args are only passed on here, and CreateDocument
      // ignores them.
      return ServiceManager.Documents.CreateDocument(path, editorType, editorId, false, arg1, arg2, arg3, activate);
    }
  }

  public enum SkinColors { Standard, WarningText, DbForge_DarkGreen }

  public interface IVisualStyleService
  {
    event EventHandler StyleChanged;
    bool IsDark { get; }
    Color GetColor(SkinColors color);
  }

  /// <summary>The light style of the shell.</summary>
  public class VisualStyleService : IVisualStyleService
  {
    public event EventHandler StyleChanged;

    /// <summary>
    /// This stub never sets IsDark, so it is always false and GetColor always gives the light
    /// colors. StyleChanged is never raised either.
    /// </summary>
    public bool IsDark { get; }

    public Color GetColor(SkinColors color)
    {
      switch (color)
      {
        case SkinColors.WarningText:
          return IsDark ? Color.Orange : Color.DarkRed;
        case SkinColors.DbForge_DarkGreen:
          return Color.DarkGreen;
        default:
          return IsDark ? Color.White : SystemColors.ControlText;
      }
    }
  }

  public static class VisualStyleConstants
  {
    public static Font FontUIBold { get; } = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
  }

  /// <summary>The wait cursor, shown from the first Start to the last Stop.</summary>
  public class WaitService
  {
    int count;

    public void Start()
    {
      if (count++ == 0)
        Cursor.Current = Cursors.WaitCursor;
    }

    public void Stop()
    {
      if (count > 0 && --count == 0)
        Cursor.Current = Cursors.Default;
    }
  }
}

namespace Devart.Shell.Wizards.Controls
{
  /// <summary>A modal dialog showing a text while work goes on; Close ends it from any thread, also before it is shown.</summary>
  public static class WaitForm
  {
    static readonly object sync = new object();
    static Form form;
    static DialogResult? pending;

    public static DialogResult ShowDialog(string text, object owner)
    {
      Form shown;
      lock (sync)
      {
        if (pending.HasValue)
        {
          DialogResult result = pending.Value;
          pending = null;
          return result;
        }
        shown = form = new Form { Text = ServiceManager.Messages.DefaultCaption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(320, 90), ControlBox = false, ShowInTaskbar = false };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 55) };
        shown.Controls.Add(new Label { Text = text, Location = new Point(12, 15), AutoSize = true });
        shown.Controls.Add(cancel);
        shown.CancelButton = cancel;
      }
      try
      {
        return shown.ShowDialog(owner as IWin32Window ?? ServiceManager.Windows.DialogOwner);
      }
      finally
      {
        lock (sync)
        {
          form = null;
          pending = null;
        }
        shown.Dispose();
      }
    }

    public static void Close(DialogResult result)
    {
      lock (sync)
      {
        if (form == null)
        {
          pending = result;
          return;
        }
        Form shown = form;
        Action close = () => { shown.DialogResult = result; };
        if (shown.IsHandleCreated && shown.InvokeRequired)
          shown.BeginInvoke(close);
        else if (shown.IsHandleCreated)
          close();
        else
          shown.Shown += (s, e) => close();
      }
    }
  }
}

namespace Devart.DbForge
{
  public interface ISqlDocument : IDocument
  {
    IDataConnectionSupport ConnectionSupport { get; set; }
    string DatabaseName { get; set; }
  }

  /// <summary>A SQL document: its text, connection and database, and the error markers set on it.</summary>
  public class ConnectedDocument : ISqlDocument
  {
    public ConnectedDocument(string moniker, string text)
    {
      Moniker = moniker;
      Text = text;
    }

    public string Moniker { get; private set; }
    public string Text { get; set; }
    public bool Modified { get; set; }
    public IDocumentWindow Window { get; set; }
    public IDataConnectionSupport ConnectionSupport { get; set; }
    public string DatabaseName { get; set; }
    public List<IError> ErrorMarkers { get; } = new List<IError>();

    public void CreateErrorMarker(IError error) => ErrorMarkers.Add(error);
  }

  public static class DocumentUtils
  {
    static int count;

    /// <summary>Opens a new unsaved SQL document with the text, on the connection.</summary>
    public static ISqlDocument OpenNewSqlDocument(string text, IDataConnectionSupport connectionSupport)
    {
      var document = new ConnectedDocument("SQL" + (++count) + ".sql", text) { ConnectionSupport = connectionSupport, DatabaseName = connectionSupport?.Database, Modified = true };
      ServiceManager.Documents.Add(document);
      ServiceManager.Windows.CreateDocumentWindow(document).Activate();
      return document;
    }
  }

  /// <summary>The connections the user has made.</summary>
  public interface IDataConnectionService : IEnumerable<IDataConnection>
  {
    IDataConnection GetDefaultConnection(Guid provider);
  }
}
