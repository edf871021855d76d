// Stand-in for the IDE that hosts the modules (it is not the IDE): builds the stand-in shell from stubs/, loads
// Backend.dll the way the IDE does (IoC registrations, modules, command-line providers, option groups and pages,
// summary controllers), then runs a command line (/script, /execute) or shows a plain main window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.DbForge.SqlServer.DbObjects;
using Devart.DbForge.SummaryControllers;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Hierarchy;
using Devart.Shell.Controls;

namespace Host
{
  /// <summary>
  /// Holds state for the whole process: the back-end assembly, the command-line providers found by
  /// Load, and a flag that keeps Load from running twice.
  /// </summary>
  public static class Program
  {
    /// <summary>
    /// The back end is found through a type it defines, so the assembly is loaded with this class.
    /// </summary>
    static readonly Assembly backend = typeof(DbSummaryControllersRegistrator).Assembly;
    /// <summary>
    /// Keys ignore case, so "/Script" and "/script" find the same provider.
    /// </summary>
    static readonly Dictionary<string, Type> commandLineProviders = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
    static bool loaded;

    class Option : ICommandLineOption
    {
      /// <summary>
      /// Name is empty for a bare value.
      /// </summary>
      public string Name { get; set; }
      /// <summary>
      /// Value is null for a switch given without a colon.
      /// </summary>
      public string Value { get; set; }
    }

    class CommandLine : ICommandLine
    {
      public string Argument { get; set; }
      public IList<ICommandLineOption> Options { get; } = new List<ICommandLineOption>();
    }

    [STAThread]
    public static int Main(string[] args)
    {
      // Load must run before the arguments are parsed, because the provider table it fills decides
      // which switch is the command.
      Load();
      // "/name:value", "/name" or a bare value (an option without a name); the first known provider argument is the command.
      var commandLine = new CommandLine();
      foreach (string arg in args)
      {
        // Split at the first colon only: "/connection:Data Source=C:\x" gives Name "connection"
        // and Value "Data Source=C:\x"; "/script" gives Name "script" and Value null; "a.sql"
        // gives an empty Name and Value "a.sql".
        int colon = arg.IndexOf(':');
        var option = !arg.StartsWith("/") ? new Option { Name = string.Empty, Value = arg }
          : new Option { Name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1), Value = colon < 0 ? null : arg.Substring(colon + 1) };
        // Only the first known switch without a value becomes the command; a later one, or a known
        // name given a value, is kept as an option.
        if (commandLine.Argument == null && option.Value == null && commandLineProviders.ContainsKey(option.Name))
          commandLine.Argument = option.Name.ToLowerInvariant();
        else
          commandLine.Options.Add(option);
      }
      // With a command the console runs instead of the window.
      if (commandLine.Argument != null)
      {
        ServiceManager.Shell.IdeType = IdeType.Console;
        return Run(commandLine);
      }
      Application.EnableVisualStyles();
      // As the IDE does: an exception from a window's event is shown in the error box, and the program goes on.
      Application.ThreadException += (s, e) => ServiceManager.Messages.ShowError(null, e.Exception.Message);
      // Every /connection:value option becomes a connection in the explorer; other options are not
      // used by the window.
      Application.Run(new MainForm(commandLine.Options.Where(o => string.Equals(o.Name, "connection", StringComparison.OrdinalIgnoreCase)).Select(o => o.Value)));
      return 0;
    }

    /// <summary>Runs a command-line provider as the IDE's console does: its messages on the console, its code as the exit code.</summary>
    static int Run(CommandLine commandLine)
    {
      // Argument is always a key of the table, since Main sets it only from those keys; nonPublic
      // true allows non-public constructors.
      var provider = (BaseCommandLineProvider)Activator.CreateInstance(commandLineProviders[commandLine.Argument], true);
      // Every failure prints its message and becomes an exit code: a usage error, the exception's
      // own code, a database error or an execution error.
      try
      {
        return provider.DoWork(commandLine);
      }
      catch (CommandLineUsageException e)
      {
        Console.WriteLine(e.Message);
        return (int)CommandLineErrorCodes.UsageError;
      }
      catch (CommandLineException e)
      {
        Console.WriteLine(e.Message);
        return (int)e.ErrorCode;
      }
      catch (DbException e)
      {
        Console.WriteLine(e.Message);
        return (int)CommandLineErrorCodes.DbError;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        return (int)CommandLineErrorCodes.ExecutionError;
      }
    }

