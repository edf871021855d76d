// Stand-in for the IDE's connection and database combo boxes of the wizard pages and the presenter that
// lists a connection's databases for them.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Devart.DbForge.UI.Interfaces;
using Devart.Shell;

namespace Devart.DbForge.UI.Interfaces
{
  /// <summary>Lists the databases a DatabaseComboBox offers for a connection.</summary>
  public interface IDatabaseComboBoxPresenter
  {
    ICollection GetDatabases(IDataConnectionSupport connectionSupport, bool force);
  }

  /// <summary>The databases the connection reports.</summary>
  public class DatabaseComboBoxPresenter : IDatabaseComboBoxPresenter
  {
    public ICollection GetDatabases(IDataConnectionSupport connectionSupport, bool force)
    {
      var names = new ArrayList();
      if (connectionSupport != null)
        foreach (object name in connectionSupport.GetDatabaseNames(force))
          names.Add(Convert.ToString(name));
      return names;
    }
  }
}

namespace Devart.DbForge.Controls
{
  /// <summary>
  /// The user's connections of a provider. Item 0 is "&lt;Refresh...&gt;": choosing it reads the connections
  /// again between ManagerShow(true) and ManagerShow(false); the connections follow by name.
  /// </summary>
  public class ConnectionComboBox : ComboBoxEdit
  {
    public const string RefreshItem = "<Refresh...>";
    bool filling;

    public ConnectionComboBox()
    {
      Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
    }

    public Guid Provider { get; set; }
    public bool CanBeEmpty { get; set; }
    public bool ForceRefresh { get; set; }
    public bool Initialized { get; set; }
    public Func<bool, ICollection> ObjectsGetter { get; set; }

    public event EventHandler<EventArgs<bool>> ManagerShow;

    /// <summary>Fills the list with the connections of the provider, keeping the one selected.</summary>
    public void InitializeConnections()
    {
      string selected = SelectedIndex > 0 ? Text : null;
      filling = true;
      try
      {
        Items.Clear();
        Items.Add(RefreshItem);
        if (ObjectsGetter != null)
        {
          foreach (object name in ObjectsGetter(ForceRefresh))
            Items.Add(Convert.ToString(name));
        }
        else if (ServiceManager.TryGetService<IDataConnectionService>() is IDataConnectionService connections)
        {
          foreach (IDataConnection connection in connections)
            if (connection.ConnectionSupport == null || Provider == Guid.Empty || connection.ConnectionSupport.Provider == Provider)
              Items.Add(connection.Name);
        }
        Initialized = true;
      }
      finally
      {
        filling = false;
      }
      if (selected != null && Items.Contains(selected))
        SelectedItem = selected;
      else if (!CanBeEmpty && Items.Count > 1)
        SelectedIndex = 1;
    }

    /// <summary>Selects the connection by its name; null selects none.</summary>
    public void SetValue(IDataConnection connection)
    {
      if (!Initialized)
        InitializeConnections();
      if (connection == null)
        SelectedIndex = -1;
      else
      {
        if (!Items.Contains(connection.Name))
          Items.Add(connection.Name);
        SelectedItem = connection.Name;
      }
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      if (filling)
        return;
      if (SelectedIndex == 0)
      {
        ManagerShow?.Invoke(this, new EventArgs<bool>(true));
        InitializeConnections();
        ManagerShow?.Invoke(this, new EventArgs<bool>(false));
        return;
      }
      base.OnSelectedIndexChanged(e);
    }
  }

  /// <summary>Settings of a DatabaseComboBox: the item that refreshes the list.</summary>
  public class RepositoryItemDatabaseComboBox : RepositoryItemComboBox
  {
    internal RepositoryItemDatabaseComboBox(ComboBox owner) : base(owner)
    {
    }

    public object ActiveItem { get; set; }
    public bool Initialized { get; set; }
  }

  /// <summary>
  /// The databases of ConnectionSupport: the active item (Properties.ActiveItem, "&lt;Refresh...&gt;") reads them
  /// again; the databases follow, from ObjectsGetter when set, else from the Presenter, else from the connection.
  /// </summary>
  public class DatabaseComboBox : ComboBoxEdit
  {
    readonly ArrayList databases = new ArrayList();
    IDataConnectionSupport connectionSupport;
    bool filling;

    public DatabaseComboBox()
    {
      Properties = new RepositoryItemDatabaseComboBox(this);
    }

    public new RepositoryItemDatabaseComboBox Properties { get; }
    public IDatabaseComboBoxPresenter Presenter { get; set; }
    public Func<bool, ICollection> ObjectsGetter { get; set; }
    public bool CanBeEmpty { get; set; }
    public bool ForceRefresh { get; set; }
    public bool Initialized { get; set; }

    public IDataConnectionSupport ConnectionSupport
    {
      get { return connectionSupport; }
      set
      {
        connectionSupport = value;
        Enabled = value != null;
        Fill(ForceRefresh);
      }
    }

    /// <summary>Whether one of the connection's databases is selected.</summary>
    public bool HasSelectedDatabase => SelectedIndex >= 0 && databases.Contains(SelectedItem);

    /// <summary>Selects the database by name; a name not in the list is added to it.</summary>
    public void SetValue(string database)
    {
      if (string.IsNullOrEmpty(database))
      {
        SelectedIndex = -1;
        return;
      }
      if (!Items.Contains(database))
        Items.Add(database);
      SelectedItem = database;
    }

    void Fill(bool force)
    {
      string selected = HasSelectedDatabase ? Text : null;
      filling = true;
      try
      {
        Items.Clear();
        databases.Clear();
        if (Properties.ActiveItem != null)
          Items.Add(Properties.ActiveItem);
        ICollection names = ObjectsGetter != null ? ObjectsGetter(force)
          : Presenter != null ? Presenter.GetDatabases(connectionSupport, force)
          : new DatabaseComboBoxPresenter().GetDatabases(connectionSupport, force);
        if (names != null)
          foreach (object name in names)
            databases.Add(Convert.ToString(name));
        foreach (object name in databases)
          Items.Add(name);
        Initialized = Properties.Initialized = true;
      }
      finally
      {
        filling = false;
      }
      if (selected != null && Items.Contains(selected))
        SelectedItem = selected;
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      if (filling)
        return;
      if (SelectedIndex >= 0 && Properties.ActiveItem != null && Equals(SelectedItem, Properties.ActiveItem))
      {
        Fill(true);
        return;
      }
      base.OnSelectedIndexChanged(e);
    }
  }
}
