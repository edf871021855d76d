// Stand-in for the IDE shell's service locator and the services the modules reach through it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Devart.Shell
{
  public static class ServiceManager
  {
    static readonly Dictionary<Guid, IIocContainer> containers = new Dictionary<Guid, IIocContainer>();

    /// <summary>Marshals calls to the UI thread; the host sets its main form here.</summary>
    public static ISynchronizeInvoke SyncInvoke { get; set; } = new DirectInvoke();

    public static IIocContainer Container { get; } = new IocContainer();

    public static FeatureService Features { get; } = new FeatureService();
    public static ImageService Images { get; } = new ImageService();
    public static OutputService Output { get; } = new OutputService();
    public static MessageService Messages { get; } = new MessageService();
    public static WindowService Windows { get; } = new WindowService();
    public static OptionsService Options { get; } = new OptionsService();

    /// <summary>One container per database provider, created on first use.</summary>
    public static IIocContainer GetContainer(Guid providerId)
    {
      lock (containers)
      {
        IIocContainer container;
        if (!containers.TryGetValue(providerId, out container))
          containers[providerId] = container = new IocContainer();
        return container;
      }
    }

    /// <summary>Runs calls on the calling thread when no UI thread is set.</summary>
    class DirectInvoke : ISynchronizeInvoke
    {
      public bool InvokeRequired => false;
      public IAsyncResult BeginInvoke(Delegate method, object[] args) => Task.Run(() => method.DynamicInvoke(args));
      public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
      public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }

    // Services of the windows: wizards, pages, modules.
    public static DocumentService Documents { get; } = new DocumentService();
    public static ErrorListService ErrorList { get; } = new ErrorListService();
    public static UIShellService UIShell { get; } = new UIShellService();
    public static VisualStyleService VisualStyle { get; } = new VisualStyleService();
    static readonly bool visualStyleRegistered = Register<IVisualStyleService>(VisualStyle);

    static bool Register<T>(T service)
    {
      ((IocContainer)Container).RegisterInstance(service);
      return true;
    }
    public static WaitService Wait { get; } = new WaitService();
    public static CommandService Commands { get; } = new CommandService();

    /// <summary>A service registered in the shell's container.</summary>
    public static T GetService<T>() => Container.Resolve<T>();

    public static T TryGetService<T>() => Container.IsRegistered<T>() ? Container.Resolve<T>() : default(T);

    public static bool IsServiceLoaded<T>() => Container.IsRegistered<T>();

    /// <summary>Calls onCreated with the service when it is registered; disposing the result calls onReleased.</summary>
    public static IDisposable DoWhenServiceCreated<T>(Action<T> onCreated, Action<T> onReleased)
    {
      if (!Container.IsRegistered<T>())
        return new Release(null);
      T service = Container.Resolve<T>();
      onCreated(service);
      return new Release(() => onReleased(service));
    }

    class Release : IDisposable
    {
      Action action;

      public Release(Action action)
      {
        this.action = action;
      }

      public void Dispose()
      {
        action?.Invoke();
        action = null;
      }
    }

    /// <summary>The shell; the host sets its kind (window application or console).</summary>
    public static ShellService Shell { get; } = new ShellService();
    static readonly bool shellRegistered = Register<IShell>(Shell);
    static readonly bool outputRegistered = Register<IOutputService>(Output);
    static readonly bool errorReportRegistered = Register<IErrorReportService>(new ErrorReportService());
    /// <summary>The user's connections; the host adds them.</summary>
    public static Devart.DbForge.DataConnectionService Connections { get; } = new Devart.DbForge.DataConnectionService();
    static readonly bool connectionsRegistered = Register<Devart.DbForge.IDataConnectionService>(Connections);

    /// <summary>Reports an error the user should see: in the output pane, and the trace.</summary>
    public static void HandleException(object sender, Exception exception)
    {
      Tracer.WriteException(exception);
      Output.OutputString("General", exception.Message, true);
    }
  }

  /// <summary>The edition's features: what names this program's modules is on, the paid ones off.</summary>
  public class FeatureService
  {
    readonly HashSet<string> available = new HashSet<string>
    {
      "SchemaExport", "ExecuteScript", "SchemaExportWizard", "SchemaExportCmd", "SchemaExportTemplates",
      "ZipSupport", "Dependencies", "DataImportLimitedRows"
    };

    public bool IsAvailable(string feature)
    {
      lock (available)
        return available.Contains(feature);
    }

    /// <summary>Turns one feature on or off. Only a test calls this, for itself (PLAN.md "Edition features");
    /// the host, settings, files and environment never do.</summary>
    public void SetAvailable(string feature, bool on)
    {
      lock (available)
        if (on) available.Add(feature); else available.Remove(feature);
    }

  }

  public class ImageService : IImageRepository
  {
    /// <summary>Icons are blank placeholders.</summary>
    public Image GetImage(int index) => new Bitmap(16, 16);

    public ImageList ImageList { get; } = new ImageList();

    /// <summary>The index of the icon in ImageList, added as a blank placeholder on first use.</summary>
    public int GetImageIndex(int iconIndex, SkinColors color)
    {
      string key = iconIndex + "/" + color;
      if (!ImageList.Images.ContainsKey(key))
        ImageList.Images.Add(key, GetImage(iconIndex));
      return ImageList.Images.IndexOfKey(key);
    }
  }

  /// <summary>The output panes; the stand-in writes each line to the console, prefixed with its pane.</summary>
  public class OutputService : IOutputService
  {
    public void OutputString(string pane, string text, bool activate) => Console.WriteLine("[{0}] {1}", pane, text);

    public void OutputErrorString(string pane, string text, IError error) => OutputString(pane, text, true);

    /// <summary>The output tool window the host registered; a console one otherwise.</summary>
    public IToolWindow Window => ServiceManager.Windows.FindToolWindow(ToolWindows.Output) ?? ConsoleWindow.Instance;

    public bool Scroll { get; private set; } = true;

    public void SetScroll(string pane, bool scroll) => Scroll = scroll;

    public void StartGroup(string pane, string header, bool activate) => OutputString(pane, header, activate);

    public void EndGroup(string pane, string footer, bool activate) => OutputString(pane, footer, activate);

    class ConsoleWindow : IToolWindow
    {
      public static readonly ConsoleWindow Instance = new ConsoleWindow();
      public string Caption => "Output";
      public void Activate()
      {
      }
    }
  }

  public enum MessageIcon { None, Information, Warning, Error }

  public class MessageService
  {
    public string DefaultCaption { get; set; } = "Back end";

    /// <summary>Shows a modal box with the given buttons; returns the index of the one pressed, cancelIndex when closed.</summary>
    public int ShowMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultIndex, int cancelIndex, MessageIcon icon)
    {
      using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimizeBox = false, MaximizeBox = false })
      {
        var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
        Icon image = new[] { null, SystemIcons.Information, SystemIcons.Warning, SystemIcons.Error }[(int)icon];
        if (image != null)
          layout.Controls.Add(new PictureBox { Image = image.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
        layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(500, 0) });
        var row = new FlowLayoutPanel { AutoSize = true };
        int result = cancelIndex;
        for (int i = 0; i < buttons.Length; i++)
        {
          int index = i;
          var button = new Button { Text = buttons[i], AutoSize = true };
          button.Click += (s, e) => { result = index; form.Close(); };
          row.Controls.Add(button);
          if (i == defaultIndex) form.AcceptButton = button;
          if (i == cancelIndex) form.CancelButton = button;
        }
        layout.Controls.Add(row);
        form.Controls.Add(layout);
        form.ShowDialog(owner);
        return result;
      }
    }

    public void ShowWarning(IWin32Window owner, string text, params object[] args) =>
      ShowMessage(owner, args != null && args.Length > 0 ? string.Format(text, args) : text, DefaultCaption, new[] { "OK" }, 0, 0, MessageIcon.Warning);

    public void ShowError(IWin32Window owner, string text) => ShowMessage(owner, text, DefaultCaption, new[] { "OK" }, 0, 0, MessageIcon.Error);

    /// <summary>A Yes/No question; true for Yes.</summary>
    public bool AskQuestion(IWin32Window owner, string text, params object[] args) =>
      ShowMessage(owner, args != null && args.Length > 0 ? string.Format(text, args) : text, DefaultCaption, new[] { "Yes", "No" }, 0, 1, MessageIcon.Information) == 0;
  }

  public enum ToolWindows { Output, Summary }

  public interface IToolWindow
  {
    string Caption { get; }
    void Activate();
  }

  public class WindowService
  {
    readonly Dictionary<ToolWindows, IToolWindow> toolWindows = new Dictionary<ToolWindows, IToolWindow>();

    public void RegisterToolWindow(ToolWindows kind, IToolWindow window) => toolWindows[kind] = window;

    public IToolWindow FindToolWindow(ToolWindows kind) => toolWindows.TryGetValue(kind, out IToolWindow window) ? window : null;

    /// <summary>The owner of dialogs; the host sets its main form.</summary>
    public IWin32Window DialogOwner { get; set; }

    /// <summary>A window showing the document's text; the host may replace how documents are shown.</summary>
    public Func<IDocument, IDocumentWindow> DocumentWindowFactory { get; set; } = document => new TextDocumentWindow(document);

    public IDocumentWindow CreateDocumentWindow(IDocument document) => document.Window = DocumentWindowFactory(document);
  }

  /// <summary>The IDE's option pages, by page and option name.</summary>
  public class OptionsService : IOptionService
  {
    readonly Dictionary<string, object> values = new Dictionary<string, object>
    {
      { "ObjectViewer/PaginalMode", false },
      { "ObjectViewer/PageLength", 1000 }
    };

    public object GetValue(string page, string name) => values.TryGetValue(page + "/" + name, out object value) ? value : null;

    readonly Dictionary<string, OptionGroup> optionGroups = new Dictionary<string, OptionGroup>();

    public void RegisterOptionGroup(string name, OptionGroup group)
    {
      lock (optionGroups)
        optionGroups[name] = group;
    }

    /// <summary>
    /// The option group saved under the name. A group not registered yet is the option group class of that
    /// name in the loaded modules, created with its defaults on first use.
    /// </summary>
    public OptionGroup GetOptionGroup(string name)
    {
      lock (optionGroups)
      {
        if (optionGroups.TryGetValue(name, out OptionGroup group))
          return group;
        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          Type[] types;
          try { types = assembly.GetTypes(); }
          catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
          foreach (Type type in types)
            if (type != null && type.Name == name && !type.IsAbstract && typeof(OptionGroup).IsAssignableFrom(type))
              return optionGroups[name] = (OptionGroup)Activator.CreateInstance(type, true);
        }
        throw new ArgumentException("No option group is named '" + name + "'.", nameof(name));
      }
    }

    readonly Dictionary<string, OptionGroup> editedGroups = new Dictionary<string, OptionGroup>();

    /// <summary>A copy of the group to edit; null when no group has the name.</summary>
    public IOptionGroup StartEditGroup(string name)
    {
      OptionGroup group;
      try
      {
        group = GetOptionGroup(name);
      }
      catch (ArgumentException)
      {
        return null;
      }
      lock (editedGroups)
        return editedGroups[name] = (OptionGroup)group.Clone();
    }

    /// <summary>Ends the edit session; with commit the edited values go into the group.</summary>
    public void FinishEditGroup(string name, bool commit)
    {
      OptionGroup edited;
      lock (editedGroups)
      {
        if (!editedGroups.TryGetValue(name, out edited))
          return;
        editedGroups.Remove(name);
      }
      if (commit)
        edited.CopyTo(GetOptionGroup(name));
    }

    readonly List<KeyValuePair<OptionPageAttribute, Type>> optionPages = new List<KeyValuePair<OptionPageAttribute, Type>>();

    /// <summary>Adds a page (a BaseOptionsControl class) to the options dialog.</summary>
    public void RegisterOptionPage(OptionPageAttribute page, Type controlType) => optionPages.Add(new KeyValuePair<OptionPageAttribute, Type>(page, controlType));

    /// <summary>The pages of the options dialog, in the order they were registered.</summary>
    public IList<KeyValuePair<OptionPageAttribute, Type>> OptionPages => optionPages.AsReadOnly();
  }
}
