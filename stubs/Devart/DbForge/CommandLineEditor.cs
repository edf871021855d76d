// Stand-in for the IDE's command-line settings editor model: the builder a wizard fills from its
// parameters, the view models of the attributes the editor lists, and the value converters they use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.Shell;

namespace Devart.DbForge.UI.CommadLineSettingsEditor
{
  /// <summary>The command the editor builds: the parameters and which attributes are switched on.</summary>
  public abstract class CmdEditorBuilderModel
  {
    protected CmdEditorBuilderModel(IIocContainer container, BaseCommandLineParameters parameters)
    {
      Container = container;
      Parameters = parameters;
      AttributesToEnabledStatus = new Dictionary<string, bool>();
    }

    public IIocContainer Container { get; private set; }
    public BaseCommandLineParameters Parameters { get; private set; }
    /// <summary>Attribute keys in the order the editor lists them, each with whether it goes into the command.</summary>
    public IDictionary<string, bool> AttributesToEnabledStatus { get; private set; }

    public abstract string GetCmdText();
  }

  /// <summary>Checks whether an attribute may be switched on given the others.</summary>
  public abstract class AttributeDependebcyCheker
  {
  }

  /// <summary>Builds the attribute list of a command for the editor; subclasses name, enable and convert each attribute.</summary>
  public abstract class CmdEditorBuilder
  {
    IList<CmdAttributeViewModel> attributes;

    protected CmdEditorBuilder(IIocContainer container, BaseCommandLineParameters parameters)
    {
      Container = container;
      InitializeModel(parameters);
    }

    protected IIocContainer Container { get; private set; }
    public CmdEditorBuilderModel Model { get; protected set; }

    /// <summary>The argument naming the command, such as "execute".</summary>
    public virtual string MainAttributeName => string.Empty;

    /// <summary>The attributes in the editor's order, built once.</summary>
    public IList<CmdAttributeViewModel> Attributes => attributes ?? (attributes = BuildAttributesViewModel());

    protected abstract IList<CmdAttributeViewModel> BuildAttributesViewModel();

    protected virtual void InitializeModel(BaseCommandLineParameters parameters)
    {
    }

    protected CmdAttributeViewModel GetAttributeViewModel(string attributeKey) => GetAttributeViewModel(attributeKey, null, false, true);

    /// <summary>The view model of one attribute; its start state goes into the model.</summary>
    protected CmdAttributeViewModel GetAttributeViewModel(string attributeKey, object defaultValue, bool isRequired, bool isVisible)
    {
      var result = new CmdAttributeViewModel(Model, attributeKey, GetAttributeName(attributeKey), GetAttributeValueViewModel(attributeKey))
      {
        HasInput = GetAttributeInputState(attributeKey),
        IsRequired = isRequired,
        IsVisible = isVisible,
        DependencyChecker = GetAttributeDependencyCheker(attributeKey)
      };
      if (defaultValue != null && result.Value != null && result.Value.Value == null)
        result.Value.Value = defaultValue;
      result.IsEnabled = isRequired || GetAttributeEnabledStatus(attributeKey);
      return result;
    }

    /// <summary>Whether the attribute's value is entered by the user.</summary>
    protected virtual bool GetAttributeInputState(string attributeKey) => false;

    protected virtual string GetAttributeName(string attributeKey) => attributeKey;

    protected virtual bool GetAttributeEnabledStatus(string attributeKey) => false;

    protected virtual CmdAttributeValueViewModel GetAttributeValueViewModel(string attributeKey) => null;

    protected virtual AttributeDependebcyCheker GetAttributeDependencyCheker(string attributeKey) => null;
  }

  public static class CmdSettingsEditorUtils
  {
    /// <summary>Asks for an existing file; true with the chosen path when the user accepts.</summary>
    public static bool GetOpenFileDialogValue(out object newValue, string currentValue, string filter)
    {
      using (var dialog = new OpenFileDialog { FileName = currentValue ?? string.Empty, Filter = filter, CheckFileExists = true })
        return Accept(dialog, out newValue);
    }

    /// <summary>Asks for a file to write; true with the chosen path when the user accepts.</summary>
    public static bool GetSaveFileDialogValue(out object newValue, string currentValue, string filter)
    {
      using (var dialog = new SaveFileDialog { FileName = currentValue ?? string.Empty, Filter = filter })
        return Accept(dialog, out newValue);
    }

    static bool Accept(FileDialog dialog, out object newValue)
    {
      newValue = null;
      if (dialog.ShowDialog() != DialogResult.OK)
        return false;
      newValue = dialog.FileName;
      return true;
    }
  }