    /// <summary>Loads the modules of Backend.dll into the shell, once.</summary>
    public static void Load()
    {
      // Later calls return at once, so modules are not attached twice.
      if (loaded)
        return;
      loaded = true;
      // Order: provider services first, then the summary service and its controllers, then the
      // back end's IoC registrations, option groups, modules, command-line providers and option
      // pages.
      var sql = (IocContainer)ServiceManager.GetContainer(Constants.SqlProviderId);
      SqlServerProvider.Register(sql);
      var summary = new SummaryWindowService();
      ((IocContainer)ServiceManager.Container).RegisterInstance<ISummaryWindowService>(summary);
      DbSummaryControllersRegistrator.RegisterSummaryControllers(summary);
      Devart.DbForge.SqlServer.SqlSummaryControllersRegistrator.RegisterSummaryControllers(summary);

      Type[] types = backend.GetTypes();
      foreach (Type type in types.Where(t => t.IsDefined(typeof(IocRegistrationAttribute), false)))
        ((IIocModuleRegistration)Activator.CreateInstance(type, true)).Register(new IocContainerBuilder(sql));
      // Only concrete OptionGroup types with a parameterless constructor of any visibility are
      // registered, under the type's short name.
      foreach (Type type in types.Where(t => !t.IsAbstract && typeof(OptionGroup).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
        ServiceManager.Options.RegisterOptionGroup(type.Name, (OptionGroup)Activator.CreateInstance(type, true));
      foreach (Type type in types)
      {
        var module = type.GetCustomAttribute<ModuleAttribute>();
        // A module must have ModuleAttribute, an available feature and IModule; InitializeCommands
        // runs before Attach, and the commands it adds later fill MainForm's menus.
        if (module != null && Available(module.Feature) && typeof(IModule).IsAssignableFrom(type))
        {
          var instance = (IModule)Activator.CreateInstance(type, true);
          instance.InitializeCommands();
          instance.Attach();
        }
        var provider = type.GetCustomAttribute<CommandLineProviderAttribute>();
        if (provider != null && Available(provider.Feature))
          commandLineProviders[provider.Argument] = type;
        var page = type.GetCustomAttribute<OptionPageAttribute>();
        if (page != null && Available(page.Feature))
          ServiceManager.Options.RegisterOptionPage(page, type);
      }
    }

    /// <summary>
    /// An empty or missing feature name means the item is always available.
    /// </summary>
    static bool Available(string feature) => string.IsNullOrEmpty(feature) || ServiceManager.Features.IsAvailable(feature);
  }

  /// <summary>A connection of the explorer, from a "Data Source=folder;Initial Catalog=database" string.</summary>
  class Connection : IDataConnection
  {
    public Connection(string connectionString, IHierarchy hierarchy)
    {
      // The connection support is resolved from the full string by the SQL provider's container.
      ConnectionSupport = ServiceManager.GetContainer(Constants.SqlProviderId).Resolve<IDataConnectionSupport>(new object[] { connectionString });
      ParentHierarchy = hierarchy;
      var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      // The display name is the last folder of Data Source: "C:\data\shop\" is trimmed to
      // "C:\data\shop" and gives "shop"; without Data Source the whole string is the name.
      Name = builder.ContainsKey("Data Source") ? Path.GetFileName(Convert.ToString(builder["Data Source"]).TrimEnd('/', '\\')) : connectionString;
    }

    public bool IsValid => true;
    public string Name { get; private set; }
    public string DisplayConnectionString => ConnectionSupport.ConnectionString;
    public IDataConnectionSupport ConnectionSupport { get; private set; }
    public IHierarchy ParentHierarchy { get; private set; }
  }

  /// <summary>The database explorer's tree: connections, their databases, object folders, objects.</summary>
  class ExplorerHierarchy : HierarchyBase
  {
    protected override IEnumerable<Node> CreateChildren(Node parent)
    {
      // At the top level there is one node for each shell connection, holding its connection
      // support; below that, the parent's object must be an IContainerObject, which lists its
      // children into the ArrayList.
      if (parent == null)
        return ServiceManager.Connections.Select(c => new Node(c.Name, c.ConnectionSupport, null));
      var children = new ArrayList();
      ((IContainerObject)parent.NodeObject).CreateChildren(children, null, false, SchemaType.Server, null);
      return children.Cast<object>().Select(child => new Node(NameOf(child), child, parent)
      {
        IsAlwaysLeaf = !(child is IContainerObject) || parent.NodeObject is IDbObjectCollection
      });
    }

    /// <summary>
    /// The name falls back from IDbObject to DbObjectCollection to the item's ToString text.
    /// </summary>
    static string NameOf(object item) => (item as IDbObject)?.Name ?? (item as DbObjectCollection)?.Name ?? Convert.ToString(item);
  }

  /// <summary>Writes the console into the output pane.</summary>
  class PaneWriter : TextWriter, IToolWindow
  {
    readonly TextBox box;

    public PaneWriter(TextBox box)
    {
      this.box = box;
    }

    public override Encoding Encoding => Encoding.UTF8;
    public string Caption => "Output";
    public void Activate() => box.Focus();
    /// <summary>
    /// Single characters go through Write(string), so every write is handled by one path.
    /// </summary>
    public override void Write(char value) => Write(value.ToString());

    public override void Write(string value)
    {
      // After the box is disposed, writes are dropped.
      if (box.IsDisposed)
        return;
      // Writes from worker threads are queued to the UI thread with BeginInvoke, so the TextBox is
      // only changed on its own thread.
      if (box.InvokeRequired)
        box.BeginInvoke(new Action<string>(Write), value);
      else
        box.AppendText((value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", Environment.NewLine));
    }
  }

  /// <summary>The main window: menus of the commands, the explorer with its context menu, the output and summary panes.</summary>
  class MainForm : Form, IExplorerService, IHierarchyWindow
  {
    readonly ExplorerHierarchy hierarchy = new ExplorerHierarchy();
    readonly HierarchyControl tree = new HierarchyControl { Dock = DockStyle.Fill };
    readonly TextBox output = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
    readonly TextBox summary = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
    /// <summary>
    /// Remembers which controllers already have a completion handler.
    /// </summary>
    readonly HashSet<ISummaryController> summaryControllers = new HashSet<ISummaryController>();

    /// <summary>
    /// Saved at construction so OnFormClosed can put back the shell's invoker and the original
    /// console writer.
    /// </summary>
    readonly ISynchronizeInvoke shellSyncInvoke = ServiceManager.SyncInvoke;
    readonly TextWriter shellOut = Console.Out;

    public MainForm(IEnumerable<string> connectionStrings)
    {
      Text = "Back end host (stand-in for the IDE)";
      Size = new System.Drawing.Size(1000, 700);
      // From here on the shell's cross-thread calls run through this window.
      ServiceManager.SyncInvoke = this;
      ServiceManager.Windows.DialogOwner = this;
      var container = (IocContainer)ServiceManager.Container;
      // The window is registered as the explorer service, so CurrentConnection and SelectedNodes
      // come from its tree.
      container.RegisterInstance<IExplorerService>(this);
      foreach (string connectionString in connectionStrings)
        ServiceManager.Connections.Add(new Connection(connectionString, hierarchy));

      var menu = new MenuStrip();
      // Commands with text are grouped by their Menu into top-level items.
      foreach (var group in ServiceManager.Commands.Commands.Where(c => !string.IsNullOrEmpty(c.Text)).GroupBy(c => c.Menu))
      {
        var item = new ToolStripMenuItem(group.Key);
        // The toolbar's twin of a menu command (SchemaExport beside SchemaExportMenu) is not shown again.
        foreach (Command command in group.GroupBy(c => c.Text).Select(g => g.Last()))
          item.DropDownItems.Add(CommandItem(command, command.Text));
        menu.Items.Add(item);
      }
      var tools = new ToolStripMenuItem("Tools");
      tools.DropDownItems.Add("Options...", null, (s, e) => ShowOptions());
      menu.Items.Add(tools);

      var context = new ContextMenuStrip();
      var scriptAs = new ToolStripMenuItem("Generate Script As");
      // Each command whose Id starts with the prefix becomes an item named by the rest of the Id:
      // the prefix plus "XClipboard" shows "X to Clipboard".
      foreach (Command command in ServiceManager.Commands.Commands.Where(c => c.Id.StartsWith("SchemaExportGenerateScriptAs")))
        scriptAs.DropDownItems.Add(CommandItem(command, command.Id.Substring("SchemaExportGenerateScriptAs".Length).Replace("Clipboard", " to Clipboard")));
      context.Items.Add(scriptAs);
      tree.ContextMenuStrip = context;
      // A right click selects the node first, so the context command acts on the clicked node.
      tree.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) tree.SelectedNode = e.Node; };
      tree.SelectionChanged += (s, e) => ShowSummary(tree.GetSelectedNode());
      tree.AddHierarchy(hierarchy);

      var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
      right.Panel1.Controls.Add(Pane("Summary", summary));
      right.Panel2.Controls.Add(Pane("Output", output));
      // In WinForms docking, controls added later dock first: the menu takes the top and main
      // fills the rest, as the label does above its content in Pane.
      var main = new SplitContainer { Dock = DockStyle.Fill };
      main.Panel1.Controls.Add(Pane("Database Explorer", tree));
      main.Panel2.Controls.Add(right);
      Controls.Add(main);
      Controls.Add(menu);
      main.SplitterDistance = 300;
      MainMenuStrip = menu;

      var writer = new PaneWriter(output);
      // Console output now goes to the output pane, which is also registered as the Output tool
      // window.
      Console.SetOut(writer);
      ServiceManager.Windows.RegisterToolWindow(ToolWindows.Output, writer);
      ServiceManager.ErrorList.ErrorAdded += ShowError;
    }

    /// <summary>An entry of the error list, in the output pane.</summary>
    static void ShowError(IError error) =>
      Console.WriteLine("[Error List] {0}: {1} (line {2}, column {3})", error.Category, error.Description, error.Span?.Top, error.Span?.Left);

    static Control Pane(string caption, Control content)
    {
      var panel = new Panel { Dock = DockStyle.Fill };
      panel.Controls.Add(content);
      panel.Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 18 });
      return panel;
    }

