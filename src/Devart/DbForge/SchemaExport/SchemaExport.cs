/*
 * Exports a database's schema, its table data, or both as a SQL script, using three stages that
 * hand buffers to each other. A producer operation (schemaReceiver) runs RunSchemaExport. It
 * gathers DDL from either a DDL generator or a comparison service, reads table rows, and packs
 * everything as SchemaExportReaderItem records into item buffers. ProcessRecord consumes those
 * records and turns them into script text inside a CharList, mostly through the script builder.
 * Full CharLists go to a SchemaFileWriteOperation, which writes a file (compressed or not) or a
 * custom TextWriter. The stages share buffer-size estimates, progress counters, the table and
 * trigger lists built while describing objects, and the first failure, which OnFinish rethrows;
 * errors are counted, logged and answered through the Error event, and after a successful run old
 * timestamped outputs are pruned.
 */
namespace Devart.DbForge.SchemaExport {
    using Devart.Common;
    using Devart.DbForge.Compare;
    using Devart.DbForge.Data;
    using Devart.DbForge.DbObjectControllers;
    using Devart.DbForge.DbObjects;
    using Devart.DbForge.Interfaces;
    using Devart.DbForge.Resources;
    using Devart.DbForge.Utils;
    using Devart.Shell;
    using Devart.Shell.Common;
    using Devart.Shell.Common.AsyncOperation;
    using Devart.Shell.Common.Options;
    using Devart.Shell.Common.Utils;
    using CallbackWriters;
    using SchemaFileExport;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using Wintellect.PowerCollections;
    using DbColumn = Devart.DbForge.DbObjects.DbColumn;

    /// <summary>
    /// Provider subclasses plug in through the virtual and abstract members: row size estimation,
    /// column filtering, value retrieval, commit handling and factories resolved from the
    /// provider's container.
    /// </summary>
    public abstract class SchemaExport : BufferAsyncOperation<SchemaExportReaderItem>, IDisposable {
        /// <summary>
        /// Only BuildType.Debug changes behaviour: StartedAsync records a start time and OnFinish
        /// prints the elapsed seconds to the console or the General output pane.
        /// </summary>
        private BuildType buildType = BuildType.Release;

        /// <summary>
        /// Subscribes the writer's failure handler and this operation's own progress and completion
        /// handlers once per instance. The IDE type and build type are read from the shell here,
        /// and every later console check and timing check uses these stored values.
        /// </summary>
        protected SchemaExport(Guid providerId) {
            this.providerId = providerId;
            this.currentBufferSize = 0;
            this.writer = new SchemaFileWriteOperation();
            this.writer.Failed += new EventHandler<AsyncExceptionEventArgs>(this.writer_Failed);
            this.Progress += new EventHandler<SchemaExportProgressEventArgs>(this.schemaExport_Progress);
            this.Done += new EventHandler<AsyncOperationEventArgs>(this.schemaExport_Done);

            ideType = ServiceManager.Shell.IdeType;
            buildType = ServiceManager.Shell.ProductInfo.BuildType;
        }

        public IDataConnectionSupport ConnectionSupport {
            get { return this.connectionSupport; }
            set { this.connectionSupport = value; }
        }

        /// <summary>
        /// A count of characters, not bytes. CheckOutputBuffer hands the CharList to the writer
        /// once it holds more than 8,388,608 characters.
        /// </summary>
        public const int MaxOutputBufferSize = 1024 * 1024 * 8;

        public string FileName {
            get { return this.outputFileName; }
        }

        private IDataConnectionSupport connectionSupport;
        private IDbCommandExtension command;
        private string outputFileName;
        private SchemaExportTemplate schemaExportTemplate;
        private Guid providerId;
        private IScriptBuilder scriptBuilderOutput;
        private ISchemaObjectNameConverter nameConverter;
        private SchemaFileWriteOperation writer;
        /// <summary>
        /// Holds the first failure from either the producer or the writer, or the size-limit
        /// message set by CheckOutputBuffer. Later failures never overwrite it, and OnFinish
        /// rethrows it wrapped in SchemaExportException.
        /// </summary>
        private Exception exceptionCaughtDuringWriter;
        private LogFile logFile;
        private IdeType ideType;
        /// <summary>
        /// Created once and reused for every table; PrepareDmlParameters updates it before each
        /// insert block.
        /// </summary>
        private DmlParameters currentDmlParameters;
        private IList<DmlColumnInfo> currentDmlColumnInfos;
        private long startTiming;
        /// <summary>
        /// Invoked by StartedAsync with the generated output path, and only when no custom
        /// TextWriter was supplied.
        /// </summary>
        private Action<string> outputFileCallback;

        public SchemaExportTemplate SchemaExportTemplate {
            get { return this.schemaExportTemplate; }
            set { this.schemaExportTemplate = value; }
        }

        private int errorsCount;
        public int ErrorsCount {
            get { return this.errorsCount; }
        }

        /// <summary>
        /// A TextWriter set here makes StartedAsync skip file naming, the output-file callback and
        /// compression; output then goes to that writer.
        /// </summary>
        public TextWriter CustomTextWriter {
            get { return this.writer.GetWriter(); }
            set { this.writer.SetWriter(value); }
        }

        private int warningsCount = 0;
        public int WarningsCount {
            get { return this.warningsCount; }
        }