  /// <summary>The connection attribute: the user types a connection string, the provider makes the connection.</summary>
  public class ConnectionAttributeDialogValueConverter : IAttributeDialogValueConverter
  {
    public bool GetDialogValue(out object newValue, CmdEditorBuilderModel model)
    {
      newValue = null;
      var parameters = (ConnectableCommandLineParameters)model.Parameters;
      using (var form = new Form { Text = "Connection", Width = 480, Height = 120, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
      {
        var text = new TextBox { Dock = DockStyle.Top, Text = parameters.Connection?.ConnectionString ?? string.Empty };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        form.Controls.Add(text);
        form.Controls.Add(ok);
        form.AcceptButton = ok;
        if (form.ShowDialog(parameters.Parent as IWin32Window) != DialogResult.OK || text.Text.Length == 0)
          return false;
        newValue = ServiceManager.GetContainer(parameters.ProviderId).Resolve<IDataConnectionSupport>(text.Text);
        return true;
      }
    }

    public object GetValueFromModel(CmdEditorBuilderModel model) => ((ConnectableCommandLineParameters)model.Parameters).Connection;

    public void SetValueToModel(CmdEditorBuilderModel model, object value) => ((ConnectableCommandLineParameters)model.Parameters).Connection = value as IDataConnectionSupport;
  }

  public class DatabaseAttributeValueConverter : IAttributeValueConverter
  {
    public object GetValueFromModel(CmdEditorBuilderModel model) => ((ConnectableCommandLineParameters)model.Parameters).DatabaseName;

    public void SetValueToModel(CmdEditorBuilderModel model, object value) => ((ConnectableCommandLineParameters)model.Parameters).DatabaseName = value as string;
  }

  public class PasswordAttributeValueConverter : IAttributeValueConverter
  {
    public object GetValueFromModel(CmdEditorBuilderModel model) => ((ConnectableCommandLineParameters)model.Parameters).Password;

    public void SetValueToModel(CmdEditorBuilderModel model, object value) => ((ConnectableCommandLineParameters)model.Parameters).Password = value as string;
  }
}

namespace Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces
{
  /// <summary>Reads an attribute's value from the editor model and writes it back.</summary>
  public interface IAttributeValueConverter
  {
    object GetValueFromModel(CmdEditorBuilderModel model);
    void SetValueToModel(CmdEditorBuilderModel model, object value);
  }

  /// <summary>A value chosen in a dialog.</summary>
  public interface IAttributeDialogValueConverter : IAttributeValueConverter
  {
    bool GetDialogValue(out object newValue, CmdEditorBuilderModel model);
  }

  /// <summary>A value chosen from a list.</summary>
  public interface IAttributeEnumerableValueConverter : IAttributeValueConverter
  {
    ObservableCollection<SourceItem> GetEnumerableSource(CmdEditorBuilderModel model);
  }
}

namespace Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels
{
  /// <summary>One entry of a list value: the value and its text.</summary>
  public class SourceItem
  {
    public object Key { get; set; }
    public string Value { get; set; }

    public override string ToString() => Value;
  }

  /// <summary>An attribute of the command as the editor lists it.</summary>
  public class CmdAttributeViewModel
  {
    readonly CmdEditorBuilderModel model;

    public CmdAttributeViewModel(CmdEditorBuilderModel model, string key, string name, CmdAttributeValueViewModel value)
    {
      this.model = model;
      Key = key;
      Name = name;
      Value = value;
    }

    public string Key { get; private set; }
    public string Name { get; private set; }
    public CmdAttributeValueViewModel Value { get; private set; }
    public bool HasInput { get; set; }
    public bool IsRequired { get; set; }
    public bool IsVisible { get; set; }
    public AttributeDependebcyCheker DependencyChecker { get; set; }

    /// <summary>Whether the attribute goes into the command text.</summary>
    public bool IsEnabled
    {
      get { return model.AttributesToEnabledStatus.TryGetValue(Key, out bool enabled) && enabled; }
      set { model.AttributesToEnabledStatus[Key] = value; }
    }
  }

  /// <summary>The value of an attribute, kept in the model's parameters through its converter.</summary>
  public class CmdAttributeValueViewModel
  {
    public CmdAttributeValueViewModel(CmdEditorBuilderModel model, IAttributeValueConverter converter)
    {
      Model = model;
      Converter = converter;
    }

    protected CmdEditorBuilderModel Model { get; private set; }
    protected IAttributeValueConverter Converter { get; private set; }

    public object Value
    {
      get { return Converter.GetValueFromModel(Model); }
      set { Converter.SetValueToModel(Model, value); }
    }
  }

  public class CmdAttributeDialogValueViewModel : CmdAttributeValueViewModel
  {
    public CmdAttributeDialogValueViewModel(CmdEditorBuilderModel model, IAttributeDialogValueConverter converter) : base(model, converter)
    {
    }
  }

  public class CmdAttributeEnumerableValueViewModel : CmdAttributeValueViewModel
  {
    public CmdAttributeEnumerableValueViewModel(CmdEditorBuilderModel model, IAttributeEnumerableValueConverter converter) : base(model, converter)
    {
    }
  }
}