    /// <summary>
    /// The command is invoked with the selected node; an exception goes to
    /// ServiceManager.HandleException, not to the ThreadException handler.
    /// </summary>
    ToolStripMenuItem CommandItem(Command command, string text)
    {
      var item = new ToolStripMenuItem(text) { ToolTipText = command.Tooltip };
      item.Click += (s, e) =>
      {
        try
        {
          ServiceManager.Commands.Invoke(command, tree.GetSelectedNode());
        }
        catch (Exception ex)
        {
          ServiceManager.HandleException(this, ex);
        }
      };
      return item;
    }

    public IDataConnection CurrentConnection
    {
      get
      {
        INode node = tree.GetSelectedNode();
        // Climbs to the root node, whose object is a connection support, because top-level nodes
        // are made from the connections.
        while (node?.ParentNode != null)
          node = node.ParentNode;
        // With nothing selected, or no matching connection, the provider's default connection is
        // returned.
        return ServiceManager.Connections.FirstOrDefault(c => c.ConnectionSupport == node?.NodeObject) ?? ServiceManager.Connections.GetDefaultConnection(Constants.SqlProviderId);
      }
    }

    public IHierarchyWindow HierarchyWindow => this;
    public IList<INode> SelectedNodes => tree.SelectedNodes;

    /// <summary>A closed window no longer runs the shell's calls, owns its dialogs, writes the console or the error list, nor is the explorer with its connections.</summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      ServiceManager.SyncInvoke = shellSyncInvoke;
      ServiceManager.Windows.DialogOwner = null;
      ServiceManager.ErrorList.ErrorAdded -= ShowError;
      Console.SetOut(shellOut);
      ServiceManager.Windows.RegisterToolWindow(ToolWindows.Output, null);
      ((IocContainer)ServiceManager.Container).Unregister<IExplorerService>();
      // Only connections created with this window's hierarchy are removed; ToList copies them
      // first, so Remove does not change the sequence being walked.
      foreach (IDataConnection connection in ServiceManager.Connections.Where(c => c.ParentHierarchy == hierarchy).ToList())
        ServiceManager.Connections.Remove(connection);
      base.OnFormClosed(e);
    }

    /// <summary>Asks the summary controller of the node's object for its summary; the answer fills the summary pane.</summary>
    void ShowSummary(INode node)
    {
      // The pane is cleared first, so an object without a controller shows nothing rather than the
      // last summary.
      summary.Text = string.Empty;
      var summaryObject = node?.NodeObject as ISummaryObject;
      ISummaryController controller = summaryObject == null ? null : ServiceManager.GetService<ISummaryWindowService>().GetController(summaryObject.GetType());
      if (controller == null)
        return;
      // HashSet.Add is true only the first time, so each controller gets one handler however often
      // nodes are selected; the handler moves the result to the UI thread.
      if (summaryControllers.Add(controller))
        controller.GetSummaryInfoCompleted += (s, e) => BeginInvoke(new Action(() => SummaryCompleted(e)));
      // The node is passed along, and SummaryCompleted compares it as UserState with the current
      // selection.
      controller.GetSummaryInfoAsync(node, summaryObject, summaryObject.SupportedTypes, false);
    }

    void SummaryCompleted(GetSummaryInfoEventArgs e)
    {
      // An answer for a node that is no longer selected is dropped, so a slow answer cannot
      // overwrite a newer one.
      if (e.UserState != tree.GetSelectedNode())
        return;
      var text = new StringBuilder();
      if (e.Error != null)
        text.AppendLine(e.Error.Message);
      else if (e.Result != null)
      {
        if (!string.IsNullOrEmpty(e.Result.Text))
          text.AppendLine(e.Result.Text);
        if (e.Result.Properties != null)
        {
          // The object column and the images are not text: a row shows its name, count and the like.
          var shown = Enumerable.Range(0, e.Result.Properties.Columns.Count).Where(i => !typeof(ISummaryObject).IsAssignableFrom(e.Result.Properties.Columns[i].Type)
            && !typeof(System.Drawing.Image).IsAssignableFrom(e.Result.Properties.Columns[i].Type)).ToList();
          text.AppendLine(string.Join("\t", shown.Select(i => e.Result.Properties.Columns[i].Name)));
          foreach (IList row in e.Result.Properties.Values)
            text.AppendLine(string.Join("\t", shown.Select(i => row[i])));
        }
      }
      summary.Text = text.ToString();
    }

    /// <summary>Tools > Options: a tab for each option page; OK applies the changes, Cancel discards them.</summary>
    void ShowOptions()
    {
      using (var form = new Form { Text = "Options", Size = new System.Drawing.Size(800, 600), StartPosition = FormStartPosition.CenterParent })
      {
        var tabs = new TabControl { Dock = DockStyle.Fill };
        var pages = new List<BaseOptionsControl>();
        foreach (var page in ServiceManager.Options.OptionPages)
        {
          // A new control is created for every page each time the dialog opens, and LoadToControls
          // fills it from the current options.
          var control = (BaseOptionsControl)Activator.CreateInstance(page.Value, true);
          control.Dock = DockStyle.Fill;
          control.LoadToControls();
          pages.Add(control);
          var tab = new TabPage(page.Key.Category + " > " + page.Key.Name);
          tab.Controls.Add(control);
          tabs.TabPages.Add(tab);
        }
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        buttons.Controls.AddRange(new Control[] { cancel, ok });
        form.Controls.Add(tabs);
        form.Controls.Add(buttons);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        bool apply = form.ShowDialog(this) == DialogResult.OK;
        // Every page created is either applied or discarded, also when the dialog is closed
        // without OK.
        foreach (BaseOptionsControl page in pages)
        {
          if (apply)
            page.ApplyChanges();
          else
            page.DiscardChanges();
        }
      }
    }
  }
}
