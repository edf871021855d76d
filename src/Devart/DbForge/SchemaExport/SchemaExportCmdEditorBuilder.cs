/*
 * Builds the settings-editor view of the schema export command line from
 * SchemaExportCommandLineParameters. InitializeModel wraps the parameters in a model keyed by the
 * main attribute name, and BuildAttributesViewModel lists five attribute keys. For each key, the
 * other overrides supply its label, its value view model and converter, and whether it is enabled
 * or can be typed into. The enabled state comes from the current parameters, and a set project
 * file disables the connection, database and output file entries.
 */
using System.Collections.Generic;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.Shell;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Used to generate ui for the executing script.
  /// </summary>
  public class SchemaExportCmdEditorBuilder : CmdEditorBuilder
  {
    #region Constructors

    /// <summary>
    /// Creates a object and initializes container.
    /// </summary>
    /// <param name="container">Contains container.</param>
    /// <param name="parameters">Contains stored objects.</param>
    public SchemaExportCmdEditorBuilder(IIocContainer container, SchemaExportCommandLineParameters parameters)
      : base(container, parameters)
    {
    }
    #endregion

    /// <summary>
    /// Contains main attribute name.
    /// </summary>
    public override string MainAttributeName
    {
      // This name is handed to the model in InitializeModel.
      get { return "backup"; }
    }

    /// <summary>
    /// Builds all required attribute view models.
    /// </summary>
    protected override IList<CmdAttributeViewModel> BuildAttributesViewModel()
    {
      // The attributes are listed in the order they are added below, from project file first to
      // output file last.
      IList<CmdAttributeViewModel> attributes = new List<CmdAttributeViewModel>();

      attributes.Add(GetAttributeViewModel("projectfile"));
      attributes.Add(GetAttributeViewModel("connection"));
      attributes.Add(GetAttributeViewModel("database"));
      attributes.Add(GetAttributeViewModel("password"));
      attributes.Add(GetAttributeViewModel("outputfile"));

      return attributes;
    }

    /// <summary>
    /// Cknecks dependency of the attribute.
    /// </summary>
    protected override AttributeDependebcyCheker GetAttributeDependencyCheker(string attributeKey)
    {
      // No key gets a dependency checker.
      return null;
    }

    /// <summary>
    /// Cknecks input state of the dialog control.
    /// </summary> 
    protected override bool GetAttributeInputState(string attributeKey)
    {
      // Only these two keys report true; every other key, connection included, reports false.
      if (attributeKey == "outputfile" || attributeKey == "projectfile")
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gets the name of the attribute.
    /// </summary>
    protected override string GetAttributeName(string attributeKey)
    {
      switch (attributeKey)
      {
        case "connection":
          return ProviderSR.SchemaExportCmdEditorBuilder_Connection;

        case "database":
          return ProviderSR.SchemaExportCmdEditorBuilder_Database;

        case "password":
          return SR.Password;

        case "outputfile":
          return ProviderSR.SchemaExportCmdEditorBuilder_Output;

        case "projectfile":
          return ProviderSR.SchemaExportCmdEditorBuilder_ProjectFile;
      }
      // Keys not matched above fall back to the base name.
      return base.GetAttributeName(attributeKey);
    }

    /// <summary>
    /// Gets attribute view model.
    /// </summary>
    protected override CmdAttributeValueViewModel GetAttributeValueViewModel(string attributeKey)
    {
      switch (attributeKey)
      {
        case "connection":
          // Connection, output file and project file use dialog-backed view models with their own
          // converters; database and password use plain value view models.
          return new CmdAttributeDialogValueViewModel(Model, new ConnectionAttributeDialogValueConverter());

        case "database":
          return new CmdAttributeValueViewModel(Model, new DatabaseAttributeValueConverter());

        case "password":
          return new CmdAttributeValueViewModel(Model, new PasswordAttributeValueConverter());

        case "outputfile":
          return new CmdAttributeDialogValueViewModel(Model, new OutputFileAttributeDialogValueConverter());

        case "projectfile":
          return new CmdAttributeDialogValueViewModel(Model, new PojectAttributeDialogValueConverter());
      }
      // Any other key gets no value view model.
      return null;
    }

    /// <summary>
    /// Initializes the model.
    /// </summary>
    protected override void InitializeModel(BaseCommandLineParameters parameters)
    {
      Model = new SchemaExportCmdEditorBuilderModel(Container, (SchemaExportCommandLineParameters)parameters, MainAttributeName);
    }

    /// <summary>
    /// Sets the enabled status to the control.
    /// </summary>
    protected override bool GetAttributeEnabledStatus(string attributeKey)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)Model.Parameters;

      // A non-empty ProjectFile turns off the entries it stands in for: with ProjectFile set and
      // Connection non-null, connection still reports false, while with ProjectFile empty the same
      // Connection reports true.
      bool projectFileSet = !string.IsNullOrEmpty(parameters.ProjectFile);

      switch (attributeKey)
      {
        case "connection":
          return !projectFileSet ? parameters.Connection != null : false;

        case "database":
          return !projectFileSet ? !string.IsNullOrEmpty(parameters.DatabaseName) : false;

        case "password":
          // Password does not depend on the project file and is enabled whenever a password is
          // stored.
          return !string.IsNullOrEmpty(parameters.Password);

        case "outputfile":
          return !projectFileSet ? !string.IsNullOrEmpty(parameters.OutputFile) : false;

        case "projectfile":
          // Project file is enabled exactly when its path is non-empty.
          return projectFileSet;

        default:
          return base.GetAttributeEnabledStatus(attributeKey);
      }
    }
  }
}