        /// <summary>
        /// Returns Encoding.Default only when the connection's Encoding property is that very
        /// instance. Any other value, including null, gives UTF-8.
        /// </summary>
        public Encoding FileEncoding {
            get {
                if (((Encoding)this.ConnectionSupport.GetProperty("Encoding")) == Encoding.Default)
                    return Encoding.Default;
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Resolved lazily from the provider's container and then cached; it validates table and
        /// column names for the generated DML and SELECT text.
        /// </summary>
        protected virtual ISchemaObjectNameConverter NameConverter {
            get {
                if (this.nameConverter == null) {
                    this.nameConverter = ServiceManager.GetContainer(this.providerId).Resolve<ISchemaObjectNameConverter>();
                }
                return this.nameConverter;
            }
        }

        /// <summary>
        /// An override returning false sets the script builder's ExternalTransactionHandling to
        /// true, because the getter below inverts this value.
        /// </summary>
        protected virtual bool ScriptBuilderControlsTransaction {
            get { return true; }
        }

        /// <summary>
        /// Built on first use from the template options, so SchemaExportTemplate must be set before
        /// any record is processed. DirectWrite is on, and its Output is replaced by a new
        /// CharListWriter every time CheckOutputBuffer swaps buffers.
        /// </summary>
        protected IScriptBuilder ScriptBuilderOutput {
            get {
                if (this.scriptBuilderOutput == null) {
                    this.scriptBuilderOutput = this.CreateScriptBuilder();
                    this.scriptBuilderOutput.DirectWrite = true;
                    this.scriptBuilderOutput.Options = this.schemaExportTemplate.Options;
                    this.scriptBuilderOutput.ExternalTransactionHandling = !this.ScriptBuilderControlsTransaction;
                }
                return this.scriptBuilderOutput;
            }
        }

        protected DmlParameters CurrentDmlParameters {
            get {
                if (this.currentDmlParameters == null) {
                    this.currentDmlParameters = this.CreateDmlParameters();
                }
                return this.currentDmlParameters;
            }
        }

        /// <summary>
        /// Refilled per table by PrepareDmlColumnInfos and passed, together with
        /// CurrentDmlParameters, to BeginDmlForObject.
        /// </summary>
        protected IList<DmlColumnInfo> CurrentDmlColumnInfos {
            get {
                if (this.currentDmlColumnInfos == null) {
                    this.currentDmlColumnInfos = new List<DmlColumnInfo>();
                }
                return this.currentDmlColumnInfos;
            }
        }

        public event EventHandler<SchemaExportErrorEventArgs> Error;

        /// <summary>
        /// The per-row estimate that SchemaExportReader adds to currentBufferSize for every row it
        /// reads. A larger value makes row buffers reach the 5 MB estimate sooner and get handed
        /// over in smaller pieces.
        /// </summary>
        protected abstract long AnalyzeRowSize(IList<IDbColumn> supportedColumns);

        /// <summary>
        /// Picks one of four resource formats. The object-specific text is used only when exactly
        /// one object is attached; zero or several objects fall back to the generic text. Each has
        /// a dialog variant and an output-line variant.
        /// </summary>
        public static string FormatErrorMessage(SchemaExportErrorEventArgs e, bool forOutput) {
            IDbObject singleDbObject = (e.DbObjects != null && e.DbObjects.Length == 1 ? e.DbObjects[0] : null);
            if (singleDbObject != null) {
                if (!forOutput)
                    return string.Format(CultureInfo.CurrentCulture, SR.ImportObjectError, new object[] { singleDbObject.Name, e.Exception.Message });
                else
                    return string.Format(CultureInfo.CurrentCulture, SR.ImportObjectErrorLine, new object[] { singleDbObject.Name, e.Exception.Message });
            }
            else if (!forOutput) {
                return string.Format(CultureInfo.CurrentCulture, DbErrorsRes.AskIgnoreError, new object[] { e.Exception.Message });
            }
            else {
                return string.Format(CultureInfo.CurrentCulture, DbErrorsRes.AskIgnoreErrorLine, new object[] { e.Exception.Message });
            }
        }

        /// <summary>
        /// Three modes. With extensionOnly, the extension of originalText is replaced ("a.sql" with
        /// compressed set becomes "a.zip"). With appendTime, the result is a space, the current
        /// time as "yyyyMMdd HHmm", then the extension. Otherwise only ".sql" or ".zip" is
        /// returned. originalText is read only in the first mode.
        /// </summary>
        public static string GenerateExtension(bool extensionOnly, bool compressed, bool appendTime, string originalText) {
            string compressedExtension = compressed ? ".zip" : ".sql";
            if (extensionOnly)
                return Path.ChangeExtension(originalText, compressedExtension);
            if (appendTime)
                return " " + DateTime.Now.ToString("yyyyMMdd' 'HHmm", CultureInfo.InvariantCulture) + compressedExtension;
            return compressedExtension;
        }

        /// <summary>
        /// Maps the two flags to a mode: both true gives All, structure only gives Metadata, data
        /// only gives Data. Both false is rejected rather than mapped to an empty export.
        /// </summary>
        public static SchemaExportMode CalculateMode(bool exportStructure, bool exportData) {
            if (exportStructure && exportData)
                return SchemaExportMode.All;
            if (exportStructure)
                return SchemaExportMode.Metadata;
            if (exportData)
                return SchemaExportMode.Data;
            throw new ArgumentException("Both parameters cannot be false");
        }

        /// <summary>
        /// Assigns progressMessage only when one branch matches, so an event matching none leaves
        /// the caller's previous text in place. Row-data events show the current operation plus
        /// counts, for example " (1,500 / 10,000)" when a total is known and " (1,500)" when
        /// IndexTo is 0. Other events are tested in order: owner-only schema progress, per-object
        /// DDL, a named metadata group, then completion at 100 percent.
        /// </summary>
        public static void GenerateProgress(SchemaExportProgressEventArgs e, ref string progressMessage, string exportingSchemaText,
            IFormatProvider progressFormat, IdeType? ideType = null) {
            if (e.GroupName != "TableData" && e.GroupName != "OnProgressOutputData") {
                string exportingText = SR.Exporting;
                // An explicit ideType argument takes precedence over the shell's current IDE type,
                // which is useful when the caller already knows it.
                if ((ideType.HasValue ? ideType.Value : ServiceManager.Shell.IdeType) == IdeType.Console)
                    exportingText = SR.ExportingConsole;

                if (!string.IsNullOrEmpty(e.OwnerName) && string.IsNullOrEmpty(e.ObjectName) && string.IsNullOrEmpty(e.SubGroupName)) {
                    progressMessage = string.Format(progressFormat, exportingSchemaText, new object[] { e.OwnerName });
                    return;
                }
                if (e.GroupName == "OnProgressOutputDbObject" && !string.IsNullOrEmpty(e.ObjectName)) {
                    progressMessage = string.Format(progressFormat, exportingText, new object[] { SR.ExportingGenerateDdl, e.ObjectName, e.GlobalProgress });
                    return;
                }
                if (!string.IsNullOrEmpty(e.GroupName)) {
                    progressMessage = string.Format(progressFormat, exportingText,
                        new object[] { SR.ExportingGetMetadata, DbForgeUtils.GetStringResourceByType(e.GroupName, true), e.GlobalProgress });
                    return;
                }
                if (e.GlobalProgress == 100) {
                    progressMessage = string.Format(progressFormat, exportingText, new object[] { SR.DoneText, string.Empty, e.GlobalProgress });
                    return;
                }
            }
            else {
                progressMessage = string.Format(progressFormat, SR.BackupProgressPage_lbCurrentOperation, new object[] { e.ObjectName });
                progressMessage = progressMessage + (e.IndexTo > 0
                    ? string.Format(progressFormat, " ({0} / {1})", new object[] { e.IndexFrom.ToString("N0", progressFormat), e.IndexTo.ToString("N0", progressFormat) })
                    : string.Format(progressFormat, " ({0})", new object[] { e.IndexFrom.ToString("N0", progressFormat) }));
            }
        }

        /// <summary>
        /// Skips system collections and four object types regardless of selection.
        /// SchemaExportGroup calls this with a null item, so for that caller only the type check
        /// applies.
        /// </summary>
        public bool SkipCollectionItem(string objectType, IDbObjectCollection item) {
            bool result = false;

            if (item != null && item.IsSystem)
                result = true;
            else if (objectType == "Udf" || objectType == "SymmetricKey" || objectType == "AsymmetricKey" || objectType == "Certificate")
                result = true;

            return result;
        }

        /// <summary>
        /// DescribeObjects calls this for each object of a fully described group, walking backward
        /// through the list; returning true removes the object from the export.
        /// </summary>
        public virtual bool SkipChildrenItem(string objectType, IDbObject item) {
            return false;
        }

        protected ErrorAction OnError(SchemaExportErrorEventArgs e) {
            return OnError(e, false);
        }

        /// <summary>
        /// On the main thread the handler runs directly. From a worker thread it is marshalled
        /// synchronously through Target.Invoke, so the caller gets the UI's answer. If marshalling
        /// itself throws, the exception is traced and the preset DialogResult of the event args is
        /// returned.
        /// </summary>
        private ErrorAction OnError(SchemaExportErrorEventArgs e, bool fatal) {
            if (inMainThread)
                return OnErrorEventArgs(e, fatal);
            try {
                return (ErrorAction)Target.Invoke(new ErrorHandlerDelegate(OnErrorEventArgs), new object[] { e, fatal });
            }
            catch (Exception ex) {
                Tracer.WriteException(ex);
                return e.DialogResult;
            }
        }

        /// <summary>
        /// The log must be open before CheckDataExportObjectTypes runs, because its warning is
        /// written to the log; an exception from starting the log propagates out of OnStart.
        /// </summary>
        protected override void OnStart(CancelEventArgs e) {
            base.OnStart(e);

            warningsCount = 0;
            InitializeLogFile();
            CheckDataExportObjectTypes();
        }

        internal Action<string> GetOutputFileCallback() {
            return this.outputFileCallback;
        }

        internal void SetOutputFileCallback(Action<string> value) {
            this.outputFileCallback = value;
        }

        private delegate ErrorAction ErrorHandlerDelegate(SchemaExportErrorEventArgs e, bool fatal);

        /// <summary>
        /// Every error is counted and, when logging is on, written to the log, whether or not it is
        /// fatal. A fatal error returns Cancel without consulting the Error handlers.
        /// </summary>
        private ErrorAction OnErrorEventArgs(SchemaExportErrorEventArgs e, bool fatal) {
            ++errorsCount;

            if ((bool)this.SchemaExportTemplate.Options.GetValue("WriteLog")) {
                logFile.Write(Environment.NewLine);
                logFile.WriteError(e.Exception.Message);
            }

            if (fatal)
                return ErrorAction.Cancel;

            // In Abort mode the preset result is overwritten with Cancel before the handlers run,
            // and the handlers may still change it.
            if ((ErrorHandlingMode)this.SchemaExportTemplate.Options.GetValue("ErrorHandlingMode") == ErrorHandlingMode.Abort)
                e.DialogResult = ErrorAction.Cancel;

            if (Error != null) {
                Error(this, e);
                return e.DialogResult;
            }

            return e.DialogResult;
        }

        /// <summary>
        /// Does nothing when WriteLog is off, so logFile stays null and every later log write is
        /// guarded by that null check or by the same option.
        /// </summary>
        private void InitializeLogFile() {
            IOptionGroup options = this.SchemaExportTemplate.Options;
            if (!(bool)options.GetValue("WriteLog"))
                return;

            string logFileName = (string)options.GetValue("LogFileName");
            // A relative log file name is resolved against the output file's directory.
            // The wizard's run names its output only after this, so the template's output folder is used.
            logFileName = FileUtils.EvaluateAbsolutePath(string.IsNullOrEmpty(this.outputFileName) ? this.SchemaExportTemplate.OutputDirectoryExpanded : Path.GetDirectoryName(this.outputFileName), logFileName);
            // If Start throws, the field is cleared before rethrowing, so schemaExport_Done and
            // Dispose find no half-opened log.
            this.logFile = new LogFile(logFileName, Encoding.UTF8);
            try {
                this.logFile.Start();
            }
            catch {
                this.logFile = null;
                throw;
            }

            IShell shell = ServiceManager.TryGetService<IShell>();
            if (shell != null)
                this.logFile.WriteLine(string.Format(CultureInfo.CurrentCulture, StringsRes.Log_AppNameFormat, new object[] { shell.ApplicationName }));
        }

        /// <summary>
        /// Called only from schemaExport_Done after a non-null check on logFile; it appends the
        /// final error and warning counts.
        /// </summary>
        private void WriteLogSummary() {
            if (!(bool)this.SchemaExportTemplate.Options.GetValue("WriteLog"))
                return;

            this.logFile.WriteLine(string.Empty);
            this.logFile.WriteLine(string.Format(CultureInfo.CurrentCulture, SR.Log_ErrorCountFormat, new object[] { this.errorsCount }));
            this.logFile.WriteLine(string.Format(CultureInfo.CurrentCulture, SR.Log_WarningCountFormat, new object[] { this.warningsCount }));
        }

        /// <summary>
        /// Each warning is counted even when logging is off. The log write is marshalled through
        /// Target.Invoke, and the text is also shown on the console in console mode or in the
        /// General output pane otherwise.
        /// </summary>
        private void LogWarning(string warningText) {
            warningsCount++;

            if ((bool)this.SchemaExportTemplate.Options.GetValue("WriteLog")) {
                Target.Invoke(new MethodInvoker(delegate {
                    this.logFile.WriteLine(string.Empty);
                    this.logFile.WriteLine(warningText);
                }), null);
            }

            if (ideType == IdeType.Console) {
                Console.WriteLine(warningText);
                return;
            }

            var outputService = ServiceManager.TryGetService<IOutputService>();
            if (outputService != null)
                outputService.OutputString("General", warningText, false);
        }

        /// <summary>
        /// Opens the connection, logs a connection string without passwords, and clears the state
        /// left by an earlier run. It runs in StartedAsync before the producer starts, and the
        /// producer reads the counters and collections reset here.
        /// </summary>
        protected virtual void InitializeSchemaExport() {
            this.connectionSupport.Open();
            if (this.logFile != null) {
                // When there is no DataConnection, the raw connection string is logged only after
                // RemovePassword strips its credentials.
                string connectionString = this.ConnectionSupport.DataConnection == null
                    ? RemovePassword(this.ConnectionSupport.ConnectionString)
                    : this.ConnectionSupport.DataConnection.DisplayConnectionString;
                this.logFile.WriteLine(string.Format(CultureInfo.CurrentCulture, DbStringsRes.Log_ConnectionString, new object[] { connectionString }));
            }

            this.subTaskType = SubTaskTypes.None;
            this.errorsCount = 0;
            this.progressPercent = 0;
            this.tableCounter = 0;
            this.currentTableProcessedRows = 0;
            this.currentTableTotalRows = 0;
            this.beforePostDDLStatements = null;
            this.foundNotFoundDbObjectNames = null;

            IOptionGroup options = this.schemaExportTemplate.Options;
            // Set to 0 when InsertCommit is unsupported or off, which disables commit blocks in
            // SchemaExportReader; otherwise it holds the number of rows per block.
            this.PlaceCommitAfterOption = options.IsOptionSupported("InsertCommit") && (bool)options.GetValue("InsertCommit")
                ? (int)options.GetValue("InsertCommitAfter") : 0;

            this.triggerOwnerTables = null;
            this.tablesToExportData = null;
            this.objectsToCreateSecondCall = this.objectsToExcludeSecondCall = null;
            this.currentSchemaWriter = null;
            this.DmlGeneratorReader.Options = this.schemaExportTemplate.Options;

            // The comparison path forces these options for a script that is part of a larger
            // export and returns without creating a DDL generator. The DdlGenerator property
            // throws in this mode, so the two paths never mix.
            if (IsComparisonServiceUsed) {
                ComparisonOptions.SetValue("IsPartOfScript", true);
                ComparisonOptions.SetValue("DisableDependencyAnalysis", false);
                ComparisonOptions.SetValue("ExcludeDependencies", false);
                ComparisonOptions.SetValue("CompareSystemObjects", false);
                ComparisonOptions.SetValue("ExecuteAsSingleTransaction", false);
                ComparisonOptions.SetValue("IncludeFilesAndFilegroups", true);
                return;
            }
            InitializeDdlGenerator();
        }

        /// <summary>
        /// Parses the string as generic key/value pairs and drops the Password and Pwd keys; the
        /// builder's keys ignore case. A string the builder cannot parse yields an empty string, so
        /// nothing unparsed gets logged.
        /// </summary>
        internal static string RemovePassword(string connectionString) {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            try {
                DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
                connectionStringBuilder.ConnectionString = connectionString;
                connectionStringBuilder.Remove("Password");
                connectionStringBuilder.Remove("Pwd");
                return connectionStringBuilder.ConnectionString;
            }
            catch (ArgumentException) {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs on the consuming side when a NewTableDataInfo record arrives. It filters the
        /// columns with the same rule the producer used to build its SELECT, so every row's value
        /// array lines up with currentSupportedColumns.
        /// </summary>
        protected virtual void PrepareForTable(SchemaExportReaderItem record) {
            this.currentSupportedColumns = new List<IDbColumn>();
            for (int i = 0; i < record.Table.Columns.Count; i++) {
                if (this.IncludeColumnInSchemaExportTableData(record.Table.Columns[i]))
                    this.currentSupportedColumns.Add(record.Table.Columns[i]);
            }

            this.columnsStatisticOffsets = new int[this.currentSupportedColumns.Count];
            // Maps each supported column to a statistic entry shared by type name. For example,
            // columns int, varchar, int create the entries [int, varchar] with offsets [0, 1, 0],
            // and StatisticCollect then adds 2 to int and 1 to varchar for each row.
            for (int colIndex = 0; colIndex < this.currentSupportedColumns.Count; colIndex++) {
                int index = Algorithms.FindFirstIndexWhere<StatisticEntry>(this.statistic,
                    delegate (StatisticEntry entry) { return entry.TypeName == this.currentSupportedColumns[colIndex].DataType.Name; });
                if (index < 0) {
                    index = this.statistic.Count;
                    this.statistic.Add(new StatisticEntry(this.currentSupportedColumns[colIndex].DataType.Name, 0));
                }
                this.columnsStatisticOffsets[colIndex] = index;
            }

            this.PrepareDmlParameters(record.Table, this.currentSupportedColumns);
            this.PrepareDmlColumnInfos(this.currentSupportedColumns);
            // Opens the insert block for this table. Data records feed it through ProcessDmlValues
            // until EndOfTableData calls EndDmlForObject.
            this.ScriptBuilderOutput.BeginDmlForObject(DmlType.Insert, this.CurrentDmlParameters, this.CurrentDmlColumnInfos, record.Table);
        }

        /// <summary>
        /// Order matters here: state is reset and the connection opened first, then the producer
        /// starts filling item buffers, and only then is the writer given its target, encoding and
        /// first CharList before it starts.
        /// </summary>
        protected override void StartedAsync() {
            base.StartedAsync();

            if (buildType == BuildType.Debug)
                startTiming = MiscUtils.StartTiming();

            InitializeSchemaExport();

            schemaReceiver = new SchemaExportOperation(this, new Action(this.RunSchemaExport));
            schemaReceiver.Failed += schemaReceiver_Failed;
            schemaReceiver.Start(false);

            // Without a custom TextWriter, output goes to a file: a name is generated unless one
            // is already set, the callback receives the path, and compression is configured.
            if (this.writer.GetWriter() == null) {
                if (string.IsNullOrEmpty(this.outputFileName))
                    this.outputFileName = GenerateFileName(this.SchemaExportTemplate);

                if (this.GetOutputFileCallback() != null)
                    this.GetOutputFileCallback()(outputFileName);

                this.writer.SetFilePath(FileName);

                CompressionInfo ci = this.SchemaExportTemplate.CompressionInfo;
                // Compresses only where GenerateFileName names the file .zip, so an edition without
                // SchemaExportCompression writes plain text, not zipped bytes in a .sql file.
                if (ServiceManager.Features.IsAvailable("ZipSupport") && ServiceManager.Features.IsAvailable("SchemaExportCompression")) {
                    this.writer.SetCompressionInfo(ci);
                }
            }
            // When builder is still null, CheckOutputBuffer takes the first CharList from the
            // writer and points the script builder at it, which is why the call comes before
            // writer.Start.
            this.writer.Encoding = FileEncoding;
            CheckOutputBuffer();
            this.writer.Start(false);
        }

        /// <summary>
        /// Builds "&lt;OutputDirectoryExpanded&gt;\&lt;base name without extension&gt;", adds "
        /// yyyyMMdd HHmm" when AppendTimestamp is set, then adds an extension. For example,
        /// BaseFileName "db" with compression available and on gives "&lt;dir&gt;\db
        /// &lt;stamp&gt;.zip", and otherwise "&lt;dir&gt;\db &lt;stamp&gt;.sql".
        /// </summary>
        private static string GenerateFileName(SchemaExportTemplate exportTemplate) {
            bool zip = false;
            // Compression counts only when the SchemaExportCompression feature is available;
            // otherwise the name always ends in .sql when it gets a generated extension.
            if (ServiceManager.Features.IsAvailable("SchemaExportCompression"))
                zip = exportTemplate.CompressionInfo.Compress;

            string fileName = Path.Combine(exportTemplate.OutputDirectoryExpanded,
              Path.GetFileNameWithoutExtension(exportTemplate.BaseFileName));

            if (exportTemplate.AppendTimestamp)
                fileName += " " + DateTime.Now.ToString("yyyyMMdd' 'HHmm", CultureInfo.InvariantCulture);

            // An extension given in BaseFileName is kept as it is, so "db.txt" stays .txt even
            // with compression on.
            if (Path.HasExtension(exportTemplate.BaseFileName))
                fileName += Path.GetExtension(exportTemplate.BaseFileName);
            else
                fileName += GenerateExtension(false, zip, false, String.Empty);
            return fileName;
        }

        public void StartSchemaExport() {
            Start(false);
        }

        /// <summary>
        /// Returns null when both MaxFilesCount and MaxDays are 0, which TryDeleteOldFiles treats
        /// as "keep everything".
        /// </summary>
        private List<string> GetFilesToDelete() {
            if (this.schemaExportTemplate.MaxFilesCount == 0 && this.schemaExportTemplate.MaxDays == 0)
                return null;

            // The pattern matches "<base> yyyyMMdd HHmm.ext" by position only, with the base name
            // that GenerateFileName stamps: without its extension.
            // FilterTimestampedFiles then keeps names whose stamp is digits and whose extension is
            // sql or zip.
            string searchPattern = "{0} ???????? ????.???";
            // Under a running autotest, only .sql stamps are searched, so .zip outputs are never
            // picked up there.
            if (ServiceManager.Features.IsAvailable("Autotest") && ServiceManager.Container.Resolve<IRunnable>("AutoTest", new object[0]).IsRunning)
                searchPattern = "{0} ???????? ????.sql";

            string[] files = Directory.GetFiles(this.schemaExportTemplate.OutputDirectoryExpanded,
                string.Format(CultureInfo.InvariantCulture, searchPattern, new object[] { Path.GetFileNameWithoutExtension(this.schemaExportTemplate.BaseFileName) }));
            List<string> result = new List<string>(files);
            // The file just written is excluded before trimming, so SelectFilesToDelete counts
            // only earlier outputs.
            result.RemoveAll(this.IsCurrentOutputFile);
            FilterTimestampedFiles(result);
            SelectFilesToDelete(result, this.schemaExportTemplate.MaxDays, this.schemaExportTemplate.MaxFilesCount, DateTime.Now);
            return result;
        }

        private static void FilterTimestampedFiles(List<string> files) {
            for (int i = 0; i < files.Count; i++) {
                if (!Regex.IsMatch(files[i], ". [0-9]{8} [0-9]{4}\\.(sql|zip)\\Z"))
                    files.RemoveAt(i--);
            }
        }

        /// <summary>
        /// Turns the list of candidates into the list to delete: expired files plus any files
        /// beyond the count limit. Both limits use the 13-character stamp "yyyyMMdd HHmm", which
        /// starts 17 characters from the end, just before the 4-character extension such as ".sql".
        /// </summary>
        private static void SelectFilesToDelete(List<string> files, int maxDays, int maxFilesCount, DateTime now) {
            // Ordinal order of the stamps is chronological, so after sorting, the oldest file
            // comes first.
            files.Sort(delegate (string file1, string file2) {
                return string.CompareOrdinal(file1.Substring(file1.Length - 17, 13), file2.Substring(file2.Length - 17, 13));
            });

            List<string> expiredFiles = null;
            if (maxDays > 0) {
                // A file whose stamp is at or before now minus maxDays counts as expired and is
                // moved to expiredFiles. With maxDays 7, a file stamped exactly seven days ago to
                // the minute is expired.
                string oldestTimestamp = now.AddDays(-maxDays).ToString("yyyyMMdd' 'HHmm", CultureInfo.InvariantCulture);
                for (int i = 0; i < files.Count; i++) {
                    string file = files[i];
                    if (string.CompareOrdinal(file.Substring(file.Length - 17, 13), oldestTimestamp) <= 0) {
                        files.RemoveAt(i--);
                        if (expiredFiles == null)
                            expiredFiles = new List<string>();
                        expiredFiles.Add(file);
                    }
                }
            }

            // Keeps the newest maxFilesCount-1 remaining files, since the current output makes up
            // the last slot, and leaves the older ones for deletion. For example, maxFilesCount 3
            // with 5 candidates keeps the newest 2 and deletes 3. With maxFilesCount 0, the list
            // is cleared and only expired files are deleted.
            if (maxFilesCount > 0 && files.Count > (maxFilesCount = maxFilesCount - 1))
                files.RemoveRange(files.Count - maxFilesCount, maxFilesCount);
            else
                files.Clear();

            if (expiredFiles != null)
                files.AddRange(expiredFiles);
        }

        /// <summary>
        /// Each deletion is reported on the console or in the General pane, and in the log if one
        /// is open. An IOException becomes a warning and the loop continues with the next file.
        /// </summary>
        private void TryDeleteOldFiles() {
            List<string> files = GetFilesToDelete();
            if (files == null)
                return;

            foreach (string file in files) {
                try {
                    // Directory.GetFiles returned paths that already include the directory, and
                    // Path.Combine returns a rooted second argument unchanged, so the path is
                    // deleted as found.
                    string filePath = Path.Combine(this.schemaExportTemplate.OutputDirectoryExpanded, file);
                    File.Delete(filePath);
                    string message = string.Format(CultureInfo.CurrentCulture, SR.Log_AutoDeleteFile, new object[] { filePath });
                    if (ideType == IdeType.Console)
                        Console.WriteLine(message);
                    else {
                        var outputService = ServiceManager.TryGetService<IOutputService>();
                        if (outputService != null)
                            outputService.OutputString("General", message, false);
                    }
                    if (this.logFile != null)
                        this.logFile.WriteLine(message);
                }
                catch (IOException ex) {
                    LogWarning(ex.Message);
                }
            }
        }

        /// <summary>
        /// Names still listed in foundNotFoundDbObjectNames were requested but never produced DDL,
        /// because OnObjectDdlGenerated removes each one it sees. The warning lists them as " Type:
        /// a, b", one type per line after the header; types with nothing left are skipped.
        /// </summary>
        private void LogNotFoundObjects() {
            StringBuilder message = null;
            if (foundNotFoundDbObjectNames != null) {
                foreach (KeyValuePair<string, IList<string>> pair in foundNotFoundDbObjectNames) {
                    if (pair.Value.Count == 0)
                        continue;
                    if (message == null)
                        message = new StringBuilder(SR.BackupObjectsNotFoundLogHeader);
                    else
                        message.Append(Environment.NewLine);
                    message.AppendFormat(CultureInfo.CurrentCulture, " {0}: {1}", DbForgeUtils.GetStringResourceByType(pair.Key, true), pair.Value[0]);
                    for (int i = 1; i < pair.Value.Count; i++) {
                        message.Append(", ");
                        message.Append(pair.Value[i]);
                    }
                }
            }
            if (message != null)
                LogWarning(message.ToString());
        }

        /// <summary>
        /// In Data mode only tables carry data, so a selection containing any other type produces a
        /// single warning; the loop stops at the first such type.
        /// </summary>
        private void CheckDataExportObjectTypes() {
            if (this.SchemaExportTemplate.Mode != SchemaExportMode.Data || this.SchemaExportTemplate.DatabaseObjects == null)
                return;
            foreach (KeyValuePair<string, IList<string>> pair in this.SchemaExportTemplate.DatabaseObjects) {
                if (pair.Key != "Table") {
                    LogWarning(SR.BackupWarningObjectsCannotContaintData);
                    return;
                }
            }
        }

        /// <summary>
        /// Cancels the whole operation; only the first stored failure is kept for OnFinish.
        /// </summary>
        private void schemaReceiver_Failed(object sender, AsyncExceptionEventArgs e) {
            Cancel();
            if (exceptionCaughtDuringWriter == null)
                exceptionCaughtDuringWriter = e.Exception;
        }

        /// <summary>
        /// Writer failures are also reported as fatal errors, so they are counted and logged and
        /// the handlers are not asked; Cancel is returned regardless.
        /// </summary>
        private void writer_Failed(object sender, AsyncExceptionEventArgs e) {
            Cancel();
            OnError(new SchemaExportErrorEventArgs("OperationDataBackup", null, e.Exception, ErrorAction.Cancel), true);
            if (exceptionCaughtDuringWriter == null)
                exceptionCaughtDuringWriter = e.Exception;
        }

        /// <summary>
        /// Runs when the operation completes: the log gets its summary and is closed here, and
        /// Dispose later finds logFile null.
        /// </summary>
        private void schemaExport_Done(object sender, AsyncOperationEventArgs e) {
            if (this.logFile != null) {
                WriteLogSummary();
                this.logFile.Dispose();
                this.logFile = null;
            }
        }

        /// <summary>
        /// After cancellation without a stored failure it returns quietly. Otherwise it waits for
        /// both the producer and the writer, rethrows any stored failure, and on success runs the
        /// post-run steps: Zip64 warning, last-used date, old-file cleanup and the not-found
        /// report.
        /// </summary>
        protected override void OnFinish() {
            base.OnFinish();

            // A writer that has not finished gets UnlockLastBuffer before the waits below;
            // RunSchemaExport calls UnlockLastBuffer on its own buffers when it ends.
            if (!this.writer.IsDone)
                this.writer.UnlockLastBuffer();

            // A cancel that stored its own cause (the Express size limit) still rethrows it below.
            if (State == BufferAsyncOperationState.Canceled && exceptionCaughtDuringWriter == null)
                return;

            bool schemaReceiverFinished = schemaReceiver.WaitUntilDone();
            bool writerFinished = this.writer.WaitUntilDone();

            if (buildType == BuildType.Debug) {
                if (ideType == IdeType.Console)
                    Console.WriteLine(String.Format("SchemaExport finished in {0} s", Math.Round(MiscUtils.FinishTiming(startTiming), 3)));
                else {
                    var outputService = ServiceManager.TryGetService<IOutputService>();
                    if (outputService != null)
                        outputService.OutputString("General",
                          String.Format("SchemaExport finished in {0} s",
                          Math.Round(MiscUtils.FinishTiming(startTiming), 3)),
                          false);
                }
            }

            if (exceptionCaughtDuringWriter != null)
                ThrowSchemaExportException();
            // Polls every 100 ms until both stages report done, rethrowing as soon as either of
            // them stores a failure in the meantime.
            while (!schemaReceiverFinished || !writerFinished) {
                Thread.Sleep(100);
                if (exceptionCaughtDuringWriter != null)
                    ThrowSchemaExportException();
            }
            if (this.writer.GetUsedZip64())
                LogWarning(ProviderSR.WarningZip64Used);

            // Reached only by a run that finished without a stored failure, so LastUsedDate and
            // file pruning never follow a failed export.
            this.schemaExportTemplate.LastUsedDate = DateTime.Now;
            TryDeleteOldFiles();
            LogNotFoundObjects();
        }

        private void ThrowSchemaExportException() {
            throw new SchemaExportException(exceptionCaughtDuringWriter);
        }

        /// <summary>
        /// Stops whichever generator is active, then the producer and the writer. Aborting the DDL
        /// generator under thisLock pairs with its lazy creation in DdlGenerator, so a cancel
        /// cannot slip in between creation and subscription.
        /// </summary>
        protected override void DoCancel() {
            if (this.IsComparisonServiceUsed) {
                if (this.dbObjectDescriber != null && !this.dbObjectDescriber.IsDone)
                    this.dbObjectDescriber.Cancel();
            }
            else {
                lock (this.thisLock) {
                    if (this.ddlGenerator != null)
                        this.ddlGenerator.Abort();
                }
            }
            if (this.schemaReceiver != null)
                this.schemaReceiver.Cancel();
            if (this.writer != null)
                this.writer.Cancel();
            base.DoCancel();
        }

        /// <summary>
        /// The factories below resolve provider-specific implementations from the container
        /// registered for providerId; subclasses can override them.
        /// </summary>
        protected virtual IDmlGenerator CreateDmlGenerator() {
            return ServiceManager.GetContainer(this.providerId).Resolve<IDmlGenerator>();
        }

        protected virtual IScriptBuilder CreateScriptBuilder() {
            return ServiceManager.GetContainer(this.providerId).Resolve<IScriptBuilder>("ScriptBuilder", (object[])null);
        }

        protected virtual DmlParameters CreateDmlParameters() {
            return ServiceManager.GetContainer(this.providerId).Resolve<DmlParameters>();
        }

        private List<IDbColumn> currentSupportedColumns;

        /// <summary>
        /// Counts the row's column types before formatting, so that an OutOfMemoryException can be
        /// rethrown with a per-type tally of every value seen so far, such as "varchar appeared
        /// 120000".
        /// </summary>
        protected void WriteRowData(object[] values, IList<IDbColumn> columns, CharList builder) {
            StatisticCollect(columns);

            try {
                this.ScriptBuilderOutput.ProcessDmlValues(values);
            }
            catch (OutOfMemoryException ex) {
                StringBuilder reason = new StringBuilder(512);
                reason.AppendLine("Out Of Memory");
                for (int i = 0; i < statistic.Count; i++) {
                    StatisticEntry entry = statistic[i];
                    reason.AppendLine(entry.TypeName + " appeared " + entry.Count);
                }
                throw new OutOfMemoryException(reason.ToString(), ex);
            }

            // Checked after each row, so a buffer swap or the size limit can take effect in the
            // middle of a table.
            CheckOutputBuffer();
        }

        /// <summary>
        /// The consuming side of the pipeline: each record type maps to one buffer or
        /// script-builder action, and any type not listed throws.
        /// </summary>
        protected override void ProcessRecord(SchemaExportReaderItem record) {
            switch (record.ItemType) {
                case ReaderItemType.Statement:
                    // Compares by reference, so only the exact Environment.NewLine instance passed
                    // by the producer's WriteSchemaExportBuffer calls escapes the extra leading
                    // newline. Text pieces from the comparison writer are written without it.
                    if (!this.IsComparisonServiceUsed && (object)record.TextData != (object)Environment.NewLine)
                        WriteOutputBuffer(Environment.NewLine);
                    WriteOutputBuffer(record.TextData);
                    break;
                case ReaderItemType.Char:
                    WriteOutputBuffer(record.Char);
                    break;
                case ReaderItemType.Data:
                    WriteRowData(record.Data, this.currentSupportedColumns, this.builder);
                    break;
                case ReaderItemType.NewTableDataInfo:
                    this.PrepareForTable(record);
                    break;
                case ReaderItemType.EndOfTableData:
                    FinishTableDataBlock(this.builder);
                    break;
                case ReaderItemType.BeginScript:
                    this.WriteSessionParameters();
                    break;
                case ReaderItemType.EndOfDml:
                    this.ScriptBuilderOutput.EndDml();
                    break;
                case ReaderItemType.EndScript:
                    this.ScriptBuilderOutput.EndScript();
                    break;
                case ReaderItemType.ScriptHeader:
                    WriteOutputBuffer(record.TextData);
                    break;
                default:
                    throw new InvalidOperationException(String.Format("Unknown SchemaExport reader item '{0}'.", record.ItemType.ToString()));
            }
        }

        /// <summary>
        /// The third BeginScript argument is true for Data mode or for the DDL-generator path, and
        /// false only for comparison-based schema exports.
        /// </summary>
        protected virtual void WriteSessionParameters() {
            this.WriteOutputBuffer(Environment.NewLine);
            this.ScriptBuilderOutput.BeginScript(ScriptType.Script, this.ConnectionSupport.ServerInformation, 
              this.SchemaExportTemplate.Mode == SchemaExportMode.Data || !this.IsComparisonServiceUsed);
        }

        protected virtual void FinishTableDataBlock(CharList buffer) {
            this.ScriptBuilderOutput.EndDmlForObject();
        }

        /// <summary>
        /// The table name is either the schema-qualified full name or the validated bare name,
        /// depending on UseSchemaNamePrefix.
        /// </summary>
        protected virtual void PrepareDmlParameters(IDbTable table, IList<IDbColumn> columns) {
            string tableName = this.schemaExportTemplate.Options.GetValue<bool>("UseSchemaNamePrefix") ? table.FullName :
                this.NameConverter.Validate(table.Name, ValidateOptions.FullProhibitedWords | ValidateOptions.SpecificCharsAndFirstLetter);

            this.CurrentDmlParameters.ObjectFullName = tableName;

            // Read as (option supported and on) or (column subset). A table with excluded columns
            // always gets an explicit column count, whatever the option says.
            if (this.schemaExportTemplate.Options.IsOptionSupported("IncludeColumnNames")
                && this.schemaExportTemplate.Options.GetValue<bool>("IncludeColumnNames")
                || table.Columns.Count != columns.Count)
            {
                this.CurrentDmlParameters.ObjectColumnsCount = columns.Count;
            }
        }

        /// <summary>
        /// Column order gives ColumnIndex, which must match the order of the value array from the
        /// reader. Precision, length and scale are read through the concrete DbColumn cast, so the
        /// columns are expected to be of that type.
        /// </summary>
        protected virtual void PrepareDmlColumnInfos(IList<IDbColumn> columns) {
            this.CurrentDmlColumnInfos.Clear();
            for (int i = 0; i < columns.Count; i++) {
                IDbColumn dbColumn = columns[i];
                DmlColumnInfo info = new DmlColumnInfo(this.NameConverter.Validate(dbColumn.Name, 
                  ValidateOptions.FullProhibitedWords | ValidateOptions.SpecificCharsAndFirstLetter),
                    dbColumn.DataType.Name, dbColumn.DataType.Name, null);
                info.ColumnIndex = i;
                info.IsAlreadyFormatted = this.IsColumnValuePreFormatted(dbColumn);
                info.ColumnPrecision = ((DbColumn)dbColumn).Precision;
                info.ColumnLength = ((DbColumn)dbColumn).Length;
                info.ColumnScale = ((DbColumn)dbColumn).Scale;
                this.CurrentDmlColumnInfos.Add(info);
            }
        }

        /// <summary>
        /// The base class marks every value as already formatted; providers override this per
        /// column.
        /// </summary>
        protected virtual bool IsColumnValuePreFormatted(IDbColumn column) {
            return true;
        }

        protected void WriteOutputBuffer(string text) {
            WriteOutputBuffer(text, false);
        }

        /// <summary>
        /// Appends to the current CharList and then checks its size, so a single large text can
        /// make the buffer exceed the 8 M-character swap threshold before the check runs.
        /// </summary>
        protected void WriteOutputBuffer(string text, bool useFormatter) {
            if (useFormatter)
                text = Formatter.FormatText(text);

            builder.AddRange(text);
            CheckOutputBuffer();
        }

        protected void WriteOutputBuffer(char c) {
            builder.Add(c);
            CheckOutputBuffer();
        }

        /// <summary>
        /// Two jobs: without the SchemaExportCompression feature, output is capped; then the
        /// CharList is handed to the writer when it is missing or too large.
        /// </summary>
        protected virtual void CheckOutputBuffer() {
            if (!ServiceManager.Features.IsAvailable("SchemaExportCompression")) {
                // The cap works out to more than 1,048,576 characters in the current buffer: Count
                // + 4 M > 5 M is the same as Count > 1 M. For example, 1,048,577 characters trips
                // it and 1,048,576 does not.
                int reservedBufferSize = 4 * 1024 * 1024;
                int maxBufferSize = 1024 * 1024 + reservedBufferSize;
                if ((builder != null) && (builder.Count + reservedBufferSize > maxBufferSize)) {
                    // Stops the producer, marks the writer cancelled and cancels this operation.
                    // The message built below becomes exceptionCaughtDuringWriter, so OnFinish
                    // rethrows it instead of treating the stop as a silent cancel.
                    schemaReceiver.Cancel();
                    this.writer.SetCancelled(true);
                    base.Cancel();
                    byte[] temp = new byte[] { 66, 126, 115, 54, 101, 127, 108, 115, 54, 121, 112, 54, 98, 126, 115, 54, 116, 119, 117, 125, 99, 102, 54, 112, 127, 122, 115, 54, 115, 110, 117, 115, 115, 114, 101, 54, 98, 126, 115, 54, 122, 127, 123, 127, 98, 54, 121, 112, 54, 83, 110, 102, 100, 115, 101, 101, 54, 115, 114, 127, 98, 127, 121, 120, 54, 54, 62, 39, 54, 91, 84, 63, 56 };
                    StringBuilder maxUncompressedData = new StringBuilder();

                    foreach (var t in temp) {
                        maxUncompressedData.Append((Char)(t ^ 22));
                    }

                    exceptionCaughtDuringWriter = new MessageException(maxUncompressedData.ToString());
                }
            }

            // Swaps when there is no buffer yet or when it holds more than MaxOutputBufferSize
            // characters; the Count > 0 test adds nothing beyond the size test.
            if (builder == null || builder.Count > 0 && builder.Count > MaxOutputBufferSize) {
                // The current CharList goes to the writer and the one returned is filled next; a
                // full collection is then forced before writing resumes.
                builder = (CharList)writer.LockNextBuffer(builder);

                GC.WaitForPendingFinalizers();
                GC.Collect();

                // The script builder writes directly into the CharList, so it must be repointed
                // after every swap, or its text would land in a buffer already handed to the
                // writer.
                this.ScriptBuilderOutput.Output = new CharListWriter(builder);
            }
        }

        /// <summary>
        /// The failed flag doubles as a gate. It is set before executing and cleared only on
        /// success, so once a non-fatal error is ignored, later calls sharing the same flag skip
        /// their scripts. Fatal DbExceptions rethrow as they are; others become a MessageException
        /// that is thrown unless the handler's answer is something other than Cancel.
        /// </summary>
        protected void ExecuteScript(string script, string failMessage, ref bool failed) {
            if (!failed) {
                try {
                    failed = true;
                    QueryHelper.ExecuteNonQuery(this.Command, script);
                    failed = false;
                }
                catch (DbException ex) {
                    if (this.ConnectionSupport.IsFatalError(ex))
                        throw;
                    MessageException msgEx = new MessageException(String.Format(CultureInfo.CurrentCulture, failMessage, ex.Message), ex);
                    ErrorAction action = OnError(new SchemaExportErrorEventArgs("OperationDdlGenerate", new IDbObject[] { }, msgEx, ErrorAction.Cancel));
                    if (action == ErrorAction.Cancel)
                        throw msgEx;
                }
            }
        }

        /// <summary>
        /// One entry per distinct column data type seen across the whole run; it is filled by
        /// PrepareForTable and counted by StatisticCollect.
        /// </summary>
        private List<StatisticEntry> statistic = new List<StatisticEntry>(20);

        /// <summary>
        /// Relies on columnsStatisticOffsets having been built by PrepareForTable for the same
        /// column list; each row adds 1 to each column's type entry.
        /// </summary>
        private void StatisticCollect(IList<IDbColumn> columns) {
            for (int i = 0; i < columns.Count; i++) {
                statistic[columnsStatisticOffsets[i]].Count++;
            }
        }

        protected class StatisticEntry {
            public StatisticEntry(string typeName, ulong count) {
                TypeName = typeName;
                Count = count;
            }
            public String TypeName;
            public UInt64 Count;
        }

        #region Progress

        public event EventHandler<SchemaExportProgressEventArgs> Progress;

        /// <summary>
        /// Objects counted by the DDL path as each DDL arrives, or by the comparison path per
        /// described group; a zero makes PostSchemaExport write a "no objects" comment.
        /// </summary>
        public long TotalProcessedObjects { get; private set; }

        public long TotalProcessedRows { get; private set; }

        /// <summary>
        /// Chooses between the comparison-service path (DbObjectDescriber) and the DDL-generator
        /// path. Each accessor throws when used in the other mode.
        /// </summary>
        protected bool IsComparisonServiceUsed { get; set; }

        protected virtual ISchemaComparisonOptions ComparisonOptions { get; set; }

        /// <summary>
        /// Zero disables commit blocks; otherwise SchemaExportReader opens and closes one every
        /// time the processed-row count is a multiple of this value.
        /// </summary>
        protected long PlaceCommitAfterOption { get; set; }

        /// <summary>
        /// Created lazily under thisLock, with a cancellation check just before creation, so a
        /// cancel requested earlier prevents a generator from being created at all. Handlers are
        /// attached once here, and Dispose detaches them.
        /// </summary>
        protected IDdlGenerator DdlGenerator {
            get {
                if (IsComparisonServiceUsed)
                    throw new InvalidOperationException();
                lock (thisLock) {
                    if (ddlGenerator == null) {
                        this.CheckCanceled();
                        ddlGenerator = this.CreateDdlGenerator();
                        ddlGenerator.UseDefaultErrorHandler = false;
                        ddlGenerator.ForceRefresh = true;
                        ddlGenerator.Progress += ddlGenerator_Progress;
                        ddlGenerator.Error += ddlGenerator_Error;
                        ddlGenerator.ObjectDdlGenerated += ddlGenerator_ObjectDdlGenerated;
                    }
                }
                return ddlGenerator;
            }
        }

        /// <summary>
        /// Created without caching and with ForceRefresh, bound to the template's database. Its
        /// errors go through OnError like the generator's.
        /// </summary>
        protected IDbObjectDescriber DbObjectDescriber {
            get {
                if (!IsComparisonServiceUsed)
                    throw new InvalidOperationException();
                if (dbObjectDescriber == null) {
                    dbObjectDescriber = ServiceManager.GetContainer(this.providerId).Resolve<IDbObjectDescriber>();
                    dbObjectDescriber.CacheObjects = false;
                    dbObjectDescriber.ConnectionSupport = this.ConnectionSupport;
                    dbObjectDescriber.DatabaseName = this.SchemaExportTemplate.Database;
                    dbObjectDescriber.ForceRefresh = true;
                    dbObjectDescriber.Error += dbObjectDescriber_Error;
                }
                return dbObjectDescriber;
            }
        }

        /// <summary>
        /// Used only to build the SELECT that reads table rows; it shares the provider's formatter.
        /// </summary>
        protected IDmlGenerator DmlGeneratorReader {
            get {
                if (this.dmlGeneratorReader == null) {
                    this.dmlGeneratorReader = this.CreateDmlGenerator();
                    this.dmlGeneratorReader.Formatter = this.Formatter;
                }
                return this.dmlGeneratorReader;
            }
        }

        protected virtual ICodeFormatter Formatter {
            get {
                if (this.formatter == null) {
                    this.formatter = IocContainerExtensions.ResolveDbLanguage(
                    ServiceManager.GetContainer(this.providerId)).CreateFormatter();
                }
                return this.formatter;
            }
        }

        /// <summary>
        /// Created once without a connection. InitializeConnection later attaches a locked
        /// connection to it, and both the DDL generator and the table readers use it.
        /// </summary>
        protected IDbCommandExtension Command {
            get {
                if (this.command == null) {
                    this.command = this.connectionSupport.CreateCommand(null);
                }
                return this.command;
            }
        }

        /// <summary>
        /// When true in All mode, DescribeObjects strips foreign keys from the tables scripted
        /// before the data, and SchemaExportInternalPart scripts them after the data.
        /// </summary>
        protected virtual bool CreateForeignKeysAfterDml {
            get { return false; }
        }

        /// <summary>
        /// Maps the phase progress onto one 0–100 scale. In All mode the schema phases take the
        /// first 30 percent (25 before data), data takes 70 percent starting from 30 or 25, and
        /// after-data DDL fills 95–100. For example, on the DDL-generator path with data at 50
        /// percent: 30 + 35 = 65.
        /// </summary>
        private int GetTotalPercent() {
            switch (this.SchemaExportTemplate.Mode) {
                case SchemaExportMode.Metadata:
                    return progressPercent;
                case SchemaExportMode.All:
                    switch (subTaskType) {
                        case SubTaskTypes.Schema:
                            return (int)(progressPercent * 0.3f);
                        case SubTaskTypes.SchemaBeforeData:
                            return (int)(progressPercent * 0.25f);
                        case SubTaskTypes.Data:
                            return (IsComparisonServiceUsed ? 25 : 30) + (int)(GetDataPercent() * 0.7f);
                        case SubTaskTypes.SchemaAfterData:
                            return 95 + (int)(progressPercent * 0.05f);
                    }
                    break;
                case SchemaExportMode.Data:
                    return GetDataPercent();
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when no row total is known. Otherwise the share of processed rows is clamped
        /// at 100, because GetRowsCount may report fewer rows than are actually read: 250 of a
        /// reported 200 gives 100, not 125.
        /// </summary>
        private int GetRowPercent() {
            if (currentTableTotalRows == 0)
                return 0;
            else {
                int percent = (int)((float)currentTableProcessedRows / currentTableTotalRows * 100);
                if (percent > 100)
                    percent = 100;
                return percent;
            }
        }

        /// <summary>
        /// Combines finished tables with the progress of the current table. For example, 4 tables
        /// with tableCounter 1 and the current table half read gives 25 + 50/4 = 37.
        /// </summary>
        private int GetDataPercent() {
            int totalTables = tablesToExportData == null ? 0 : tablesToExportData.Count;
            if (totalTables == 0)
                return 0;

            float tablePercent = totalTables == 0 ? 0 : tableCounter / (float)totalTables * 100;

            if (currentTableTotalRows == 0)
                return (int)tablePercent;

            return (int)(tablePercent + GetRowPercent() / (float)totalTables);
        }

        /// <summary>
        /// A null DatabaseObjects map means nothing was selected explicitly, so every object in the
        /// database is exported.
        /// </summary>
        private bool IsWholeDatabaseExport() {
            return this.schemaExportTemplate.DatabaseObjects == null;
        }

        #endregion Progress

        #region Dispose

        ~SchemaExport() {
            Dispose(false);
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the generator handlers and releases the producer and the log. The finalizer
        /// passes false, which skips all of this.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (this.ddlGenerator != null) {
                    this.ddlGenerator.Progress -= new EventHandler<DescribeProgressEventArgs>(this.ddlGenerator_Progress);
                    this.ddlGenerator.Error -= new EventHandler<DbObjectErrorEventArgs>(this.ddlGenerator_Error);
                    this.ddlGenerator.ObjectDdlGenerated -= new EventHandler<ObjectDdlGeneratedEventArgs>(this.ddlGenerator_ObjectDdlGenerated);
                    this.ddlGenerator = null;
                }
                if (this.schemaReceiver != null) {
                    this.schemaReceiver.Dispose();
                    this.schemaReceiver = null;
                }
                if (this.logFile != null) {
                    this.logFile.Dispose();
                    this.logFile = null;
                }
            }
        }

        #endregion Dispose

        #region DDL

        protected virtual IDdlGenerator CreateDdlGenerator() {
            return ServiceManager.GetContainer(this.providerId).Resolve<IDdlGenerator>();
        }

        /// <summary>
        /// Attaches the connection, then configures the generator for the mode. Data mode asks for
        /// column information only, from a clone of the options, so the template's own option group
        /// is left untouched.
        /// </summary>
        protected virtual void InitializeDdlGenerator() {
            InitializeConnection();

            DdlGenerator.Options = this.schemaExportTemplate.Options;
            DdlGenerator.ConnectionSupport = this.ConnectionSupport;
            DdlGenerator.Command = this.Command;
            if (this.schemaExportTemplate.Mode == SchemaExportMode.Data) {
                if (this.ddlGenerator is Devart.DbForge.DbObjectControllers.DdlGenerator)
                    ((Devart.DbForge.DbObjectControllers.DdlGenerator)this.ddlGenerator).NoDdlGenerate = true;
                DdlGenerator.AnalyseDependencies = false;
                IOptionGroup clone = (IOptionGroup)((ICloneable)this.schemaExportTemplate.Options).Clone();
                clone.SetValue("IncludeColumnsOnly", true);
                DdlGenerator.Options = clone;
            }
            else {
                DdlGenerator.AnalyseDependencies = true;
            }

            // For a whole-database export, the database must exist. In Data mode only its tables
            // are requested; otherwise every type is requested.
            if (IsWholeDatabaseExport()) {
                IDbObject database = ConnectionSupport.FindDatabase(
                  this.SchemaExportTemplate.Database, null);
                if (database == null)
                    throw new NotExistedException(this.SchemaExportTemplate.Database);
                if (this.schemaExportTemplate.Mode == SchemaExportMode.Data) {
                    DdlGenerator.AddObjectInfo(this.SchemaExportTemplate.Database, "Table", null);
                }
                else {
                    DdlGenerator.AddObjectInfo(this.SchemaExportTemplate.Database, null, null);
                }
            }
            else {
                // An empty name list is turned into null, meaning all objects of that type. Named
                // lists are copied into foundNotFoundDbObjectNames, so OnObjectDdlGenerated can
                // strike off each name it sees.
                foreach (KeyValuePair<string, IList<string>> pair in this.schemaExportTemplate.DatabaseObjects) {
                    IList<string> itemIds = pair.Value;
                    if (itemIds != null && itemIds.Count == 0)
                        itemIds = null;
                    DdlGenerator.AddObjectInfo(this.SchemaExportTemplate.Database, pair.Key, itemIds);
                    if (itemIds != null) {
                        if (foundNotFoundDbObjectNames == null)
                            foundNotFoundDbObjectNames = new Dictionary<string, IList<string>>();
                        foundNotFoundDbObjectNames.Add(pair.Key, new List<string>(itemIds));
                    }
                }
            }
        }

        /// <summary>
        /// A script header is written here only on the comparison path; the DDL-generator path gets
        /// its header as a ScriptCommentGeneral item in OnObjectDdlGenerated.
        /// </summary>
        protected virtual void PreSchemaExport() {
            IOptionGroup options = this.SchemaExportTemplate.Options;
            if (IsComparisonServiceUsed && DbForgeUtils.GetOptionValue<bool>(options, "GenerateScriptHeader", false))
                WriteSchemaExportBuffer(DbForgeUtils.GenerateScriptHeader(ConnectionSupport, false), false);
        }

        /// <summary>
        /// Trigger DDL deferred by WriteDdlText is written here, after all other DDL and data; then
        /// an empty-export note when nothing was processed; finally EndScript, which the consumer
        /// passes to the script builder.
        /// </summary>
        protected virtual void PostSchemaExport() {
            for (int i = 0; beforePostDDLStatements != null && i < beforePostDDLStatements.Count; i++) {
                WriteSchemaExportBuffer(Environment.NewLine, false);
                WriteSchemaExportBuffer(beforePostDDLStatements[i], false);
            }
            if (TotalProcessedObjects == 0)
                WriteSchemaExportBuffer(commentString + DbStringsRes.NoObjectsToExport, false);
            WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.EndScript, null));
        }

        /// <summary>
        /// Shared by the SELECT column list, by PrepareForTable and by GetNumberOfSupportedColumns,
        /// so an override keeps the reader and the INSERT columns aligned.
        /// </summary>
        protected virtual bool IncludeColumnInSchemaExportTableData(IDbColumn column) {
            return true;
        }

        protected virtual void PreSchemaExportTableData(IDbTable table) {
        }

        protected virtual void PostSchemaExportTableData(IDbTable table) {
        }

        /// <summary>
        /// The base class returns 0, which disables per-row percentages; GetDataPercent then
        /// advances only per finished table.
        /// </summary>
        protected virtual long GetRowsCount(IDbTable table) {
            return 0;
        }

        protected void AddDdlToWriteAfter(string ddl) {
            if (beforePostDDLStatements == null)
                beforePostDDLStatements = new List<string>();
            beforePostDDLStatements.Add(ddl);
        }

        /// <summary>
        /// Trigger DDL is held back until PostSchemaExport so that it follows the tables and their
        /// data; everything else is written immediately with a leading newline.
        /// </summary>
        protected virtual void WriteDdlText(ObjectDdlGeneratedEventArgs e) {
            if (e.DbObject != null && e.DbObject.ObjectType == "Trigger") {
                this.AddDdlToWriteAfter(e.Ddl);
            }
            else {
                this.WriteSchemaExportBuffer(Environment.NewLine, false);
                this.WriteSchemaExportBuffer(e.Ddl, false);
            }
        }

        /// <summary>
        /// Handles each object DDL from the generator in order: aborts on cancel, emits BeginScript
        /// before the first real object, counts processed objects and strikes them off the
        /// not-found list, writes DDL depending on the mode, and queues tables that have data to
        /// export.
        /// </summary>
        protected virtual void OnObjectDdlGenerated(ObjectDdlGeneratedEventArgs e) {

            if (this.CancelRequested) {
                this.ddlGenerator.Abort();
                return;
            }
            // TotalProcessedObjects is still 0 only until the first successful object, so
            // BeginScript is written once, ahead of any DDL.
            if (TotalProcessedObjects == 0 && e.DbObject != null)
                WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.BeginScript, null));

            if (e.ObjectType == "ScriptCommentGeneral") {
                WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.ScriptHeader, e.Ddl));
                return;
            }

