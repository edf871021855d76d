/*
 * Drives a multi-page wizard that exports a database's structure, data or both to a script file,
 * optionally compressed, and reads and writes the same settings as XML project templates. Page
 * checks and page routing narrow the user's choices into the exportAll, exportData and
 * exportStructure flags and the selectedObjects map of object type to names.
 * FillSchemaExportTemplate packs these flags with the connection, output path and options into a
 * SchemaExportTemplate. DoExecuteInternal hands that template to the SchemaExport engine, attaches
 * to its events and starts it. The progress, error, failure and completion handlers write to the
 * General output pane, record errorMessage and set the result state, and AfterWork then shows the
 * script or its folder. The SchemaExport property must be assigned before a run or a
 * StructureHierarchy lookup, and optionGroupName must be set before OptionGroup is first read.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using Devart.Common;

using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.AsyncOperation;
using Devart.Shell.Common.Utils;
using Devart.Shell.Wizards;

using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.DbObjects;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.UI.Cmn.Wizard;
using Devart.DbForge.Wizards;

using Devart.DbForge.Data.Interfaces;
using Devart.DbForge.Global.CodeFormatters;
using Devart.DbForge.Global.SqlReflector;
using Devart.DbForge.Interfaces;
using Devart.DbForge.SchemaExport;
using Devart.DbForge.Utils;

using Ionic.Zip;
using Devart.DbForge.Interfaces.DismantleLoad;

namespace Devart.DbForge.SchemaExport
{
    /// <summary>
    /// Export schema wizard.
    /// </summary>
    public abstract class SchemaExportWizard : SchemaWizard
    {
        /// <summary>
        /// Export mode flags. When exportAll is true the whole database is exported; otherwise only
        /// the types and names in selectedObjects are. exportData and exportStructure choose rows,
        /// DDL or both, and the mode page rejects turning both off.
        /// </summary>
        private bool exportAll = true;
        private bool exportData = true;
        private bool exportStructure = true;

        /// <summary>
        /// Gets or sets the message that caused an error.
        /// </summary>
        protected string errorMessage;

        /// <summary>
        /// Export engine, supplied through the SchemaExport property. Subscribe attaches its events
        /// for each run, and the wizard disposes it on Dispose.
        /// </summary>
        private SchemaExport schemaExport;
        /// <summary>
        /// Created lazily by the Compression getter and null until that getter or the setter runs.
        /// AfterWork treats a null field as no compression.
        /// </summary>
        private CompressionInfo compressionInfo;
        /// <summary>
        /// Private clone of the shared option group, built on the first read of OptionGroup so that
        /// edits made in the wizard stay out of the global options.
        /// </summary>
        private IOptionGroup optionGroup;

        /// <summary>
        /// The option group name.
        /// </summary>
        protected string optionGroupName;

        /// <summary>
        /// The storage of objects translated into current language.
        /// </summary>
        protected Hashtable localizedGroups;

        /// <summary>
        /// The most recent files list.
        /// </summary>
        private MruList customTemplates;

        /// <summary>
        /// Directory from which the DDL template is located.
        /// </summary>
        private string dialogDirectory;

        /// <summary>
        /// The name of the template file currently in use.
        /// </summary>
        protected string userTemplateName;

        /// <summary>
        /// Folder that receives the script. It starts as the DbExportFolder feature default and is
        /// later replaced by a loaded template's folder or by SetOutputDirectory.
        /// </summary>
        private string outputDirectory;

        /// <summary>
        /// Suffix joined directly onto the base file name, extension included, so FullFileName adds
        /// no dot of its own.
        /// </summary>
        private string fileNameEnd;
        /// <summary>
        /// Retention limits. A template stores them only when AppendTimestamp is on, and
        /// OpenTemplate reads them back from any loaded template.
        /// </summary>
        private int maxDays;
        private int maxFilesCount;

        /// <summary>
        /// Loaded from the resources on the first Icon read and reused after that.
        /// </summary>
        private Icon icon;

        /// <summary>
        /// Exposed through the WizardPropertyAllowAppendTimestamp property and changed only through
        /// SetProperty.
        /// </summary>
        private bool allowAppendTimestamp = true;

        /// <summary>
        /// True until a template is loaded or saved. While it stays true, AfterWork offers
        /// SaveTemplate when the run ends on the finish page.
        /// </summary>
        private bool templateUnsaved = true;

        /// <summary>
        /// Maps an object type name to the chosen object names, for example Table to orders and
        /// customers. An empty map together with ExportAll false fails IsWizardValid.
        /// </summary>
        private IDictionary<string, IList<string>> selectedObjects = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Caption for schema wizard;
        /// </summary>
        protected string schemaExportBeginHeader;

        /// <summary>
        /// Caption for schema wizard end;
        /// </summary>
        protected string schemaExportEndHeader;

        /// <summary>
        /// Warning schema prefixes.
        /// </summary>
        protected string warningSchemaPrefixes;

        /// <summary>
        /// Nothing to export.
        /// </summary>
        protected string nothingToExport;

        /// <summary>
        /// No tables for data.
        /// </summary>
        protected string noTablesForData;

        /// <summary>
        /// Select objects text.
        /// </summary>
        protected string selectObjectsText;

        /// <summary>
        /// Schema export template filter.
        /// </summary>
        protected string saveDialogFilter;

        /// <summary>
        /// SchemaExport Connection page help keyword.
        /// </summary>
        protected string connectionHelpKeyword;

        /// <summary>
        /// SchemaExport User abort string.
        /// </summary>
        protected string schemaExportAbortedText;

        /// <summary>
        /// SchemaExport wizard Backup Succeeded string.
        /// </summary>
        protected string schemaExportSucceededText;

        /// <summary>
        /// SchemaExport wizard Backup Failed string.
        /// </summary>
        protected string schemaExportFailedText;

        /// <summary>
        /// SchemaExport wizard Backup Progress string.
        /// </summary>
        protected string schemaExportExportingSchemaText;

        /// <summary>
        /// Select schema to export string.
        /// </summary>
        protected string selectSchemaToExport;

        /// <summary>
        /// Load project text string.
        /// </summary>
        protected string loadProjectText = ProviderSR.SchemaExportConnectionPage_gbTemplate_Text;

        /// <summary>
        /// Choose content to export string.
        /// </summary>
        protected string chooseContentText = ProviderSR.SchemaExportObjectsPage_lbChoose_Text;

        /// <summary>
        /// Save project text string.
        /// </summary>
        protected string saveProjectText = ProviderSR.SchemaExportFinishPage_chkOpenTemplate_Text;

        /// <summary>
        /// Template label text string.
        /// </summary>
        protected string templateLabelText = ProviderSR.SchemaExportFinishPage_lbTemplateText_Text;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaExportWizard"/> class.
        /// </summary>
        protected SchemaExportWizard()
        {
            Caption = SR.SchemaExportWizardCaption;
            Name = "SchemaExportWizard";

            actionText = ProviderSR.ExportWizard_StartText;
            HeaderImageId = 1306;
            IsModal = false;

            // Group names are localized first. LoadSessionSettings then restores AppendTimestamp
            // from the registry, replacing the property's initial value of true.
            LocalizeGroups();

            LoadSessionSettings();

            // The documents folder is fetched only when the globals service is loaded; otherwise
            // dialogDirectory stays null.
            if (ServiceManager.IsServiceLoaded<IGlobalsService>())
            {
                dialogDirectory = RegUtils.GetApplicationDocumentsDirectory(true);
            }

            // Output folder defaults to the feature path that IsPageValid later updates with the
            // user's choice.
            outputDirectory = GetDirFromRegistry();

            // Reads up to four recent template paths from this wizard's Dialogs registry key.
            LoadCustomTemplatesList();

            // A Russian UI locale gets a width correction of 270 instead of 255, with a height
            // correction of 70 in both cases. The early return stops the default from overwriting
            // the Russian value.
            if (string.Compare(ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName, "ru",
                StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                MinimalSizeCorrection = new Point(270, 70);
                return;
            }

            MinimalSizeCorrection = new Point(255, 70);
        }

        /// <summary>
        /// Gets a value indicating whether the wizard command line can be saved as command line parameters to further use in command line shell in particular.
        /// </summary>
        protected override bool AllowSaveToCommandLine
        {
            get
            {
                // Offered only when the SchemaExportCmd feature is available and the shell is not
                // the standalone IDE type.
                return ServiceManager.Features.IsAvailable("SchemaExportCmd") && !(ServiceManager.Shell.IdeType == IdeType.Standalone);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the control and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached before the engine is disposed, so the engine holds no
                // references to this wizard's methods afterwards.
                if (schemaExport != null)
                {
                    Subscribe(false);

                    schemaExport.Dispose();
                    schemaExport = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Occur when the template is saved into disk after save request from user.
        /// </summary>
        public event EventHandler TemplateSaved;

        /// <summary>
        /// Gets or sets the schemaExport wizard caption string.
        /// </summary>
        public new string Caption
        {
            get
            {
                return base.Caption;
            }
            protected internal set
            {
                base.Caption = value;
            }
        }

        /// <summary>
        /// Recent template list that the pages share. Changes to it reach the registry only through
        /// SaveCustomTemplates.
        /// </summary>
        internal MruList CustomTemplates
        {
            get
            {
                return customTemplates;
            }
        }

        internal bool GetTemplateUnsaved()
        {
            return templateUnsaved;
        }

        internal void SetTemplateUnsaved(bool value)
        {
            templateUnsaved = value;
        }

        internal string GetOutputDirectory()
        {
            return outputDirectory;
        }

        internal void SetOutputDirectory(string value)
        {
            outputDirectory = value;
        }

        /// <summary>
        /// Gets or sets the ending appended to the output file name.
        /// </summary>
        protected internal string FileNameEnd
        {
            get
            {
                return fileNameEnd;
            }

            set
            {
                fileNameEnd = value;
            }
        }

        /// <summary>
        /// Gets the maximum number of days a backup file may be stored.
        /// </summary>
        internal int MaxDays
        {
            get
            {
                return this.maxDays;
            }
            set
            {
                this.maxDays = value;
            }
        }

        internal int GetMaxFilesCount()
        {
            return maxFilesCount;
        }

        internal void SetMaxFilesCount(int value)
        {
            maxFilesCount = value;
        }

        /// <summary>
        /// Specifies if new file name should be generated automatically.
        /// </summary>
        public bool AutoName { get; set; } = true;

        /// <summary>
        ///Specifies whether timestamp should be appended to the script filename.
        /// </summary>
        public bool AppendTimestamp { get; set; } = true;

        /// <summary>
        /// If selected, wizard will check provided file name for possible errors with reserved words.
        /// </summary>
        public bool CheckFileName { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the data should be exported.
        /// </summary>
        public bool ExportData
        {
            get
            {
                return this.exportData;
            }
            set
            {
                this.exportData = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the structure should be exported.
        /// </summary>
        public bool ExportStructure
        {
            get
            {
                return this.exportStructure;
            }
            set
            {
                this.exportStructure = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether whole database is to be exported.
        /// </summary>
        public bool ExportAll
        {
            get
            {
                return this.exportAll;
            }
            set
            {
                this.exportAll = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether wizard supports navigation.
        /// </summary>
        public override bool IsNavigationSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether size of wizard form can be changed.
        /// </summary>
        public override bool Sizable
        {
            get { return true; }
        }

        /// <summary>
        /// Opens schema export command line window.
        /// </summary>
        public override void SaveAsCommandLine()
        {
            // The command-line editor is shown modally and filled from the wizard's current
            // provider, connection, database, output file and project path.
            var editorForm = new CmdSettingsEditorForm(Container, 1306, UISR.GenerateScripts);

            // The command-line output file is the name without the timestamp, which the command line
            // adds at the time of its run; its extension is the ending's, or .sql when none is set.
            var outputFile = System.IO.Path.Combine(GetOutputDirectory(), this.FileName) + (string.IsNullOrEmpty(fileNameEnd)
                ? ".sql"
                : System.IO.Path.GetExtension(fileNameEnd));

            // For output folder C:\Exports, FileName shop and ending .zip, OutputFile is
            // C:\Exports\shop.zip; with no ending it is C:\Exports\shop.sql. In this class
            // ProjectFile is set only by OpenTemplate and SaveTemplate, so it is null until a
            // template is opened or saved.
            var processParameters = new SchemaExportCommandLineParameters
            {
                ProviderId = Provider,
                Parent = editorForm,
                Connection = ConnectionSupport,
                DatabaseName = databaseName,
                OutputFile = outputFile,
                ProjectFile = userTemplateName,
            };

            var editorBuilder = new SchemaExportCmdEditorBuilder(Container, processParameters);

            editorForm.Initialize(editorBuilder);
            editorForm.SetHelpKeyword(DbHelpKeywords.GenerateScripts);

            editorForm.ShowDialog();
        }

        /// <summary>
        /// Gets a value indicating whether Save template button should be shown.
        /// </summary>
        protected override bool AllowSaveTemplate
        {
            get { return ServiceManager.Features.IsAvailable("SchemaExportTemplates"); }
        }

        /// <summary>
        /// Gets the save template caption.
        /// </summary>
        protected override string SaveTemplateCaption
        {
            get { return ProviderSR.WizardForm_SaveProject; }
        }

        /// <summary>
        /// Gets the full filename.
        /// </summary>
        protected string FullFileName
        {
            get
            {
                // With C:\Exports, shop and .sql this gives C:\Exports\shop.sql. Environment
                // variables in the result are expanded only by callers such as IsPageValid and
                // IsWizardValid.
                return System.IO.Path.Combine(GetOutputDirectory(), this.FileName) + this.FileNameEnd;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the execution of the wizard should be asynchronous.
        /// </summary>
        protected override bool IsAsynchronous
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the wizard icon.
        /// </summary>
        protected override System.Drawing.Icon Icon
        {
            get { return icon ?? (icon = Resources.Resources.BackupDataIcon); }
        }

        /// <summary>
        /// Gets the collection of selected tables.
        /// </summary>
        public ICollection<string> SelectedTables
        {
            get
            {
                // Reads base.SelectedObjects, not the selectedObjects map, and keeps only objects
                // whose type is Table. An empty selection yields an empty array.
                var names = new ArrayList();
                foreach (IDbObject selObj in base.SelectedObjects)
                {
                    if (selObj.ObjectType == "Table")
                    {
                        names.Add(selObj.Name);
                    }
                }
                return (string[])names.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Gets or sets information about compression parameters.
        /// </summary>
        public CompressionInfo Compression
        {
            get
            {
                // Because of the lazy creation, reading Compression never returns null; only the
                // raw field can be null.
                if (compressionInfo == null)
                {
                    compressionInfo = new CompressionInfo();
                }

                return compressionInfo;
            }
            set
            {
                compressionInfo = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the backuped file should be opened or folder must be shown.
        /// </summary>
        protected override bool OpenResultFile
        {
            // Opening the result is suppressed as soon as an errorMessage has been recorded during
            // the run.
            get { return base.OpenResultFile && string.IsNullOrEmpty(errorMessage); }
        }

        /// <summary>
        /// Gets the option group.
        /// </summary>
        /// <value>The option group.</value>
        protected IOptionGroup OptionGroup
        {
            get
            {
                if (optionGroup == null)
                {
                    // The group is cloned so the wizard edits its own copy, and InitializeOptions
                    // runs once here so subclasses can set defaults on that copy. A subclass must
                    // set optionGroupName before this point.
                    optionGroup = (IOptionGroup)ServiceManager.Options.GetOptionGroup(optionGroupName).Clone();
                    InitializeOptions(optionGroup);
                }
                return optionGroup;
            }
        }

        /// <summary>
        /// Gets the type of steps options page.
        /// </summary>
        protected Type ErrorOptionsPageType
        {
            get { return typeof(ErrorOptionsPage); }
        }

        /// <summary>
        /// Gets or sets SchemaExport object.
        /// </summary>
        protected SchemaExport SchemaExport
        {
            get
            {
                return schemaExport;
            }
            set
            {
                schemaExport = value;
            }
        }

        /// <summary>
        /// Requests the wizard to be aborted.
        /// </summary>
        public override void Abort()
        {
            // Before execution starts, the wizard aborts at once. During a run the user must
            // confirm first, and only then is the engine cancelled before the base abort runs.
            if (!ExecutionStarted || ServiceManager.Messages.AskQuestion(Window, string.Format(SR.AbortQuestion, SR.BackupProgress)))
            {
                if (ExecutionStarted)
                {
                    this.schemaExport.Cancel();
                }

                base.Abort();
            }

            if (!string.IsNullOrEmpty(optionGroupName))
            {
                optionGroupName = null;
            }
        }

        /// <summary>
        /// Gets the DDL directory specified in Export Schema feature's configuration.
        /// </summary>
        /// <returns></returns>
        public string GetDirFromRegistry()
        {
            // Reads the default folder for the DbExportFolder feature. IsPageValid writes the
            // chosen folder back under the same name.
            return DbForgeUtils.GetFeatureDefaultPath("DbExportFolder");
        }

        /// <summary>
        /// Returns a value indicating whether wizard supports the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>True if the property is supported, false otherwise.</returns>
        public override bool IsPropertySupported(string propertyName)
        {
            // Lists the names that this class handles in GetProperty; any other name is left to
            // the base wizard.
            return (propertyName == "EnabledOpenResult")
                || (propertyName == "OpenResultDescription")
                || (propertyName == "VisibleOpenResult")
                || (propertyName == "StructureHierarchy")
                || (propertyName == "SelectedObjects")
                || (propertyName == "WizardPropertyAllowAppendTimestamp")
                || (propertyName == "DefaultDirectory")
                || (propertyName == "OptionGroup")
                || (propertyName == "WizardPropertyOptionWarnings")
                || (propertyName == "ShowLogFileVisible")
                || base.IsPropertySupported(propertyName);
        }

        /// <summary>
        /// Returns a value of a property with the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The value of the property.</returns>
        public override object GetProperty(string propertyName)
        {
            if (propertyName == "StructureHierarchy")
            {
                // The object tree's hierarchy is built with the engine's own skip predicates, so
                // SchemaExport must already be assigned when this property is read.
                Func<string, IDbObjectCollection, bool> skipCollection = this.SchemaExport.SkipCollectionItem;
                Func<string, IDbObject, bool> skipChildren = this.SchemaExport.SkipChildrenItem;
                return Container.Resolve<IDataConnectionHierarchy>("StructureHierarchy", ConnectionSupport, DatabaseName, skipCollection, skipChildren);
            }
            if (propertyName == "EnabledOpenResult")
            {
                return string.IsNullOrEmpty(errorMessage);
            }
            if (propertyName == "OpenResultDescription")
            {
                // With the compression feature available and compression turned on, the result is
                // an archive, so the finish page offers to open the folder instead of the script.
                if ((ServiceManager.Features.IsAvailable("SchemaExportCompression")) && (Compression.Compress))
                {
                    return SR.BackupFinishPage_OpenFolder;
                }
                return SR.BackupFinishPage_OpenScript;
            }
            if (propertyName == "VisibleOpenResult")
            {
                return true;
            }
            if (propertyName == "WizardPropertyAllowAppendTimestamp")
            {
                return allowAppendTimestamp;
            }
            if (propertyName == "OptionGroupName")
            {
                // Reading OptionGroup forces the lazy clone to be created before the name is
                // returned.
                optionGroup = OptionGroup;
                return optionGroupName;
            }
            if (propertyName == "OptionGroup")
            {
                return OptionGroup;
            }
            if (propertyName == "OpenResultText")
            {
                // The same compression test as OpenResultDescription swaps in the folder wording;
                // otherwise the base text is used.
                if ((ServiceManager.Features.IsAvailable("SchemaExportCompression")) && (Compression.Compress))
                {
                    return SR.OpenFolderAfterExport;
                }
                return base.GetProperty(propertyName);
            }
            if (propertyName == "DefaultDirectory")
            {
                return GetDirFromRegistry();
            }
            if (propertyName == "SelectedObjects")
            {
                // Returns the live map itself, so callers that change it change the wizard's
                // selection.
                return selectedObjects;
            }
            if (propertyName == "WizardPropertyOptionWarnings")
            {
                // A single warning, keyed by the UseSchemaNamePrefix option, flagged true and
                // carrying the provider's schema prefix text.
                var warnings = new Dictionary<string, KeyValuePair<bool, string>>(1);
                warnings.Add("UseSchemaNamePrefix", new KeyValuePair<bool, string>(true, warningSchemaPrefixes));

                return warnings;
            }
            if (propertyName == "WizardPropertyLoadProjectText")
            {
                return loadProjectText;
            }
            if (propertyName == "WizardPropertyChooseContentText")
            {
                return chooseContentText;
            }
            if (propertyName == "WizardPropertySaveProjectText")
            {
                return saveProjectText;
            }
            if (propertyName == "WizardPropertyTemplateLabelText")
            {
                return templateLabelText;
            }
            if (propertyName == "ShowLogFileVisible")
            {
                return true;
            }
            return base.GetProperty(propertyName);
        }

        /// <summary>
        /// Sets the value of a property with the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The new value of the property.</param>
        public override void SetProperty(string propertyName, object value)
        {
            switch (propertyName)
            {
                // A value of true switches to a data-only export by clearing exportStructure. A
                // value of false is not accepted and throws NotSupportedException.
                case "DataOnly":
                    if ((bool)value)
                    {
                        exportData = true;
                        exportStructure = false;
                        break;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                case "TableData":
                    // Adds the table to the base wizard's selection, which SelectedTables reads.
                    base.SelectedObjects.Add((IDbTable)value);
                    break;
                case "WizardPropertyAllowAppendTimestamp":
                    allowAppendTimestamp = (bool)value;
                    break;
                case "InitialObject":
                    IDbObject initialObj = value as IDbObject;
                    // A null object, a database or a schema is passed to the base wizard. Any
                    // other object switches the wizard to a selective export of that object.
                    if ((initialObj == null) || (initialObj.ObjectType == "Database") || (initialObj.ObjectType == "Schema"))
                    {
                        base.SetProperty(propertyName, value);
                    }
                    else
                    {
                        this.ExportAll = false;

                        // Example: table orders owned by shop adds orders to the Table list, and
                        // sets the database to shop if none is chosen yet. A missing or null list
                        // for the type is created first.
                        if (!selectedObjects.ContainsKey(initialObj.ObjectType) || (selectedObjects[initialObj.ObjectType] == null))
                        {
                            selectedObjects[initialObj.ObjectType] = new List<string>();
                        }
                        selectedObjects[initialObj.ObjectType].Add(initialObj.Name);

                        if (string.IsNullOrEmpty(this.DatabaseName))
                        {
                            this.databaseName = initialObj.Owner;
                        }
                    }
                    break;
                case "SelectedObjects":
                    // Replaces the whole map by reference, so later edits go to the caller's
                    // dictionary.
                    selectedObjects = (IDictionary<string, IList<string>>)value;
                    break;
                case "WizardPropertyLoadProjectText":
                    loadProjectText = (string)value;
                    break;
                case "WizardPropertyChooseContentText":
                    chooseContentText = (string)value;
                    break;
                case "WizardPropertySaveProjectText":
                    saveProjectText = (string)value;
                    break;
                case "WizardPropertyTemplateLabelText":
                    templateLabelText = (string)value;
                    break;
                default:
                    base.SetProperty(propertyName, value);
                    break;
            }
        }

        /// <summary>
        /// Gets the schema label text.
        /// </summary>
        /// <returns></returns>
        public virtual string GetSchemaLabelText()
        {
            return ProviderSR.SchemaExportConnectionPage_lbSchema_Text;
        }

        internal void SaveCustomTemplates()
        {
            // Creates the per-wizard key under the shell's CurrentUser root if it is missing, so
            // the list can be written on first use. LoadCustomTemplatesList reads the same Dialogs
            // key and value name.
            var wizardKey = Registry.CurrentUser.CreateSubKey(ServiceManager.Shell.GetRegistryRoot(RegistryHive.CurrentUser) +
                                                           "Dialogs\\" + Name);
            if (wizardKey != null)
            {
                customTemplates.SaveToRegistry(wizardKey, "CustomTemplates");
                wizardKey.Close();
            }
        }

        private void LoadCustomTemplatesList()
        {
            customTemplates = new MruList();
            // Keeps at most four entries, each stored under the File item name.
            customTemplates.MaxCount = 4;
            customTemplates.ItemName = "File";
            // The key is opened read-only, and a missing key leaves the list empty.
            var wizardKey = Registry.CurrentUser.OpenSubKey(ServiceManager.Shell.GetRegistryRoot(RegistryHive.CurrentUser) + "Dialogs\\" + Name);
            if (wizardKey != null)
            {
                customTemplates.LoadFromRegistry(wizardKey, "CustomTemplates");
                wizardKey.Close();
            }
        }

        /// <summary>
        /// Initializes the options with default values.
        /// </summary>
        /// <param name="optionGroup">The option group.</param>
        protected virtual void InitializeOptions(IOptionGroup optionGroup)
        {
        }

        /// <summary>
        /// Resets the schema selection when the database is changed.
        /// </summary>
        protected override void OnDatabaseChanged()
        {
            base.OnDatabaseChanged();

            // The schema mode page depends on the chosen database, so it is rebuilt. The old
            // object names do not belong to the new database, so they are dropped and the wizard
            // returns to a whole-database export.
            ForcePagesReload(new[] { "PageSchemaMode" });

            IDictionary<string, IList<string>> selection =
                (IDictionary<string, IList<string>>)GetProperty("SelectedObjects");
            // GetProperty returns the live selectedObjects map, so clearing it clears the wizard's
            // own selection.
            selection.Clear();
            ExportAll = true;
        }

        /// <summary>
        /// Inits the specific constants.
        /// </summary>
        protected virtual void InitSpecificConstants()
        {
            // Sets the texts that the pages, the output pane and the finish page read.
            // RegisterPages calls this, and subclasses can override it to supply provider-specific
            // wording.
            schemaExportAbortedText = SR.UserAbort;
            schemaExportSucceededText = SR.BackupFinishPage_BackupSuccessMsg;
            schemaExportFailedText = SR.BackupFinishPage_BackupFailMsg;
            schemaExportExportingSchemaText = SR.ShemaExportWizardDdlExportingSchema;
            selectSchemaToExport = ProviderSR.SelectSchemaToExport;
            selectObjectsText = DbStringsRes.NoObjectsToExport;
            noTablesForData = ProviderSR.SchemaExportErrorNoTablesForData;
            schemaExportBeginHeader = ProviderSR.GenerateScriptStartedOutputMessage;
            schemaExportEndHeader = ProviderSR.GenerateScriptFinishedOutputMessage;
            warningSchemaPrefixes = ProviderSR.WarningSchemaPrefixes;
            saveDialogFilter = ProviderSR.GenerateScriptProjectDialogFilter;
            schemaExportExportingSchemaText = ProviderSR.GenerateScriptWizardDdlExportingDatabase;
            selectSchemaToExport = ProviderSR.GenerateScriptSelectDatabase;
        }

        /// <summary>
        /// Changes sequence if necessary.
        /// </summary>
        protected override void ChangeSequenceInternal()
        {
            // Leaving the connection page can change the database and the options, so the mode,
            // DDL options and error options pages are rebuilt.
            if (CurrentPageId == "PageSchemaConnection")
            {
                ForcePagesReload(new[] { "PageSchemaMode", "PageDdlOptions", "PageErrorsOptions" });
            }
        }

        /// <summary>
        /// Registers wizard pages.
        /// </summary>
        protected override void RegisterPages()
        {
            // Page registration here only loads the texts; the pages themselves come from the base
            // and subclasses.
            InitSpecificConstants();
        }

        /// <summary>
        /// Called when execution can (and want) to be started.
        /// </summary>
        /// <returns>True if execution is allowed, false otherwise.</returns>
        protected override bool CanExecuteNow()
        {
            return true;
        }

        /// <summary>
        /// Determines whether the specified page with id can be shown.
        /// </summary>
        /// <param name="forward">true if moving forward, false otherwise.</param>
        /// <param name="currentPageId">The current page id.</param>
        /// <param name="candidateId">The candidate id.</param>
        protected override bool CanShowPage(bool forward, string currentPageId, string candidateId)
        {
            // With immediate execution, moving forward goes straight to the progress page and
            // skips every other page.
            if (forward && ImmediateExecution)
            {
                return (candidateId == "PageProgress");
            }
            if (forward)
            {
                // The object picker appears only for a selective export that includes structure,
                // and the data page only for a selective export that includes data. Other pages
                // always show when moving forward. Example: ExportAll false, structure off and
                // data on shows the data page but not the picker.
                if (candidateId == "PageObjectSelect")
                {
                    return !ExportAll && exportStructure;
                }
                return (candidateId != "PageSchemaData") || (!ExportAll && exportData);
            }
            // Moving back follows the base rules.
            return base.CanShowPage(forward, currentPageId, candidateId);
        }

        /// <summary>
        /// Gets an indication whether the page to be shown should be a standalone page.
        /// </summary>
        /// <param name="pageId">The page ID.</param>
        /// <returns>Identification of standalone page.</returns>
        protected override UISequenceSteps GetUISequenceStep(string pageId)
        {
            // The DDL options, error options and progress pages map to standalone steps; every
            // other page uses the base mapping.
            if (pageId == "PageDdlOptions")
            {
                return UISequenceSteps.StandalonePage1;
            }
            if (pageId == "PageErrorsOptions")
            {
                return UISequenceSteps.StandalonePage3;
            }
            if (pageId == "PageProgress")
            {
                return UISequenceSteps.StandalonePage4;
            }
            return base.GetUISequenceStep(pageId);
        }

        /// <summary>
        /// Checks the validity of the specified page after leaving it.
        /// </summary>
        /// <param name="pageId">The id page.</param>
        /// <returns>true if the page is valid, false otherwise.</returns>
        protected override bool IsPageValid(string pageId)
        {
            // The base checks run first, and a failure there skips every check below.
            if (!base.IsPageValid(pageId))
            {
                return false;
            }
            if (pageId == "PageSchemaConnection")
            {
                // With CheckFileName on, the trimmed name is expanded through FullFileName and the
                // output folder is saved as the new DbExportFolder default. An ArgumentException
                // from either step is shown, and the user stays on the page.
                if (CheckFileName)
                {
                    fileName = fileName.Trim();

                    try
                    {
                        var path = Environment.ExpandEnvironmentVariables(FullFileName);
                        RegUtils.SetDirectoryToRegistry(GetOutputDirectory(), "DbExportFolder");
                    }
                    catch (ArgumentException e)
                    {
                        ServiceManager.HandleException(this, new MessageException(e.Message, e));
                        return false;
                    }
                }
                
                // The connection, the chosen database and the compression settings are checked in
                // that order, and each failure shows its own message before returning false.
                if (!CheckConnection())
                {
                    return false;
                }
                if (string.IsNullOrEmpty(DatabaseName))
                {
                    ServiceManager.Messages.ShowWarning(Window, this.selectSchemaToExport);
                    return false;
                }
                if (!CheckCompressionOptions())
                {
                    return false;
                }

                return true;
            }
            if (pageId == "PageSchemaMode")
            {
                // At least one of structure and data must be chosen.
                if (!ExportStructure && !ExportData)
                {
                    ServiceManager.Messages.ShowWarning(Window, nothingToExport);
                    return false;
                }
                return true;
            }
            if (pageId == "PageErrorsOptions")
            {
                // Log file settings are checked against the wizard's own option group.
                return CheckLogOptions(OptionGroup, SR.ErrorOptionsPage_Caption);
            }
            return true;
        }

        /// <summary>
        /// Checks whether the wizard is valid before execution.
        /// </summary>
        /// <returns>true if the wizard is valid, false otherwise.</returns>
        protected override bool IsWizardValid()
        {
            if (base.IsWizardValid())
            {
                // A selective export needs at least one object type in the map, and a data-only
                // export needs a Table entry in it.
                if (!ExportAll)
                {
                    if (selectedObjects.Count == 0)
                    {
                        ServiceManager.Messages.ShowWarning(Window, selectObjectsText);
                        return false;
                    }

                    if (ExportData && !ExportStructure && !selectedObjects.ContainsKey("Table"))
                    {
                        ServiceManager.Messages.ShowWarning(Window, noTablesForData);
                        return false;
                    }
                }
                try
                {
                    // An empty output folder skips this check. A missing folder is created only if
                    // the user agrees, and refusing blocks execution.
                    if (!string.IsNullOrEmpty(GetOutputDirectory()) && !Directory.Exists(GetOutputDirectory()))
                    {
                        if (ServiceManager.Messages.AskQuestion(Window,
                                SR.CreateNonExistDirectoryQuestion, GetOutputDirectory()))
                        {
                            Directory.CreateDirectory(GetOutputDirectory());
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Write access to the expanded target path is checked last. Any
                    // MessageException raised in this block becomes a warning and blocks
                    // execution.
                    DbForgeUtils.CheckFileWriteAccess(Environment.ExpandEnvironmentVariables(FullFileName));
                }
                catch (MessageException ex)
                {
                    ServiceManager.Messages.ShowWarning(Window, ex.Message);
                    return false;
                }
                return true;
            }
            return false;
        }

        internal bool OpenTemplate(string fileName)
        {
            // With no name given, the user picks a file; cancelling the dialog returns false and
            // leaves the wizard unchanged.
            if (string.IsNullOrEmpty(fileName))
            {
                var dialog = GetOpenFileDialog();
                if (dialog.ShowDialog(Window) == DialogResult.OK)
                {
                    fileName = dialog.FileName;
                }
                else
                {
                    return false;
                }
            }

            suppressInitialObjectModification = true;
            var backupTemplate = GetSchemaExportTemplate(fileName);

            // Guid.Empty means the template names no provider, and such a template is accepted. A
            // template for another provider is rejected before any wizard state changes.
            if (backupTemplate.Provider != Guid.Empty && backupTemplate.Provider != Provider)
            {
                ServiceManager.Messages.ShowError(null, SR.SelectedFileInvalidFormat);
                return false;
            }

            // Errors from connection creation reach the caller as a MessageException from
            // GetConnectionSupport. They occur after the provider check but before any other field
            // changes.
            ConnectionSupport = GetConnectionSupport(fileName, backupTemplate);
            DatabaseName = backupTemplate.Database;
            // CheckFileName stays on if it was already on, and is switched on when the template's
            // folder or base name differs from the current one. Example: current folder C:\A and
            // template folder C:\B turn it on.
            CheckFileName = CheckFileName || outputDirectory != backupTemplate.OutputDirectory ||
                            base.fileName != backupTemplate.BaseFileName;
            outputDirectory = backupTemplate.OutputDirectory;
            base.fileName = backupTemplate.BaseFileName;
            AppendTimestamp = backupTemplate.AppendTimestamp;
            maxDays = backupTemplate.MaxDays;
            maxFilesCount = backupTemplate.MaxFilesCount;
            Compression = backupTemplate.CompressionInfo;

            // Every earlier selection is dropped. A template without an object list means a
            // whole-database export; otherwise its map replaces selectedObjects by reference.
            base.SelectedObjects.Clear();
            InitialObject = null;
            selectedObjects.Clear();
            if (backupTemplate.DatabaseObjects == null)
            {
                ExportAll = true;
            }
            else
            {
                selectedObjects = backupTemplate.DatabaseObjects;
                ExportAll = false;
            }

            // The mode is split into two flags: All sets both, Data sets only ExportData, and
            // Metadata sets only ExportStructure.
            ExportData = backupTemplate.Mode == SchemaExportMode.Data || backupTemplate.Mode == SchemaExportMode.All;
            ExportStructure = (backupTemplate.Mode == SchemaExportMode.Metadata) ||
                              (backupTemplate.Mode == SchemaExportMode.All);
            // The template's options are copied into the wizard's own option group, which is
            // cloned here if it does not exist yet.
            backupTemplate.Options.CopyTo(OptionGroup);
            dialogDirectory = Path.GetDirectoryName(fileName);
            // The template becomes the newest recent entry and its folder the next dialog folder.
            // It counts as saved, and ChangeSequence recomputes the page order for the new flags.
            customTemplates.AddItem(fileName);
            SaveCustomTemplates();
            userTemplateName = fileName;
            templateUnsaved = false;
            ChangeSequence();

            return true;
        }

        protected virtual IDataConnectionSupport GetConnectionSupport(string templateFileName,
            SchemaExportTemplate backupTemplate)
        {
            try
            {
                // Builds the connection from the template's stored connection string and name,
                // passing the template path and the window handle and connection cache options. An
                // ArgumentException becomes a MessageException that reports an invalid file
                // format.
                return DbForgeUtils.CreateConnection(Provider, Guid.Empty, templateFileName, null,
                    backupTemplate.ConnectionString, backupTemplate.ConnectionName,
                    ConnectionCreationOptions.UseWindowHandle | ConnectionCreationOptions.UseConnectionCache, false)
                    .ConnectionSupport;
            }
            catch (ArgumentException e)
            {
                throw new MessageException(SR.SelectedFileInvalidFormat, e);
            }
        }

        /// <summary>
        /// Saves the wizard template.
        /// </summary>
        protected override void SaveTemplate()
        {
            // Nothing is saved unless the connection and mode pages pass; each may show its own
            // warning.
            if (!IsPageValid("PageSchemaConnection") || !IsPageValid("PageSchemaMode"))
            {
                return;
            }
            var dialog = GetSaveFileDialog();

            // The dialog proposes the last template path, or the database name for a first save.
            if (!string.IsNullOrEmpty(userTemplateName))
            {
                dialog.FileName = userTemplateName;
            }
            else
            {
                dialog.FileName = DatabaseName;
            }
            if (dialog.ShowDialog(Window) == DialogResult.OK)
            {
                string userFileName = dialog.FileName;
                try
                {
                    // ValidatePath checks the name against the dialog's initial folder and,
                    // because the name is passed by ref, may rewrite it. Ok, IdenticalPath and
                    // RelativePath are accepted; any other result shows an invalid-name warning.
                    ValidatePathResult validatePath = FileUtils.ValidatePath(ref userFileName, dialog.InitialDirectory,
                        ValidatePathOptions.Relative, null);
                    if ((validatePath != ValidatePathResult.Ok) && (validatePath != ValidatePathResult.IdenticalPath) &&
                        (validatePath != ValidatePathResult.RelativePath))
                    {
                        ServiceManager.Messages.ShowWarning(Window, ErrorsRes.InvalidFileName);
                        return;
                    }
                }
                catch (ArgumentException ex)
                {
                    ServiceManager.Messages.ShowWarning(Window, ex.Message);
                    return;
                }

                // The template is written to the validated name, while the recent list stores the
                // dialog's name. TemplateSaved subscribers are notified after the registry has
                // been updated.
                SchemaExportTemplate backupTemplate = GetSchemaExportTemplate();

                SaveSchemaExportTemplate(backupTemplate, userFileName);
                customTemplates.AddItem(dialog.FileName);
                SaveCustomTemplates();
                OnTemplateSaved();
                dialogDirectory = Path.GetDirectoryName(dialog.FileName);
                // Later saves propose this path, and AfterWork no longer treats the template as
                // unsaved.
                userTemplateName = userFileName;
                templateUnsaved = false;
            }
        }

        private void SaveSchemaExportTemplate(SchemaExportTemplate schemaExportTemplate, string userFileName)
        {
            XmlTextWriter writer = null;
            try
            {
                // The file is written as indented UTF-8, and the finally block closes the writer
                // even when SaveToXml throws.
                writer = new XmlTextWriter(userFileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                schemaExportTemplate.SaveToXml(writer);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        private void OnTemplateSaved()
        {
            // Raised with empty arguments, and only after SaveTemplate has written the file.
            if (TemplateSaved != null)
            {
                TemplateSaved(this, new EventArgs());
            }
        }

        private SchemaExportTemplate GetSchemaExportTemplate()
        {
            SchemaExportTemplate schemaExportTemplate = new SchemaExportTemplate();
            // Passing false marks the contents as a saved template rather than an execution run.
            FillSchemaExportTemplate(schemaExportTemplate, false);
            return schemaExportTemplate;
        }

        private SaveFileDialog GetSaveFileDialog()
        {
            // The overwrite prompt is on while the existence checks are off, so new files and
            // folders can be named. The filter is the provider's project filter set in
            // InitSpecificConstants.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = dialogDirectory;
            dialog.AddExtension = true;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = false;
            dialog.OverwritePrompt = true;
            dialog.RestoreDirectory = true;
            dialog.Filter = saveDialogFilter;
            return dialog;
        }

        private SchemaExportTemplate GetSchemaExportTemplate(string fileName)
        {
            var backupTemplate = new SchemaExportTemplate();
            // The template starts with a clone of the current options before the file is read, so
            // loading does not touch the wizard's own group.
            backupTemplate.Options = (IOptionGroup)OptionGroup.Clone();

            backupTemplate.LoadFromFile(fileName);

            return backupTemplate;
        }

        /// <summary>
        /// Writes to the schemaExportTemplate the options data.
        /// </summary>
        /// <param name="schemaExportTemplate">Instance of the SchemaExportTemplate in which options are written.</param>
        /// <param name="forExecution">Pass true for execution, false for save template.</param>
        protected virtual void FillSchemaExportTemplate(SchemaExportTemplate schemaExportTemplate, bool forExecution)
        {
            // The engine's CalculateMode helper combines the two flags into one mode, and
            // OpenTemplate splits it back into both flags.
            schemaExportTemplate.Mode = SchemaExport.CalculateMode(exportStructure, exportData);
            schemaExportTemplate.ConnectionName = ConnectionName;
            // Both the display form of the connection string and the connection name are stored,
            // and GetConnectionSupport uses both to reconnect.
            schemaExportTemplate.ConnectionString = ConnectionSupport.DataConnection.DisplayConnectionString;
            schemaExportTemplate.Database = DatabaseName;
            schemaExportTemplate.AppendTimestamp = AppendTimestamp;
            // The template holds the wizard's option group itself, not a copy.
            schemaExportTemplate.Options = OptionGroup;
            // The object list is written only for selective exports; leaving it unset is what
            // OpenTemplate reads as export all.
            if (!ExportAll)
            {
                schemaExportTemplate.DatabaseObjects = selectedObjects;
            }
            schemaExportTemplate.OutputDirectory = outputDirectory;
            schemaExportTemplate.BaseFileName = fileName;
            // Retention limits are written only when names are timestamped.
            if (AppendTimestamp)
            {
                schemaExportTemplate.MaxFilesCount = maxFilesCount;
                schemaExportTemplate.MaxDays = maxDays;
            }

            // Compression is stored only where the feature is available. It is read through
            // Compression, which creates a default object if needed.
            if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
            {
                schemaExportTemplate.CompressionInfo = this.Compression;
            }
        }

        protected override void DoExecuteInternal()
        {
            // Clears the previous run's error so that the header, result text and open-result
            // checks reflect only this run.
            errorMessage = null;

            SchemaExportTemplate schemaExportTemplate = new SchemaExportTemplate();
            // Each run builds a fresh execution template from the current wizard state.
            FillSchemaExportTemplate(schemaExportTemplate, true);

            schemaExport.SchemaExportTemplate = schemaExportTemplate;
            schemaExport.ConnectionSupport = ConnectionSupport;
            // The engine reports each output file through UpdateLogFileName, which validates it on
            // the UI thread.
            schemaExport.SetOutputFileCallback(UpdateLogFileName);

            // Only modal wizards bring the output window forward here.
            if (IsModal)
            {
                ServiceManager.Output.Window.Activate();
            }

            // The output group opens before the handlers are attached, so the progress lines land
            // inside it.
            StartOutputGroup();
            // Clears the read-only attribute on the output file so the export can overwrite an
            // earlier script at that path.
            FileUtils.ClearReadOnlyAttribute(FullFileName);

            // Handlers are attached before Start, so events raised during the run reach them. In
            // Continue mode ignoreAll is preset, so non-fatal errors are ignored without a prompt.
            Subscribe(true);
            ignoreAll = (ErrorHandlingMode)schemaExportTemplate.Options.GetValue("ErrorHandlingMode") ==
                        ErrorHandlingMode.Continue;

            schemaExport.Start(false);
        }

        /// <summary>
        /// Handles the operation after the actual processing.
        /// </summary>
        /// <param name="success">Indicates if the wizard finished succesfully.</param>
        protected override void AfterWork(bool success)
        {
            // An unsaved template is offered for saving only when the run ends on the finish page,
            // and this happens before the base handling.
            if (templateUnsaved && (CurrentPageId == "PageFinish"))
            {
                SaveTemplate();
            }

            base.AfterWork(success);

            // A failed run stops here. A successful run either shows the output window, when the
            // result is not to be opened, or opens the result.
            if (!success)
            {
                return;
            }

            if (!OpenResultFile)
            {
                ServiceManager.Output.Window.Activate();
                return;
            }

            // If an editor already shows the result, it is only brought forward.
            alreadyOpenedDoc = FindDocument();

            if (alreadyOpenedDoc == null)
            {
                // A compressed result is shown by opening its folder, with the target path passed
                // along. Otherwise the engine's script path is made absolute and opened in a code
                // editor. A null compressionInfo counts as uncompressed.
                if (compressionInfo != null && compressionInfo.Compress)
                {
                    string filename = this.FullFileName;
                    var folder = GetOutputDirectory();
                    var files = new List<string>{ filename };
                    DbForgeUtils.ShellOpenDirectory(folder, files);
                }
                else
                {
                    var fileAbsPath = Path.GetFullPath(SchemaExport.FileName);
                    ServiceManager.UIShell.OpenEditor(fileAbsPath, "Code", Guid.Empty, null, null, null, true);
                }
            }
            else
            {
                alreadyOpenedDoc.Window.Activate();
            }
        }

        protected override string GetFinalHeaderText()
        {
            // An abort takes precedence. Otherwise success requires both no recorded message and
            // zero engine errors.
            if (Aborted)
            {
                return schemaExportAbortedText;
            }
            else
            {
                return string.IsNullOrEmpty(errorMessage) && (schemaExport.ErrorsCount == 0) ? schemaExportSucceededText : schemaExportFailedText;
            }
        }

        protected override string GetFinalResultText()
        {
            StringBuilder sb = new StringBuilder();
            // The recorded message is left out after an abort. The counts of errors, warnings and
            // processed objects follow, each on its own line.
            if (!Aborted && !string.IsNullOrEmpty(errorMessage))
            {
                sb.AppendLine(errorMessage);
            }
            sb.AppendFormat(CultureInfo.CurrentCulture, DbStringsRes.FinishPage_MessageErrorsOccured,
                schemaExport.ErrorsCount);
            sb.AppendLine().AppendFormat(CultureInfo.CurrentCulture, DbStringsRes.FinishPage_MessageWarningsOccured,
                schemaExport.WarningsCount);
            sb.AppendLine().AppendFormat(CultureInfo.CurrentCulture, ProviderSR.TotalObjectsCount,
                schemaExport.TotalProcessedObjects);

            return sb.ToString();
        }

        internal void SaveSessionSettings()
        {
            // Uses the same Session Manager key and value name as LoadSessionSettings, and creates
            // the key if it is missing.
            const string sessionKeyName = "Session Manager\\";

            string shellKey = ServiceManager.Shell.GetRegistryRoot(RegistryHive.CurrentUser) + sessionKeyName;

            var sessionKey = Registry.CurrentUser.CreateSubKey(shellKey);

            if (sessionKey != null)
            {
                sessionKey.SetValue("AppendTimestamp", AppendTimestamp);
                sessionKey.Close();
            }
        }

        private void LoadSessionSettings()
        {
            const string sessionKeyName = "Session Manager\\";

            string shellKey = ServiceManager.Shell.GetRegistryRoot(RegistryHive.CurrentUser) + sessionKeyName;

            var sessionKey = Registry.CurrentUser.OpenSubKey(shellKey);

            if (sessionKey != null)
            {
                try
                {
                    // A missing value defaults to true. A value that cannot be read as a boolean
                    // leaves the current setting unchanged.
                    AppendTimestamp = Convert.ToBoolean(sessionKey.GetValue("AppendTimestamp", true));
                }
                catch (FormatException)
                {
                }
                sessionKey.Close();
            }
        }

        protected virtual void StartOutputGroup()
        {
            // The format arguments are the database name and the full output path.
            // SchemaExport_Done later closes the group through EndOutputGroup.
            ServiceManager.Output.SetScroll("General", true);
            ServiceManager.Output.StartGroup("General",
                string.Format(schemaExportBeginHeader, DatabaseName, this.FullFileName), true);
        }

        protected virtual void EndOutputGroup(IOutputService outputService)
        {
            // Only the database name is passed to the closing header.
            outputService.EndGroup("General", string.Format(schemaExportEndHeader, DatabaseName), false);
        }

        private OpenFileDialog GetOpenFileDialog()
        {
            var dialog = new OpenFileDialog();

            // The file must exist, only one can be picked, and the filter is the same as the save
            // dialog's.
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.InitialDirectory = dialogDirectory;
            dialog.Multiselect = false;
            dialog.Filter = this.saveDialogFilter;
            dialog.FilterIndex = 0;

            return dialog;
        }

        protected void Subscribe(bool subscribe)
        {
            if (schemaExport != null)
            {
                // Attaching is paired with detaching in SchemaExport_Done and Dispose; calling
                // with true twice without a detach would attach every handler twice. With no
                // engine set, neither branch runs.
                if (subscribe)
                {
                    this.schemaExport.Progress += SchemaExport_Progress;
                    this.schemaExport.Error += SchemaExport_Error;
                    this.schemaExport.Done += SchemaExport_Done;
                    this.schemaExport.Failed += SchemaExport_Failed;
                    this.schemaExport.Completed += SchemaExport_Completed;
                    this.schemaExport.Canceled += SchemaExport_Canceled;
                }
                else
                {
                    this.schemaExport.Error -= SchemaExport_Error;
                    this.schemaExport.Progress -= SchemaExport_Progress;
                    this.schemaExport.Done -= SchemaExport_Done;
                    this.schemaExport.Failed -= SchemaExport_Failed;
                    this.schemaExport.Completed -= SchemaExport_Completed;
                    this.schemaExport.Canceled -= SchemaExport_Canceled;
                }
            }
        }

        /// <summary>
        /// Last progress text sent to the wizard, so that a repeated identical text raises no new
        /// progress event.
        /// </summary>
        private string oldMessage = string.Empty;

        void SchemaExport_Progress(object sender, SchemaExportProgressEventArgs e)
        {
            var outputService = ServiceManager.Output;

            string message = string.Empty;
            // Object-level events print the localized object type and the object name. Data events
            // print the table name and the row position to the General pane.
            if (e.GroupName == "OnProgressOutputDbObject")
            {
                var description = DbForgeUtils.GetStringResourceByType(e.SubGroupName, false);
                message = string.Format(SR.ExportObject, description, e.ObjectName);
                outputService.OutputString("General", message, false);
            }
            if (e.GroupName == "OnProgressOutputData")
            {
                message = string.Format(SR.ExportedData, e.ObjectName, e.IndexFrom);
                outputService.OutputString("General", message, false);
            }

            string progressText = null;

            // GenerateProgress fills progressText from the event and the exporting text. Example:
            // two events with the same text raise one OnProgress, and a third with new text raises
            // another.
            SchemaExport.GenerateProgress(e, ref progressText, schemaExportExportingSchemaText,
                CultureInfo.CurrentCulture, null);

            if (!string.Equals(oldMessage, progressText))
            {
                OnProgress(new WizardProgressEventArgs(e.GlobalProgress, progressText, e.LocalProgress, string.Empty));
                oldMessage = progressText;
            }
        }

        private void LocalizeGroups()
        {
            // Several keys share one text. The partition column, subpartition column, template and
            // partition keys all map to the partition info wording, and both index organization
            // keys map to one text.
            localizedGroups = new Hashtable();
            localizedGroups["ViewOptions"] = GlossaryRes.ViewOptions;
            localizedGroups["Comment"] = GlossaryRes.Comments;
            localizedGroups["IndexOrganizationInfo"] = GlossaryRes.IndexOrganizationInfo;
            localizedGroups["IndexOrganizationStorage"] = GlossaryRes.IndexOrganizationInfo;
            localizedGroups["PartitionInfo"] = GlossaryRes.PartitionInfo;
            localizedGroups["PartitionColumn"] = GlossaryRes.PartitionInfo;
            localizedGroups["SubPartitionColumn"] = GlossaryRes.PartitionInfo;
            localizedGroups["Template"] = GlossaryRes.PartitionInfo;
            localizedGroups["Partition"] = GlossaryRes.PartitionInfo;
        }

        private bool CheckCompressionOptions()
        {
            // Without the compression feature, the check always passes.
            if (!ServiceManager.Features.IsAvailable("SchemaExportCompression"))
            {
                return true;
            }

            // An encryption setting other than None requires a password, but only when compression
            // is on.
            if (Compression.Compress && Compression.Encryption != EncryptionAlgorithm.None &&
                string.IsNullOrEmpty(Compression.Password))
            {
                ServiceManager.Messages.ShowError(Window, SR.ErrorPassword);
                return false;
            }
            return true;
        }

        private void HandleOperationFinished(WizardExecutionDoneEventArgs e)
        {
            // Error is set for a recorded message, engine errors or an abort, and Warnings is
            // added for any warnings, so both flags can be present before OnExecutionDone runs.
            if (!string.IsNullOrEmpty(errorMessage) || (schemaExport.ErrorsCount > 0) || Aborted)
            {
                wizardResult.State |= WizardResultState.Error;
            }

            if (schemaExport != null && schemaExport.WarningsCount > 0)
            {
                wizardResult.State |= WizardResultState.Warnings;
            }
            
            OnExecutionDone(e);
        }

        private void SchemaExport_Error(object sender, SchemaExportErrorEventArgs e)
        {
            // Every error reaching this handler is logged to the General pane before its handling
            // is decided.
            ServiceManager.Output.OutputString("General",
                SchemaExport.FormatErrorMessage(e, true), true);
            // In Abort mode the engine has already marked the error Cancel; its message is
            // recorded so the finish page and the output window report a failure, and no prompt is
            // shown.
            if ((ErrorHandlingMode)((SchemaExport)sender).SchemaExportTemplate.Options.GetValue("ErrorHandlingMode") == ErrorHandlingMode.Abort)
            {
                errorMessage = e.Exception.Message;
                return;
            }

            // Outside Abort mode, a fatal connection error stops the run with a message box,
            // whatever the value of ignoreAll.
            if (ConnectionSupport.IsFatalError(e.Exception))
            {
                errorMessage = e.Exception.Message;
                ServiceManager.Messages.ShowError(Window, e.Exception.Message);
                e.DialogResult = ErrorAction.Cancel;
                return;
            }
            // If the engine has already set Ignore on the event, ignoreAll is switched on as well.
            ignoreAll = ignoreAll || (e.DialogResult == ErrorAction.Ignore);
            // Skip mode and an earlier Ignore all both end here: the error is answered with Ignore
            // and the user is not asked again, so ignoreAll stays set for the rest of the run.
            if (ignoreAll)
            {
                e.DialogResult = ErrorAction.Ignore;
                return;
            }

            // Retry is offered only when it is allowed and the failing step is not reading table
            // data.
            e.DialogResult = AskQuestion(e.Exception.Message, null, SchemaExport.FormatErrorMessage(e, false),
                ignoreAll /*allowIgnoreAll*/, !(e.Operation == "OperationDataBackupReadData") && allowRetry);
            if (e.DialogResult == ErrorAction.Cancel)
            {
                // Cancel keeps the message, so the run ends as failed.
                errorMessage = e.Exception.Message;
                return;
            }

            // Choosing Ignore all in the prompt ignores every later error without asking, the same
            // as the Skip error handling mode; Yes (Ignore) ignores this error only.
            if (e.DialogResult == ErrorAction.IgnoreAll)
            {
                ignoreAll = true;
            }
        }

        private void SchemaExport_Canceled(object sender, AsyncOperationEventArgs e)
        {
            // Cancellation and completion finish the same way, with no exception in the done
            // arguments.
            this.HandleOperationFinished(new WizardExecutionDoneEventArgs());
        }

        private void SchemaExport_Completed(object sender, AsyncOperationEventArgs e)
        {
            this.HandleOperationFinished(new WizardExecutionDoneEventArgs());
        }

        private void SchemaExport_Failed(object sender, AsyncExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                Exception ex = e.Exception;
                // Engine wrappers are peeled off to reach the underlying cause. That cause is
                // reported through the global handler unless the error report service treats it as
                // a message exception.
                while (ex is SchemaExportException)
                {
                    ex = ex.InnerException;
                }

                var svc = ServiceManager.TryGetService<IErrorReportService>();
                if ((svc != null) && (!svc.IsMessageException(sender, ex)))
                {
                    ServiceManager.HandleException(sender, ex);
                }
            
                // A message recorded earlier, for example by SchemaExport_Error, is kept; only an
                // empty one is filled with the outer exception's message.
                if (string.IsNullOrEmpty(this.errorMessage))
                {
                    this.errorMessage = e.Exception.Message;
                }
            }

            // Unlike the cancel and complete paths, the exception is passed in the done arguments.
            this.HandleOperationFinished(new WizardExecutionDoneEventArgs(e.Exception, false));
        }

        private void SchemaExport_Done(object sender, AsyncOperationEventArgs e)
        {
            // Handlers are detached first, so no later engine event reaches the wizard after
            // completion.
            Subscribe(false);

            var outputService = ServiceManager.TryGetService<IOutputService>();
            // Without an output service, the summary and the group close are skipped.
            if (outputService == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(optionGroupName))
            {
                optionGroupName = null;
            }

            // A failure line comes before the totals of processed objects and rows, and then the
            // output group is closed.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var failureLine = string.Format("{0}{1}: {2}", Environment.NewLine,
                    SR.BackupFinishPage_BackupFailMsg, errorMessage);
                outputService.OutputString("General", failureLine, false);
            }

            SchemaExport schemaExport = (SchemaExport)sender;
            outputService.OutputString("General",
                string.Format(SR.DatabaseBackupResults, schemaExport.TotalProcessedObjects,
                    schemaExport.TotalProcessedRows), false);

            EndOutputGroup(outputService);
        }

        protected void UpdateLogFileName(string fileName)
        {
            // The action runs synchronously on the UI thread through SyncInvoke. A name that
            // ValidateFile rejects raises a MessageException naming the file, thrown inside the
            // invoked action.
            ServiceManager.SyncInvoke.Invoke(new Action(() =>
            {
                if (!ValidateFile(ref fileName, false))
                {
                    throw new MessageException(string.Format(DbErrorsRes.FileAlreadyExistsMsg, fileName));
                }
            }), null);
        }
    }
}