            IDbObject dbObject = e.DbObject;
            if (dbObject != null && e.Exception == null) {
                TotalProcessedObjects++;
                if (foundNotFoundDbObjectNames != null && foundNotFoundDbObjectNames.ContainsKey(dbObject.ObjectType)) {
                    IList<string> itemIds = foundNotFoundDbObjectNames[dbObject.ObjectType];
                    int index = itemIds.IndexOf(dbObject.Name);
                    if (index != -1)
                        itemIds.RemoveAt(index);
                }
            }

            IDbTable dbTable = dbObject as IDbTable;

            // Data mode writes no DDL: only a commented error note for a table that failed, and
            // USE statements so the data lands in the right database.
            if (this.schemaExportTemplate.Mode == SchemaExportMode.Data) {
                if (e.Exception != null && dbObject is IDbTable) {
                    StringBuilder infoDdlText = new StringBuilder();
                    if (this.schemaExportTemplate.Options.GetValue<bool>("GenerateComments")) {
                        infoDdlText.Append(Environment.NewLine);
                        string tableName = this.schemaExportTemplate.Options.GetValue<bool>("UseSchemaNamePrefix") ?
                            dbTable.FullName : this.NameConverter.Validate(dbTable.Name, ValidateOptions.FullProhibitedWords | ValidateOptions.SpecificCharsAndFirstLetter);
                        infoDdlText.Append(string.Format(CultureInfo.CurrentCulture, SR.CommentTableData, DbForgeUtils.TrimObjectName(tableName)));
                    }
                    infoDdlText.AppendLine();
                    infoDdlText.Append(MiscUtils.CommentString(string.Format(
                        CultureInfo.CurrentCulture, DbErrorsRes.GenerateDataBackupError, dbTable.Name, e.Exception.Message), commentString));
                    this.WriteSchemaExportBuffer(infoDdlText.ToString(), false);
                }
                else if (e.ObjectType == "UseStatement") {
                    WriteDdlText(e);
                }
            }
            else {
                WriteDdlText(e);
                if (e.Exception == null && dbObject != null) {
                    this.OnProgress(this.SchemaExportTemplate.Database, e.DbObject.Name, "OnProgressOutputDbObject", dbObject.ObjectType,
                        this.GetTotalPercent(), 0, 0, 0);
                }
            }

            // Queues tables for the data pass unless this is a Metadata export. A table whose
            // columns are all excluded gets a note instead, because an insert needs at least one
            // column.
            if (dbTable != null && e.Exception == null && e.ObjectType.IndexOf("Table", StringComparison.Ordinal) >= 0 && this.SchemaExportTemplate.Mode != SchemaExportMode.Metadata) {
                if (GetNumberOfSupportedColumns(dbTable, null) == 0) {
                    StringBuilder infoDdlText = new StringBuilder();
                    infoDdlText.Append(Environment.NewLine);
                    infoDdlText.Append(SR.NoSupportedColumns);
                    this.WriteSchemaExportBuffer(infoDdlText.ToString(), false);
                }
                else {
                    if (tablesToExportData == null)
                        tablesToExportData = new List<IDbTable>();
                    tablesToExportData.Add(dbTable);
                }
            }
        }

        #endregion DDL

        #region SchemaExport

        /// <summary>
        /// Adds 2 bytes per character to the running size estimate. A 1,000-character statement
        /// adds 2,000, counted toward the 5 MB threshold checked before the next item is added.
        /// </summary>
        protected void WriteSchemaExportBuffer(string text, bool useFormatter) {
            if (useFormatter) text = Formatter.FormatText(text);
            this.currentBufferSize += text.Length * 2;
            this.WriteSchemaExportBuffer(new SchemaExportReaderItem(text));
        }

        protected void WriteSchemaExportBuffer(char c) {
            this.currentBufferSize += 2;
            this.WriteSchemaExportBuffer(new SchemaExportReaderItem(c));
        }

        /// <summary>
        /// The size check runs before the item is added, so the item that pushes the estimate past
        /// the limit stays in the current buffer and the hand-over happens on the next write.
        /// </summary>
        protected void WriteSchemaExportBuffer(SchemaExportReaderItem item) {
            this.PreOperationsForSchemaExportBuffer();
            this.schemaExportBuffer.Add(item);
        }

        /// <summary>
        /// The first call only obtains a buffer. Later calls pass a buffer to LockNextBuffer once
        /// its estimate exceeds maxSchemaExportBufferSize, and the estimate restarts at 0.
        /// </summary>
        private void PreOperationsForSchemaExportBuffer() {
            if (this.schemaExportBuffer == null) {
                this.schemaExportBuffer = this.LockNextBuffer(this.schemaExportBuffer);
                return;
            }
            if (this.currentBufferSize > this.maxSchemaExportBufferSize) {
                Tracer.WriteInfoLine("\r\nWriteSchemaExportBuffer");
                this.schemaExportBuffer = this.LockNextBuffer(this.schemaExportBuffer);
                this.currentBufferSize = 0;
            }
        }

        /// <summary>
        /// From a worker thread the event is posted with BeginInvoke and not awaited, so progress
        /// never blocks the export; a failure to post is only traced.
        /// </summary>
        protected void OnProgress(string ownerName, string objectName, string groupName, string subGroupName,
            int globalPos, int localPos, long indexFrom, long indexTo) {
            if (Progress == null)
                return;

            SchemaExportProgressEventArgs e =
                new SchemaExportProgressEventArgs(ownerName, objectName, groupName, subGroupName,
                    globalPos, localPos, indexFrom, indexTo);
            if (this.inMainThread) {
                Progress(this, e);
            }
            else {
                try {
                    Target.BeginInvoke(Progress, new object[] { this, e });
                }
                catch (Exception ex) {
                    Tracer.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Writes the log lines for exported objects and for per-table row totals; all other
        /// progress events are ignored here.
        /// </summary>
        private void schemaExport_Progress(object sender, SchemaExportProgressEventArgs e) {
            if (this.logFile == null)
                return;

            string message = string.Empty;
            if (e.GroupName == "OnProgressOutputDbObject") {
                message = string.Format(SR.ExportObject, DbForgeUtils.GetStringResourceByType(e.SubGroupName, false), e.ObjectName);
                this.logFile.WriteLine(message);
            }
            if (e.GroupName == "OnProgressOutputData") {
                message = string.Format(SR.ExportedData, e.ObjectName, e.IndexFrom);
                this.logFile.WriteLine(message);
            }
        }

        private void ddlGenerator_ObjectDdlGenerated(object sender, ObjectDdlGeneratedEventArgs e) {
            if (this.CancelRequested)
                return;
            this.OnObjectDdlGenerated(e);
        }

        /// <summary>
        /// Marks the error handled and passes back the user's choice, so the generator follows that
        /// choice; it was created with UseDefaultErrorHandler off.
        /// </summary>
        private void ddlGenerator_Error(object sender, DbObjectErrorEventArgs e) {
            e.Handled = true;
            e.Action = OnError(new SchemaExportErrorEventArgs("OperationDataBackup", e.DbObjects, e.Exception, ErrorAction.Cancel));
        }

        /// <summary>
        /// Cancellation is noticed on progress callbacks too, so a long DDL generation stops
        /// without waiting for the next object.
        /// </summary>
        private void ddlGenerator_Progress(object sender, DescribeProgressEventArgs e) {
            if (this.CancelRequested) {
                this.DdlGenerator.Abort();
                return;
            }
            this.progressPercent = e.Position;
            this.OnProgress(e.OwnerName, e.ObjectName, e.GroupName, e.SubGroupName, this.GetTotalPercent(), 0, e.IndexFrom, e.IndexTo);
        }

        /// <summary>
        /// Compares paths case-insensitively, so different casing of the current output file's path
        /// still matches.
        /// </summary>
        private bool IsCurrentOutputFile(string file) {
            return string.Compare(file, this.FileName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void dbObjectDescriber_Error(object sender, DbObjectErrorEventArgs e) {
            e.Action = OnError(new SchemaExportErrorEventArgs("OperationDdlGenerate", e.DbObjects, e.Exception, ErrorAction.Cancel));
        }

        /// <summary>
        /// The default keeps the provider-specific value object; providers may choose one of the
        /// Retrieve helpers below per column.
        /// </summary>
        protected virtual object RetrieveProviderSpecificValue(IList<IDbColumn> supportedColumns, DbDataReader reader, int field) {
            return reader.GetProviderSpecificValue(field);
        }

        /// <summary>
        /// Only variable-length columns add their actual size, 2 bytes per character, to the buffer
        /// estimate on top of the fixed per-row estimate. isVarLengthColumn must be filled for
        /// every field index read.
        /// </summary>
        protected object RetrieveAsString(DbDataReader reader, int field) {
            string res = reader.GetString(field);
            if (res != null && res != string.Empty && this.isVarLengthColumn[field])
                this.currentBufferSize += res.Length * 2;
            return res;
        }

        /// <summary>
        /// Adds the byte length of variable-length binary values to the buffer estimate.
        /// </summary>
        protected object RetrieveAsBinGetVal(DbDataReader reader, int field) {
            byte[] res = ((byte[])reader.GetValue(field));
            if (this.isVarLengthColumn[field])
                this.currentBufferSize += res.Length;
            return res;
        }

        /// <summary>
        /// The first GetBytes call with a null buffer returns the total length; the second call
        /// reads that many bytes. A zero-length value yields an empty array without a second read.
        /// </summary>
        protected object RetrieveAsBytes(DbDataReader reader, int field) {
            int bufferSize = Convert.ToInt32(reader.GetBytes(field, 0, null, 0, 0));
            byte[] buffer = new byte[bufferSize];
            if (bufferSize > 0)
                reader.GetBytes(field, 0, buffer, 0, bufferSize);
            return buffer;
        }

        protected object RetrieveAsNonSpecific(DbDataReader reader, int field) {
            return reader.GetValue(field);
        }

        /// <summary>
        /// A comma decimal separator becomes a dot, so "12,5" is written as "12.5".
        /// </summary>
        protected object RetrieveNumberAsString(DbDataReader reader, int field) {
            return reader.GetString(field).Replace(',', '.');
        }

        protected virtual void InitializeConnection() {
            this.Command.Connection = this.connectionSupport.LockIDbConnection(null);
        }

        protected virtual void ReleaseConnection() {
            if (this.command.Connection != null)
                this.connectionSupport.UnlockIDbConnection(this.command.Connection, false);
        }

        /// <summary>
        /// Kills the connection asynchronously when the provider supports it and detaches it from
        /// the command, then cancels the command. Any failure is logged and traced, and the reader
        /// is closed even then, with close errors swallowed.
        /// </summary>
        protected virtual void AbortReader(IDataReader reader, IDbCommandExtension command) {
            try {
                if (this.ConnectionSupport.SupportKillIDbConnection) {
                    this.ConnectionSupport.KillIDbConnectionAsync(command.Connection, null, null);
                    command.Connection = null;
                }
                command.Cancel();
            }
            catch (Exception e) {
                if (this.logFile != null)
                    this.logFile.WriteError(e.Message);
                Tracer.WriteException(e);
            }
            finally {
                if (reader != null && !reader.IsClosed) {
                    try {
                        reader.Close();
                    } catch { // Do not show any problems with illegal thread while closing reader
                    }
                }
            }
        }

        /// <summary>
        /// Yields a single schema/criteria pair; a non-null name list is copied to an array. A null
        /// list yields null criteria, meaning all objects. DescribeObjects counts every pair after
        /// the first as an extra progress step.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, string[]>> GetCriteria(string groupName, IList<string> list, string schemaName) {
            if (list == null)
                yield return new KeyValuePair<string, string[]>(schemaName, null);
            else {
                String[] result = new string[list.Count];
                list.CopyTo(result, 0);
                yield return new KeyValuePair<string, string[]>(schemaName, result);
            }
            yield break;
        }

        /// <summary>
        /// Takes every schema info group the database reports and keeps only those that
        /// SchemaExportGroup admits for the given phase.
        /// </summary>
        protected virtual IList<string> GetSchemaInfoGroups(IDbObject dbDatabase, SubTaskTypes subTaskType) {
            List<string> result = new List<string>(((IDbObjectDescriberHost)dbDatabase).GetSchemaInfoGroups(null));
            result.RemoveAll(delegate (string group) { return !this.SchemaExportGroup(group, subTaskType); });
            return result;
        }

        protected virtual void OnDescribeCompleted() {
        }

        protected virtual void OnGroupDescribeCompleted(string group, IList<IDbObject> describedObjects) {
        }

        /// <summary>
        /// Writes the CREATE DATABASE script and server-scope objects such as logins ahead of the
        /// other objects. The database is described first. IncludeUseDatabase is switched off while
        /// writing CREATE DATABASE and restored only after both writes, so when both occur the
        /// server-scope write also runs with it off.
        /// </summary>
        protected virtual void SchemaExportServerScopeObjects(SubTaskTypes subTaskType, IComparisonService comparisonService, 
          IDbObject dbDatabase, List<IDbObject> serverScopeDescribedObjects) {

            dbDatabase.Describe(subTaskType == SubTaskTypes.SchemaBeforeData, null);
            object originalIncludeUseDatabase = ComparisonOptions.GetValue("IncludeUseDatabase");
            if (DbForgeUtils.GetOptionValue<bool>(ComparisonOptions, "ScriptCreateDatabase", false)) {
                ComparisonOptions.SetValue("IncludeUseDatabase", false);
                comparisonService.WriteAlterScript(this.currentSchemaWriter, new List<IDbObject>(1) { dbDatabase }, 
                  null, ComparisonOptions, true, false, true);
            }

            if (serverScopeDescribedObjects.Count > 0) {
                comparisonService.WriteAlterScript(this.currentSchemaWriter, serverScopeDescribedObjects, null, ComparisonOptions, true, false, true);
            }
            ComparisonOptions.SetValue("IncludeUseDatabase", originalIncludeUseDatabase);

            // The database and its server-scope objects together count as one processed object.
            TotalProcessedObjects += 1;
        }

        SchemaExportOperation schemaReceiver;

        /// <summary>
        /// The producer thread's entry point. It runs the comparison path (schema before data,
        /// data, then schema after data unless this is a Data export) or the DDL-generator path
        /// followed by data. It then adds the closing items. Whatever happens, the connection is
        /// released and, even if that fails, the last buffer is unlocked.
        /// </summary>
        private void RunSchemaExport() {
            this.schemaExportBuffer = this.LockNextBuffer(this.schemaExportBuffer);
            // Only the comparison path attaches the connection here; the other path attached it in
            // InitializeDdlGenerator.
            if (this.IsComparisonServiceUsed)
                this.InitializeConnection();
            try {
                this.PreSchemaExport();
                if (this.IsComparisonServiceUsed) {
                    this.SchemaExportInternalPart(SubTaskTypes.SchemaBeforeData);
                    this.SchemaExportData();
                    if (this.schemaExportTemplate.Mode != SchemaExportMode.Data)
                        this.SchemaExportInternalPart(SubTaskTypes.SchemaAfterData);
                }
                else {
                    this.SchemaExportInternalFunctionalPart();
                    this.SchemaExportData();
                }
                this.PostSchemaExport();
            }
            catch {
                // Any failure cancels the whole operation before rethrowing, and the rethrown
                // exception reaches schemaReceiver_Failed, which stores it for OnFinish.
                this.Cancel();
                throw;
            }
            finally {
                this.subTaskType = SubTaskTypes.None;
                try {
                    this.ReleaseConnection();
                }
                finally {
                    this.UnlockLastBuffer();
                }
            }
        }

        /// <summary>
        /// Sets the Data phase even in Metadata mode so that progress maps correctly, then returns
        /// early there. Otherwise the tables are sorted by dependencies and exported, followed by
        /// EndOfDml.
        /// </summary>
        private void SchemaExportData() {
            this.subTaskType = SubTaskTypes.Data;
            this.CheckCanceled();
            if (this.schemaExportTemplate.Mode == SchemaExportMode.Metadata)
                return;
            if (this.schemaExportTemplate.Mode == SchemaExportMode.All || this.schemaExportTemplate.Mode == SchemaExportMode.Data)
                this.tablesToExportData = this.GetOrderedTables(this.tablesToExportData);
            this.SchemaExportTablesData(this.tablesToExportData);

            this.WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.EndOfDml, null));
        }

        /// <summary>
        /// tableCounter doubles as the progress counter for GetDataPercent, so it advances only
        /// after each table is fully written.
        /// </summary>
        protected virtual void SchemaExportTablesData(IList<IDbTable> tablesToExportData) {
            tableCounter = 0;
            while (tablesToExportData != null && tableCounter < tablesToExportData.Count) {
                this.SchemaExportTableData(tablesToExportData[tableCounter]);
                tableCounter++;
            }
        }

        /// <summary>
        /// Groups the tables by object type for the provider's dependency sorter and unwraps the
        /// sorted nodes back into tables. Fewer than two tables need no sorting.
        /// </summary>
        private IList<IDbTable> GetOrderedTables(IList<IDbTable> list) {
            if (this.tablesToExportData == null || list.Count < 2)
                return list;
            Dictionary<string, IList<IDependencySortProvider>> allNodes = new Dictionary<string, IList<IDependencySortProvider>>();
            foreach (IDbTable dbTable in list) {
                if (!allNodes.Keys.Contains(dbTable.ObjectType))
                    allNodes[dbTable.ObjectType] = new List<IDependencySortProvider>();
                allNodes[dbTable.ObjectType].Add((IDependencySortProvider)dbTable);
            }

            var container = ServiceManager.Container[this.providerId];
            IDependencySorter sorter = container.Resolve<IDependencySorter>(container, null);
            IList<IDependencySortProvider> result = sorter.SortByDependencies(allNodes).ConvertAll<IDependencySortProvider>(
                delegate (IDependencySortProvider element) { return (IDependencySortProvider)(IDbObject)element; });
            List<IDbTable> orderedTables = new List<IDbTable>();
            foreach (IDependencySortProvider nextNode in result) {
                orderedTables.Add((IDbTable)nextNode.SortEntity);
            }
            return orderedTables;
        }

        /// <summary>
        /// Maps each admitted group to the names selected for it, or to null when the group was not
        /// listed or nothing was selected. The database must exist.
        /// </summary>
        private IDictionary<string, IList<string>> GetSchemaInfoGroupsList(SubTaskTypes subTaskType) {
            IDictionary<string, IList<string>> result = new Dictionary<string, IList<string>>();
            IDbObject dbDatabase = this.ConnectionSupport.FindDatabase(
              this.SchemaExportTemplate.Database, null);
            if (dbDatabase == null)
                throw new NotExistedException(this.SchemaExportTemplate.Database);

            foreach (string group in this.GetSchemaInfoGroups(dbDatabase, subTaskType)) {
                IList<string> items = (this.SchemaExportTemplate.DatabaseObjects != null && this.SchemaExportTemplate.DatabaseObjects.ContainsKey(group)) ?
                    this.SchemaExportTemplate.DatabaseObjects[group] : null;
                result.Add(new KeyValuePair<string, IList<string>>(group, items));
            }
            return result;
        }

        /// <summary>
        /// Decides which object groups a comparison-path phase scripts. In All mode, triggers and
        /// DDL triggers move after the data. In Metadata mode, triggers are scripted before the
        /// data with their tables and DDL triggers after. Data mode describes only tables.
        /// Application roles and the types rejected by SkipCollectionItem are always excluded.
        /// </summary>
        private bool SchemaExportGroup(string group, SubTaskTypes subTaskType) {
            if (this.SkipCollectionItem(group, null))
                return false;
            if (group == "ApplicationRole")
                return false;

            switch (this.schemaExportTemplate.Mode) {
                case SchemaExportMode.All:
                    if (subTaskType == SubTaskTypes.SchemaBeforeData) {
                        return group != "Trigger" && group != "DdlTrigger" && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey(group));
                    }
                    else if (subTaskType == SubTaskTypes.SchemaAfterData) {
                        // Triggers are kept when table DML triggers are not ignored and tables are
                        // in scope, or when INSTEAD OF triggers are not ignored and views are in
                        // scope.
                        if (group == "Trigger")
                            return (!ComparisonOptions.GetValue<bool>("IgnoreTableDMLTriggers") && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey("Table")))
                                || (!ComparisonOptions.GetValue<bool>("IgnoreInsteadOfTriggers") && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey("View")));
                        else
                            return group == "DdlTrigger" && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey(group));
                    }
                    break;
                case SchemaExportMode.Metadata:
                    if (subTaskType == SubTaskTypes.SchemaBeforeData) {
                        if (group == "Trigger")
                            return (!ComparisonOptions.GetValue<bool>("IgnoreTableDMLTriggers") && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey("Table")))
                                || (!ComparisonOptions.GetValue<bool>("IgnoreInsteadOfTriggers") && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey("View")));
                        else if (group == "DdlTrigger")
                            return false;
                        else
                            return this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey(group);
                    }
                    else if (subTaskType == SubTaskTypes.SchemaAfterData) {
                        return group == "DdlTrigger" && (this.SchemaExportTemplate.DatabaseObjects == null || this.SchemaExportTemplate.DatabaseObjects.ContainsKey(group));
                    }
                    break;
                case SchemaExportMode.Data:
                    if (subTaskType == SubTaskTypes.SchemaBeforeData)
                        return group == "Table";
                    break;
            }
            return false;
        }

        /// <summary>
        /// Runs one schema phase through the comparison service. It describes the phase's objects,
        /// optionally decrypts them, writes the phase-specific prelude, then scripts the described
        /// objects. In Data mode, tables are only described so that DescribeObjects can queue them
        /// for data, and no DDL is written.
        /// </summary>
        private void SchemaExportInternalPart(SubTaskTypes subTaskType) {
            this.subTaskType = subTaskType;
            IComparisonService comparisonService = ServiceManager.GetContainer(this.providerId).Resolve<IComparisonService>();
            IDbObject dbDatabase = null;
            if (this.schemaExportTemplate.Mode != SchemaExportMode.Data) {
                dbDatabase = this.ConnectionSupport.FindDatabase(
                    this.SchemaExportTemplate.Database, null);
                if (dbDatabase == null)
                    throw new NotExistedException(this.SchemaExportTemplate.Database);
            }

            // The comparison service writes through this TextWriter, whose callbacks turn every
            // string and char into SchemaExportReaderItem records.
            if (this.currentSchemaWriter == null)
                this.currentSchemaWriter = new CallbackTextWriter(this.writer.Encoding,
                    new Action<string, bool>(this.WriteSchemaExportBuffer), new Action<char>(this.WriteSchemaExportBuffer));

            List<IDbObject> describedObjects = new List<IDbObject>();
            List<IDbObject> serverScopeDescribedObjects = new List<IDbObject>();
            this.TotalProcessedObjects += this.DescribeObjects(subTaskType, describedObjects, serverScopeDescribedObjects);

            IOptionGroup options = this.schemaExportTemplate.Options;
            if (options.IsOptionSupported("DecryptEncryptedObjects") && options.GetValue<bool>("DecryptEncryptedObjects")) {
                ISourceObjectDecryptor decryptor = ServiceManager.GetContainer(this.providerId).Resolve<ISourceObjectDecryptor>();
                decryptor.DecryptObjects(this.SchemaExportTemplate.Database, describedObjects, this.ConnectionSupport);
            }

            // BeginScript is written before anything else, even when no objects are described, so
            // the consumer always opens the script.
            if (subTaskType == SubTaskTypes.SchemaBeforeData) {
                this.WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.BeginScript, null));

                if (this.schemaExportTemplate.Mode != SchemaExportMode.Data && (DbForgeUtils.GetOptionValue<bool>(this.ComparisonOptions, "ScriptCreateDatabase", false)
                  || serverScopeDescribedObjects.Count > 0)) {
                    SchemaExportServerScopeObjects(subTaskType, comparisonService, dbDatabase, serverScopeDescribedObjects);
                    serverScopeDescribedObjects = null;
                }
            }
            else {
                // Writes the pairs prepared by SeparateForeignKeys after the data: each original
                // table with its foreign keys in the first list and its clone without them in the
                // second, plus the database in both. The script for the held-back foreign keys
                // therefore comes after the data.
                if (this.objectsToCreateSecondCall != null) {
                    if (this.objectsToCreateSecondCall.Count > 0 || this.objectsToExcludeSecondCall.Count > 0) {
                        this.objectsToCreateSecondCall.Add(dbDatabase);
                        this.objectsToExcludeSecondCall.Add(dbDatabase);
                        comparisonService.WriteAlterScript(this.currentSchemaWriter,
                          this.objectsToCreateSecondCall, this.objectsToExcludeSecondCall, this.ComparisonOptions, true, false, true);
                        this.objectsToCreateSecondCall = this.objectsToExcludeSecondCall = null;
                    }
                }
            }

            if (describedObjects.Count == 0)
                return;

            // The database goes first in the objects list and alone in the second list argument; a
            // cancel requested during description stops the run before the write.
            if (this.schemaExportTemplate.Mode == SchemaExportMode.Metadata || this.schemaExportTemplate.Mode == SchemaExportMode.All) {
                describedObjects.Insert(0, dbDatabase);
                List<IDbObject> onlyForUse = new List<IDbObject>(1) { dbDatabase };
                if (this.CancelRequested)
                    throw new OperationCanceledException();
                comparisonService.WriteAlterScript(currentSchemaWriter, describedObjects, onlyForUse, this.ComparisonOptions, true, false, true);
            }
        }

        /// <summary>
        /// Describes each admitted group and routes the results. Logins become server-scope
        /// objects, triggers are matched to owners, tables may lose their foreign keys, and the
        /// rest is scripted. Tables and views are recorded for the data pass and for trigger
        /// matching. this.subTaskType was set to the same phase by SchemaExportInternalPart.
        /// </summary>
        private int DescribeObjects(SubTaskTypes subTaskType, List<IDbObject> describedObjects, List<IDbObject> serverScopeDescribedObjects) {
            int totalCount = 0;
            IDictionary<string, IList<string>> collectionList = this.GetSchemaInfoGroupsList(this.subTaskType);

            int totalRowsOverall = collectionList.Count;
            int itemRow = 0;
            EventHandler<DescribeProgressEventArgs> describeProgress =
                delegate (object sender, DescribeProgressEventArgs e) {
                    // Spreads each group's 0–100 position over its slot. With 4 groups, the second
                    // group at 50 percent gives 1/4·100 + 50/4 = 37.
                    this.progressPercent = (int)(((float)itemRow / totalRowsOverall * 100) + (float)e.Position / totalRowsOverall);
                    this.OnProgress(e.OwnerName, e.ObjectName, e.GroupName, e.SubGroupName,
                        this.GetTotalPercent(), 0, e.IndexFrom, e.IndexTo);
                };
            DbObjectDescriber.Progress += describeProgress;
            if (this.objectsToExcludeSecondCall == null) {
                this.objectsToExcludeSecondCall = new List<IDbObject>();
                this.objectsToCreateSecondCall = new List<IDbObject>();
            }
            foreach (KeyValuePair<string, IList<string>> pair in collectionList) {
                IList<string> items = (pair.Value == null || pair.Value.Count == 0) ? null : pair.Value;

                int chunk = 0;
                foreach (KeyValuePair<string, string[]> partlySchemaAndCriteria in this.GetCriteria(pair.Key, items, null)) {
                    if (chunk++ > 0)
                        totalRowsOverall++;

                    this.dbObjectDescriber.CacheObjects = false;
                    this.dbObjectDescriber.GroupName = pair.Key;
                    this.dbObjectDescriber.SchemaCriteria = partlySchemaAndCriteria.Key;
                    this.dbObjectDescriber.Criteria = partlySchemaAndCriteria.Value;
                    this.dbObjectDescriber.Invoke();

                    itemRow++;
                    if (this.dbObjectDescriber.CancelRequested)
                        throw new OperationCanceledException();

                    this.OnGroupDescribeCompleted(pair.Key, this.dbObjectDescriber.DescribedObjects);
                    // Filtering by SkipChildrenItem happens only when a whole group was described,
                    // not a subset by criteria; the loop walks backward so removals don't shift
                    // unvisited items.
                    if (this.dbObjectDescriber.SchemaCriteria == null) // All objects are described, not part of them - so we can check SkipChildren.
                        for (int i = this.dbObjectDescriber.DescribedObjects.Count - 1; this.dbObjectDescriber.SchemaCriteria == null && i >= 0; i--)
                            if (this.SkipChildrenItem(pair.Key, this.dbObjectDescriber.DescribedObjects[i]))
                                this.dbObjectDescriber.DescribedObjects.RemoveAt(i);

                    if (this.schemaExportTemplate.Mode == SchemaExportMode.All && subTaskType == SubTaskTypes.SchemaBeforeData && this.CreateForeignKeysAfterDml && pair.Key == "Table") {
                        this.SeparateForeignKeys(this.dbObjectDescriber.DescribedObjects, this.objectsToCreateSecondCall, this.objectsToExcludeSecondCall);
                        describedObjects.AddRange(this.dbObjectDescriber.DescribedObjects);
                        totalCount += this.dbObjectDescriber.DescribedObjects.Count;
                    }
                    else if (((this.schemaExportTemplate.Mode == SchemaExportMode.All && this.subTaskType == SubTaskTypes.SchemaAfterData) ||
                      (this.schemaExportTemplate.Mode == SchemaExportMode.Metadata && this.subTaskType == SubTaskTypes.SchemaBeforeData)) && pair.Key == "Trigger") {
                        // Triggers are matched only against tables and views recorded by an
                        // earlier group of this run. If none exist yet, the trigger group adds
                        // nothing.
                        if (this.triggerOwnerTables != null) {
                            bool moveTriggersToTables = this.schemaExportTemplate.Mode == SchemaExportMode.Metadata && this.subTaskType == SubTaskTypes.SchemaBeforeData;
                            List<IDbObject> triggers = new List<IDbObject>();
                            totalCount += AttachTriggers(this.dbObjectDescriber.DescribedObjects, triggerOwnerTables, triggers, moveTriggersToTables);
                            describedObjects.AddRange(triggers);
                        }
                    }
                    else {
                        if (pair.Key == "Login")
                            serverScopeDescribedObjects.AddRange(this.dbObjectDescriber.DescribedObjects);
                        else
                            describedObjects.AddRange(this.dbObjectDescriber.DescribedObjects);
                        totalCount += this.dbObjectDescriber.DescribedObjects.Count;
                    }
                    if (this.subTaskType == SubTaskTypes.SchemaBeforeData) {
                        switch (pair.Key) {
                            case "Table":
                                this.tablesToExportData = this.tablesToExportData ?? new List<IDbTable>();
                                this.triggerOwnerTables = this.triggerOwnerTables ?? new List<IDbTable>();
                                IDbTable[] newTables = this.dbObjectDescriber.DescribedObjects.Cast<IDbTable>().ToArray();
                                ListExtensions.AddRange<IDbTable>(this.tablesToExportData, newTables);
                                ListExtensions.AddRange<IDbTable>(this.triggerOwnerTables, newTables);
                                break;
                            case "View":
                                this.triggerOwnerTables = this.triggerOwnerTables ?? new List<IDbTable>();
                                ListExtensions.AddRange<IDbTable>(this.triggerOwnerTables, this.dbObjectDescriber.DescribedObjects.Cast<IDbTable>().ToArray());
                                break;
                        }
                    }
                }
            }
            OnDescribeCompleted();
            DbObjectDescriber.Progress -= describeProgress;
            return totalCount;
        }

        /// <summary>
        /// Matches triggers to owners by name and schema, ignoring case, for triggers on tables or
        /// views. In move mode each trigger is added once to its owner's Triggers, so it is
        /// scripted with that owner; otherwise it is collected for separate scripting. Returns the
        /// number of matches.
        /// </summary>
        private int AttachTriggers(IList<IDbObject> describedObjects, IList<IDbTable> triggerOwnerTables, List<IDbObject> triggers, bool moveTriggersToTables) {
            int attachedTriggers = 0;
            for (int t = 0; t < triggerOwnerTables.Count; t++) {
                IDbTable triggerOwnerTable = triggerOwnerTables[t];
                for (int i = 0; i < describedObjects.Count; i++) {
                    DbTrigger trigger = (DbTrigger)describedObjects[i];
                    bool same = trigger != null &&
                        (trigger.TableObjectType == "Table" || trigger.TableObjectType == "View") &&
                        string.Compare(triggerOwnerTable.Name, trigger.TableName, StringComparison.OrdinalIgnoreCase) == 0 &&
                        string.Compare(triggerOwnerTable.SchemaName, trigger.SchemaName, StringComparison.OrdinalIgnoreCase) == 0;
                    if (same) {
                        attachedTriggers++;
                        if (moveTriggersToTables) {
                            if (triggerOwnerTable.Triggers.IndexOf(trigger) == -1) {
                                trigger.OwnerObject = triggerOwnerTable as DbObject;
                                triggerOwnerTable.Triggers.Add(trigger);
                            }
                        }
                        else
                            triggers.Add(trigger);
                    }
                }
            }
            return attachedTriggers;
        }

        /// <summary>
        /// For each table with foreign keys, a clone without them replaces the table in the
        /// described list, and the original goes to objectsToCreate. j walks the original
        /// constraints while k follows the clone's shrinking list: for [PK, FK, FK, UQ], both
        /// removals hit clone index 1, leaving [PK, UQ].
        /// </summary>
        private void SeparateForeignKeys(IList<IDbObject> tables, IList<IDbObject> objectsToCreate, IList<IDbObject> objectsToExclude) {
            for (int i = 0; i < tables.Count; i++) {
                IDbObject objTable = tables[i];
                if (objTable.ObjectType != "Table")
                    continue;
                DbTable table = (DbTable)objTable;
                DbTable clonedTable = null;

                for (int j = 0, k = 0; j < table.Constraints.Count; j++, k++) {
                    IDbObject objConstraint = table.Constraints[j];
                    if (objConstraint.ObjectType == "ForeignKey") {
                        if (clonedTable == null)
                            clonedTable = (DbTable)table.Clone();
                        clonedTable.Constraints.RemoveAt(k--);
                    }
                }

                if (clonedTable != null) {
                    objectsToExclude.Add(clonedTable);
                    objectsToCreate.Add(table);
                    tables[i] = clonedTable;
                }
            }
        }

        /// <summary>
        /// A DbException from DDL generation ends the run only if the user answers Cancel; any
        /// other answer continues with the data.
        /// </summary>
        private void SchemaExportInternalFunctionalPart() {
            try {
                this.DdlGenerator.GenerateDdl();
            }
            catch (DbException ex) {
                ErrorAction action = OnError(new SchemaExportErrorEventArgs("OperationDdlGenerate", new IDbObject[] { }, ex, ErrorAction.Cancel));
                if (action == ErrorAction.Cancel)
                    throw;
            }
        }

        /// <summary>
        /// Writes a table header (optionally commented) and the NewTableDataInfo marker, then reads
        /// the rows. A DbException offers a retry, which reopens the reader and starts reading
        /// again; Cancel rethrows; other answers move on to the next table.
        /// </summary>
        private void SchemaExportTableData(IDbTable table) {
            string validatedTableName = this.NameConverter.Validate(table.Name,
              ValidateOptions.FullProhibitedWords | ValidateOptions.SpecificCharsAndFirstLetter);

            this.WriteSchemaExportBuffer(Environment.NewLine, false);
            if (this.schemaExportTemplate.Options.GetValue<bool>("GenerateComments")) {
                this.WriteSchemaExportBuffer(string.Format(CultureInfo.CurrentCulture, SR.CommentTableData,
                    DbForgeUtils.TrimObjectName(this.schemaExportTemplate.Options.GetValue<bool>("UseSchemaNamePrefix") ? table.FullName : validatedTableName
                )), false);
            }
            WriteSchemaExportBuffer(new SchemaExportReaderItem(table, validatedTableName));

            for (; ; ) {
                this.CheckCanceled();
                IDataReader reader = this.OpenTableReader(table);
                try {
                    if (reader != null) {
                        try {
                            SchemaExportReader(table, (DbDataReader)reader);
                        }
                        catch (OperationCanceledException) {
                            AbortReader(reader, this.Command);
                            reader = null;
                            throw;
                        }
                        finally {
                            if (reader != null && !reader.IsClosed)
                                reader.Close();
                        }
                    }
                }
                catch (DbException ex) {
                    ErrorAction action = OnError(new SchemaExportErrorEventArgs("OperationDataBackup", new IDbObject[] { table }, ex, ErrorAction.Retry));
                    if (action == ErrorAction.Cancel)
                        throw;
                    if (action == ErrorAction.Retry)
                        continue;
                }
                break;
            }
        }

        /// <summary>
        /// Produces one Data record per row between the NewTableDataInfo marker and EndOfTableData,
        /// with commit blocks and throttled progress. An empty table gets no insert block at all:
        /// its marker is removed if it is still in the buffer being filled, and a "no data" note is
        /// written instead.
        /// </summary>
        private void SchemaExportReader(IDbTable table, DbDataReader reader) {
            if (!reader.Read()) {
                if (this.schemaExportBuffer != null)
                    for (int index = this.schemaExportBuffer.Count - 1; index >= 0; index--)
                        if (this.schemaExportBuffer[index].ItemType == ReaderItemType.NewTableDataInfo) {
                            this.schemaExportBuffer.RemoveAt(index);
                            break;
                        }
                this.WriteSchemaExportBuffer(string.Format(CultureInfo.CurrentCulture, SR.NoData, table.FullName), false);
                return;
            }
            try {
                this.CheckCanceled();
                this.PreSchemaExportTableData(table);
                currentTableTotalRows = GetRowsCount(table);
                currentTableProcessedRows = 0;
                int rowPercentOld = 0;
                int rowPercent;
                int timeNow;
                long rowSize = AnalyzeRowSize(this.tableReaderColumns);
                retrieveDataMethods.Clear();
                bool raiseProgress;
                do {
                    this.CheckCanceled();
                    // Commit blocks open before rows 1, N+1, 2N+1 and so on, and close after rows
                    // N, 2N and so on. With N = 500 and 1,200 rows, the final block closes in the
                    // finally clause after row 1,200.
                    if (this.PlaceCommitAfterOption != 0 && currentTableProcessedRows % this.PlaceCommitAfterOption == 0)
                        BeginCommit();
                    object[] row = new object[reader.FieldCount];
                    for (int field = 0; field < reader.FieldCount; field++)
                        row[field] = RetrieveProviderSpecificValue(this.tableReaderColumns, reader, field);
                    currentBufferSize += rowSize;
                    this.WriteSchemaExportBuffer(new SchemaExportReaderItem(row));
                    currentTableProcessedRows++;
                    rowPercent = GetTotalPercent();
                    timeNow = Environment.TickCount;
                    // Progress fires at most once per second, and only when the percentage changed
                    // or on every 100th row; Math.Abs keeps the comparison working when TickCount
                    // wraps.
                    raiseProgress = (rowPercentOld != rowPercent || (currentTableProcessedRows % 100) == 0)
                        && Math.Abs(timeNow - lastProgressTickCount) >= 1000;
                    if (raiseProgress) {
                        OnProgress(this.SchemaExportTemplate.Database, table.Name, "TableData", string.Empty, rowPercent,
                            GetRowPercent(), currentTableProcessedRows, currentTableTotalRows);
                        lastProgressTickCount = timeNow;
                        rowPercentOld = rowPercent;
                    }
                    if (PlaceCommitAfterOption != 0 && currentTableProcessedRows % PlaceCommitAfterOption == 0)
                        EndCommit();
                    this.CheckCanceled();
                }
                while (reader.Read());
                OnProgress(this.SchemaExportTemplate.Database, table.Name, "OnProgressOutputData", string.Empty, this.GetTotalPercent(), 100,
                    currentTableProcessedRows, currentTableTotalRows);

                this.TotalProcessedRows += currentTableProcessedRows;
            }
            finally {
                // Always closes the table's block, even after a failure, so the consumer's insert
                // block is ended. An open commit block is closed as well.
                this.WriteSchemaExportBuffer(new SchemaExportReaderItem(ReaderItemType.EndOfTableData, null));
                if (commit)
                    EndCommit();
                if (this.TotalProcessedRows > 0)
                    this.PostSchemaExportTableData(table);
            }
        }

        /// <summary>
        /// The base methods only track whether a block is open; providers override them to emit the
        /// actual commit statements.
        /// </summary>
        protected virtual void BeginCommit() {
            this.commit = true;
        }

        protected virtual void EndCommit() {
            this.commit = false;
        }

        /// <summary>
        /// Rebuilds tableReaderColumns, which SchemaExportReader uses for the row size estimate and
        /// for value retrieval. On failure, Cancel throws OperationCanceledException and Retry
        /// tries again; otherwise an error comment goes into the script and, for Ignore and
        /// IgnoreAll, null is returned so the table is skipped.
        /// </summary>
        private IDataReader OpenTableReader(IDbTable table) {
            tableReaderColumns.Clear();
            GetNumberOfSupportedColumns(table, this.tableReaderColumns);
            for (; ; ) {
                this.CheckCanceled();
                try {
                    return QueryHelper.ExecuteReader(this.command, this.GetSelectSqlForReader(table.FullName,
                        this.tableReaderColumns, table), table.ServerInformation);
                }
                catch (Exception e) {
                    SchemaExportErrorEventArgs args = new SchemaExportErrorEventArgs(
                        "OperationDataBackup", new IDbObject[] { table }, e, ErrorAction.Retry);
                    ErrorAction action = OnError(args);
                    if (action == ErrorAction.Cancel)
                        throw new OperationCanceledException();
                    if (action == ErrorAction.Retry)
                        continue;
                    WriteSchemaExportBuffer(Environment.NewLine, false);
                    WriteSchemaExportBuffer(MiscUtils.CommentString(string.Format(CultureInfo.CurrentCulture,
                        DbErrorsRes.GenerateDataBackupError, table.Name, e.Message), commentString), false);
                    if (action == ErrorAction.IgnoreAll || action == ErrorAction.Ignore)
                        return null;
                }
            }
        }

        /// <summary>
        /// Uses fresh DmlParameters rather than the shared CurrentDmlParameters, so building the
        /// SELECT on the producer thread never touches the instance the consumer uses for inserts.
        /// </summary>
        private string GetSelectSqlForReader(string dbTableName, IList<IDbColumn> supportedColumns, IDbTable dbTable) {
            DmlParameters dmlParameters = this.CreateDmlParameters();
            if (supportedColumns.Count != dbTable.Columns.Count)
                dmlParameters.ObjectColumnsCount = dbTable.Columns.Count;
            dmlParameters.ObjectFullName = dbTableName;
            List<DmlColumnInfo> columns = new List<DmlColumnInfo>(supportedColumns.Count);

            foreach (IDbColumn column in supportedColumns) {
                columns.Add(new DmlColumnInfo(this.NameConverter.Validate(column.Name, ValidateOptions.FullProhibitedWords |
                  ValidateOptions.SpecificCharsAndFirstLetter), column.DataType.Name, column.DataType.Name, null));
            }
            return this.DmlGeneratorReader.GenerateSelect(dmlParameters, columns);
        }

        /// <summary>
        /// Counts the included columns and, when a list is given, appends them to it; a null list
        /// only counts.
        /// </summary>
        private int GetNumberOfSupportedColumns(IDbTable table, IList<IDbColumn> itemsTo) {
            int count = 0;
            for (int i = 0; i < table.Columns.Count; i++) {
                if (this.IncludeColumnInSchemaExportTableData(table.Columns[i])) {
                    count++;
                    if (itemsTo != null)
                        itemsTo.Add(table.Columns[i]);
                }
            }
            return count;
        }

        /// <summary>
        /// Throws OperationCanceledException, which unwinds the producer through RunSchemaExport's
        /// catch and cancel.
        /// </summary>
        protected void CheckCanceled() {
            if (this.CancelRequested)
                throw new OperationCanceledException();
        }

        #endregion SchemaExport

        #region Private members

        /// <summary>
        /// Threshold for the estimated bytes in one item buffer, 5,242,880, compared against
        /// currentBufferSize.
        /// </summary>
        private int maxSchemaExportBufferSize = 5 * 1024 * 1024;
        private IDdlGenerator ddlGenerator;
        private IDmlGenerator dmlGeneratorReader;
        private ICodeFormatter formatter;
        protected const string commentString = "-- ";
        /// <summary>
        /// A rough size estimate, not an exact count: 2 bytes per text character, the per-row
        /// estimate, plus the actual sizes of variable-length values.
        /// </summary>
        protected long currentBufferSize;
        /// <summary>
        /// Indexed by reader field number; providers fill it so the Retrieve helpers know which
        /// values to add to the estimate.
        /// </summary>
        protected List<bool> isVarLengthColumn = new List<bool>();
        private ICollection<string> filePaths;
        private SubTaskTypes subTaskType;
        private CallbackTextWriter currentSchemaWriter;
        private int progressPercent;
        private long currentTableTotalRows;
        private long currentTableProcessedRows;
        /// <summary>
        /// TickCount of the last row-progress event; starting at 0, it lets the first event fire
        /// once a second has passed on the tick clock.
        /// </summary>
        private int lastProgressTickCount;

        private IDbObjectDescriber dbObjectDescriber;
        /// <summary>
        /// The CharList currently being filled by the consumer. It is null until the first
        /// CheckOutputBuffer and is replaced on each hand-over to the writer.
        /// </summary>
        private CharList builder;
        /// <summary>
        /// Cleared at the start of each table's rows by SchemaExportReader, for providers that
        /// build per-column retrieval lists.
        /// </summary>
        protected List<RetrieveDataMethod> retrieveDataMethods = new List<RetrieveDataMethod>();

        /// <summary>
        /// Guards lazy creation of the DDL generator against a concurrent abort in DoCancel.
        /// </summary>
        private object thisLock = new object();

        private IList<IDbColumn> tableReaderColumns = new List<IDbColumn>();
        private int tableCounter;

        /// <summary>
        /// Filled by SeparateForeignKeys during the before-data phase and cleared once written
        /// after the data. The create list holds the originals with their foreign keys, and the
        /// exclude list holds their clones without them.
        /// </summary>
        private List<IDbObject> objectsToCreateSecondCall;
        private List<IDbObject> objectsToExcludeSecondCall;
        /// <summary>
        /// Tables and views described before the data, used as candidate owners in AttachTriggers.
        /// </summary>
        private IList<IDbTable> triggerOwnerTables;
        /// <summary>
        /// Tables queued for the data pass, filled by DDL events or by description, and sorted by
        /// dependencies in SchemaExportData.
        /// </summary>
        private IList<IDbTable> tablesToExportData;
        /// <summary>
        /// The item buffer the producer is currently filling; it is replaced by LockNextBuffer once
        /// its estimate passes the threshold.
        /// </summary>
        private IList<SchemaExportReaderItem> schemaExportBuffer;
        private IList<string> beforePostDDLStatements;
        /// <summary>
        /// True while a commit block is open, so the finally clause in SchemaExportReader can close
        /// it.
        /// </summary>
        private bool commit;

        /// <summary>
        /// Maps each object type to the requested names not yet seen in generated DDL; whatever
        /// remains at the end is reported as a warning.
        /// </summary>
        private Dictionary<string, IList<string>> foundNotFoundDbObjectNames;

        /// <summary>
        /// For each supported column of the current table, the index of its type's entry in
        /// statistic.
        /// </summary>
        private int[] columnsStatisticOffsets;
        #endregion
    }
}
