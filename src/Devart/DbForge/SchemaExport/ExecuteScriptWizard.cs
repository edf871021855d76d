/*
 * Runs a SQL script file against a chosen connection as an asynchronous, non-modal wizard with
 * three pages: file and connection, progress, and finish. DoExecuteInternal resolves a Restore
 * object from the provider's container, configures it from the wizard's settings, subscribes to
 * its events and starts it. The event handlers share errorCount and errorMessage. They feed
 * progress to the wizard, prompt on script errors, and on Done set the result state, write the
 * output summary and raise execution done. The finish page then reads header, result and checkbox
 * texts from the same error state, and AfterWork opens the script, its folder or the already open
 * document.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.Shell.Controls;
using Devart.Shell.Wizards;
using Devart.DbForge.Resources;
using Devart.DbForge.UI;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.Utils;
using Devart.DbForge.Wizards;
using System.Windows.Forms;
using Devart.DbForge.DbObjects;

namespace Devart.DbForge.SchemaExport
{
    /// <summary>
    /// Class, represents wizard, that executes script
    /// </summary>
    public class ExecuteScriptWizard : SchemaWizard
    {
        /// <summary>
        /// Format string for progress reports, built by InitProgressMessage; OnRestoreProgress
        /// passes it to String.Format with the progress value as the only argument.
        /// </summary>
        protected string progressMessage = String.Empty;

        /// <summary>
        /// Null means no recorded failure. It is reset at the start of each run, set by Abort,
        /// fatal or cancelled errors and the Failed event, and read to choose the finish texts and
        /// the output summary.
        /// </summary>
        protected string errorMessage;
        /// <summary>
        /// Incremented once per Error event, including errors that are ignored automatically.
        /// </summary>
        protected int errorCount;
        /// <summary>
        /// Header of the "General" output group opened in OutputMessage(true), built in
        /// InitProgressMessage.
        /// </summary>
        protected string restoreBeginHeader;
        /// <summary>
        /// Set when the input file has the extension ".zip". Path.GetExtension is compared with ==,
        /// so the match is case-sensitive. It switches the finish checkbox texts and makes
        /// AfterWork open the containing folder instead of the file.
        /// </summary>
        protected bool openFolderAfterError;

        private string databaceCaption;
        private string password;
        private bool createDb;
        /// <summary>
        /// Created per run in DoExecuteInternal; its events are detached in OnRestoreDone and again
        /// in Dispose when it is still set.
        /// </summary>
        private Restore restore;
        /// <summary>
        /// Cached on first read by the Icon property.
        /// </summary>
        private Icon targetIcon;

        /// <summary>
        /// Initializes a new instance of the ExecuteScriptWizard class
        /// </summary>
        public ExecuteScriptWizard()
        {
            Name = "ExecuteScriptWizard";
            Caption = SR.ExecuteScriptWizard_Caption;
            // Non-modal, so OutputMessage does not activate the output window; the same header
            // image id is passed to the command-line editor form.
            IsModal = false;
            actionText = SR.ExecuteScriptWizard_ActionText;
            needsNavigationButtons = false;
            HeaderImageId = 810;
            MinimalSizeCorrection = new System.Drawing.Point(0, -50);
        }

        /// <summary>
        /// Dispose resources, that were used by wizard
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached before the Restore is disposed, so it no longer holds
            // references back to this wizard.
            if (disposing && restore != null)
            {
                SetRestoreEvents(false);
                restore.Dispose();
                restore = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns whether the wizard is sizable
        /// </summary>
        public override bool Sizable
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowSaveToCommandLine
        {
            get
            {
                // Command-line export is offered only when the "SchemaExportCmd" feature is
                // available and the shell is not the SqlDocument IDE type.
                return ServiceManager.Features.IsAvailable("SchemaExportCmd") &&
                    ServiceManager.Shell.IdeType != Devart.Shell.IdeType.SqlDocument;
            }
        }

        /// <summary>
        /// Saves wizards settings as command line parameters
        /// </summary>
        public override void SaveAsCommandLine()
        {
            // Saving the current page first moves its edits into FileName, DatabaseName and
            // FileEncoding before they are copied into the settings below.
            CurrentPage.SaveState();
            CmdSettingsEditorForm commandSettingsEditorFrom = new CmdSettingsEditorForm(base.Container, 810, UISR.ExecuteScript);
            ExecuteCommandLineParameters settings = new ExecuteCommandLineParameters();
            settings.Connection = ConnectionSupport;
            // The "as in script" placeholder becomes an empty string, meaning no database is
            // specified on the command line.
            settings.DatabaseName = DatabaseName != ProviderSR.AsInScript ? DatabaseName : string.Empty;
            settings.InputFile = FileName;
            settings.Encoding = FileEncoding;
            ExecuteCmdEditorBuilder commandSettingsBuilder = new ExecuteCmdEditorBuilder(Container, settings);
            commandSettingsEditorFrom.Initialize(commandSettingsBuilder);
            commandSettingsEditorFrom.SetHelpKeyword(DbHelpKeywords.ExecuteScriptCommandLine);
            commandSettingsEditorFrom.ShowDialog();
        }

        /// <summary>
        /// Returns whether the navigation is supported
        /// </summary>
        public override bool IsNavigationSupported
        {
            get
            {
                return true;
            }
        }

        public string DatabaseCaption
        {
            get
            {
                return databaceCaption;
            }
            set
            {
                databaceCaption = value;
            }
        }

        /// <summary>
        /// Passed to Restore.SetFileInfo together with the file name and encoding when execution
        /// starts.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Base wizard never allows database creation; derived wizards may override this.
        /// </summary>
        public virtual bool AllowDatabaseCreation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// createDb is copied to Restore.CreateDbIfNotExists in DoExecuteInternal.
        /// </summary>
        internal bool GetCreateDbIfNotExists()
        {
            return createDb;
        }

        internal void SetCreateDbIfNotExists(bool value)
        {
            createDb = value;
        }

        /// <summary>
        /// Text used to close the output group in OutputMessage(false).
        /// </summary>
        protected virtual string OutputDoneMessage
        {
            get
            {
                return ProviderSR.ExecutionFinished;
            }
        }

        protected override bool IsAsynchronous
        {
            get { return true; }
        }

        protected override Icon Icon
        {
            get
            {
                if (targetIcon == null)
                {
                    targetIcon = Resources.Resources.ExecuteScriptIcon;
                }
                return targetIcon;
            }
        }

        /// <summary>
        /// True only when the run produced an error and FileUtils.GetFileLength(FileName) is at
        /// most 50. For example, errorCount 0 with a null errorMessage gives false whatever the
        /// file length.
        /// </summary>
        protected bool FinalCheckBoxVisible
        {
            get
            {
                return (errorCount != 0 || !String.IsNullOrEmpty(errorMessage)) &&
                    (FileUtils.GetFileLength(FileName) <= 50);
            }
        }

        protected virtual bool InitDatabase
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The open-result checkbox stays disabled when the script is already open as a document,
        /// since AfterWork then activates that document instead.
        /// </summary>
        private bool EnableOpenResultCheckBox
        {
            get
            {
                return alreadyOpenedDoc == null && FinalCheckBoxVisible;
            }
        }

        /// <summary>
        /// The virtual texts below feed GetFinalHeaderText, the Abort confirmation and the file
        /// page description, so derived wizards can reword them without changing the logic.
        /// </summary>
        protected virtual string ExecutionAbortedText
        {
            get
            {
                return SR.UserAbort;
            }
        }

        protected virtual string ExecutionSucceededText
        {
            get
            {
                return SR.ExecuteScriptFinishPage_Successfully;
            }
        }

        protected virtual string ExecutionFailedText
        {
            get
            {
                return SR.ExecuteScriptFinishPage_Failed;
            }
        }

        protected virtual string ExecutionAbortPartText
        {
            get
            {
                return SR.FileExecution;
            }
        }

        protected virtual string FilePageDescription
        {
            get
            {
                return SR.ExecuteScriptFilePage_Description;
            }
        }

        /// <summary>
        /// Register wizard pages, that will be displayed in this wizard
        /// </summary>
        protected override void RegisterPages()
        {
            // Registration order gives the page sequence: file and connection, then progress, then
            // finish.
            RegisterPage(typeof(ExecuteScriptConnectionPage), "PageExecuteScriptFile",
                SR.ExecuteScriptFilePage_Caption, FilePageDescription, DbHelpKeywords.ExecuteScriptFilePage);
            RegisterPage(typeof(ProgressPage), "PageProgress", SR.ExecuteScriptProgressPage_Caption,
                SR.ProgressPage_Description, DbHelpKeywords.ExecuteScriptFilePage);
            RegisterPage(typeof(FinishPage), "PageFinish", SR.FinishPage_Caption, DbStringsRes.FinishPage_Description, DbHelpKeywords.ExecuteScriptFilePage);
        }

        /// <summary>
        /// Create wizard page using registered pages
        /// </summary>
        protected override WizardPage CreatePage()
        {
            // The connection page gets this wizard's InitDatabase flag at creation, before it is
            // shown.
            WizardPage page = base.CreatePage();
            ExecuteScriptConnectionPage connectionPage = page as ExecuteScriptConnectionPage;
            if (connectionPage != null)
            {
                connectionPage.InitDatabase = InitDatabase;
            }
            return page;
        }

        protected override bool CanShowPage(bool forward, string currentPageId, string candidateId)
        {
            // Moving forward is always allowed; only backward moves are left to the base rules.
            return forward || base.CanShowPage(forward, currentPageId, candidateId);
        }

        /// <summary>
        /// Returns given page UISequenceStep by given page Id
        /// </summary>
        protected override UISequenceSteps GetUISequenceStep(string pageId)
        {
            // Maps the two page ids of this wizard to their sequence steps; any other id, such as
            // the finish page, falls back to the base mapping.
            if (pageId == "PageExecuteScriptFile")
                return UISequenceSteps.Connection;
            if (pageId == "PageProgress")
                return UISequenceSteps.Progress;
            else
                return base.GetUISequenceStep(pageId);
        }

        protected virtual void InitProgressMessage()
        {
            // Braces in the path are doubled because the string is later used as a format string.
            // For example, "C:\s{1}.sql" becomes "C:\s{{1}}.sql" and prints literally. The path is
            // shortened by FileUtils.GetShortPath with 150 as its limit.
            progressMessage = FileUtils.GetShortPath(FileName, 150).Replace("{", "{{").Replace("}", "}}") + Environment.NewLine + SR.ExecutingScript;
            restoreBeginHeader = String.Format(SR.SqlDocument_ExecutionStarted, ConnectionSupport.DataConnection.Name);
        }

        protected override void DoExecuteInternal()
        {
            // The order matters: the error state is reset and the messages are built before
            // OutputMessage(true) reads restoreBeginHeader, and handlers are attached before Start
            // so no event is missed.
            restore = ServiceManager.GetContainer(ConnectionSupport.Provider).Resolve<Restore>();
            restore.Moniker = Caption;
            restore.ConnectionSupport = ConnectionSupport;
            // With the "as in script" placeholder, Restore.Database is left as Restore sets it.
            if (DatabaseName != ProviderSR.AsInScript)
            {
                restore.Database = DatabaseName;
            }
            restore.CreateDbIfNotExists = createDb;
            restore.SetFileInfo(FileName, FileEncoding, Password);
            errorMessage = null;
            // Clears error-list entries for this file left from an earlier run.
            ServiceManager.ErrorList.RemoveErrors(FileName);
            InitProgressMessage();
            OutputMessage(true);
            SetRestoreEvents(true);
            if (Path.GetExtension(FileName) == ".zip")
            {
                openFolderAfterError = true;
            }
            restore.Start(false);
        }

        public override void Abort()
        {
            // Before execution starts the wizard aborts without asking; once running, the user
            // must confirm, and only then is the Restore cancelled.
            if (!base.ExecutionStarted || ServiceManager.Messages.AskQuestion(this.Window, String.Format(SR.AbortQuestion, ExecutionAbortPartText)))
            {
                base.Abort();
                // Marks the failure as a user abort; OnRestoreDone and OutputMessage treat this
                // value specially.
                errorMessage = SR.UserAbort;
                if (base.ExecutionStarted)
                {
                    restore.Cancel();
                }
            }
        }

        public override bool IsPropertySupported(string propertyName)
        {
            // The open-result properties are always supported; the description only when the
            // checkbox is visible.
            switch (propertyName)
            {
                case "EnabledOpenResult":
                case "VisibleOpenResult":
                case "OpenResult":
                case "OpenResultText":
                    return true;
                case "OpenResultDescription":
                    return FinalCheckBoxVisible;
                default:
                    return base.IsPropertySupported(propertyName);
            }
        }

        public override object GetProperty(string propertyName)
        {
            if (propertyName == "VisibleOpenResult")
                return FinalCheckBoxVisible;
            if (propertyName == "EnabledOpenResult")
                return EnableOpenResultCheckBox;
            // The checkbox text and description follow openFolderAfterError: folder wording for
            // ".zip" input, file wording otherwise.
            if (propertyName == "OpenResultText")
            {
                if (!openFolderAfterError)
                    return SR.OpenSourceFile;
                else
                    return SR.OpenFolderAfterImport;
            }
            if (propertyName == "OpenResultDescription")
            {
                if (!openFolderAfterError)
                    return SR.RestoreFinishPage_CheckOpenScript;
                else
                    return SR.RestoreFinishPage_CheckOpenFolder;
            }
            return base.GetProperty(propertyName);
        }

        /// <summary>
        /// Returns finish header text
        /// </summary>
        protected override string GetFinalHeaderText()
        {
            // Precedence: aborted, then success when there is neither a message nor a counted
            // error, otherwise failed.
            if (base.Aborted)
                return ExecutionAbortedText;
            if (string.IsNullOrEmpty(errorMessage) && errorCount == 0)
                return ExecutionSucceededText;
            return ExecutionFailedText;
        }

        /// <summary>
        /// Returns finish result text
        /// </summary>
        protected override string GetFinalResultText()
        {
            // With no message the text reports the error count, capped for display. For example,
            // 1500 errors show "1000+" and 3 show "3".
            if (string.IsNullOrEmpty(errorMessage))
                return String.Format(CultureInfo.CurrentCulture, DbStringsRes.FinishPage_MessageErrorsOccured, errorCount >= 1000 ? "1000+" : errorCount.ToString());
            // With a message and more than one error the user is sent to the output window. With
            // exactly one error, or none, the message itself is shown unless the wizard was
            // aborted, which gives an empty text.
            if (errorCount > 1)
                return SR.RestoreFinishPage_RestoreFailSeeOutputMsg;
            if (!Aborted)
                return errorMessage;
            return string.Empty;
        }

        protected override void AfterWork(bool success)
        {
            base.AfterWork(success);

            // If the script is open as a document, each entry of the shared error list is marked
            // on it under the list's SyncRoot lock, and that window is brought forward.
            alreadyOpenedDoc = FindDocument();

            if (alreadyOpenedDoc != null)
            {
                lock (ServiceManager.ErrorList.SyncRoot)
                {
                    for (int i = 0; i < ServiceManager.ErrorList.Count; i++)
                    {
                        ConnectedDocument doc = (ConnectedDocument)alreadyOpenedDoc;
                        doc.CreateErrorMarker(ServiceManager.ErrorList[i]);
                    }
                }
                alreadyOpenedDoc.Window.Activate();
            }
            else if (OpenResultFile)
            {
                if (openFolderAfterError)
                {
                    System.Diagnostics.Process.Start(Path.GetDirectoryName(FileName));
                }
                else
                {
                    ISqlDocument doc = (ISqlDocument)ServiceManager.Documents.CreateDocument(FileName, "Code", Guid.Empty, false, null, null, null, false);
                    IDocumentWindow window = ServiceManager.Windows.CreateDocumentWindow(doc);
                    window.Activate();
                }
            }
        }

        /// <summary>
        /// Checks page validity, returns true if page is valid
        /// </summary>
        protected override bool IsPageValid(string pageId)
        {
            // Base validation runs first; the file and connection checks below apply only to the
            // file page.
            if (!base.IsPageValid(pageId))
                return false;

            if (pageId == "PageExecuteScriptFile")
            {
                try
                {
                    // The file must resolve to an existing file. An ArgumentException from path
                    // handling is reported and also blocks the page.
                    if (FileUtils.ValidatePath(ref fileName, null, ValidatePathOptions.CheckFileExists, null) != ValidatePathResult.File)
                    {
                        ServiceManager.Messages.ShowWarning(null, string.Format(CultureInfo.CurrentCulture, ErrorsRes.FileNotExists, fileName));
                        return false;
                    }
                    // Remembers the script's directory in the registry under "DbImportFolder".
                    RegUtils.SetDirectoryToRegistry(Path.GetDirectoryName(fileName), "DbImportFolder");
                }
                catch (ArgumentException ae)
                {
                    ServiceManager.HandleException(this, new MessageException(ae.Message, ae));
                    return false;
                }

                if (!CheckConnection())
                    return false;

                // An open copy of the script is saved before execution. An unmodified one is saved
                // without asking, a modified one only if the user agrees, and refusing keeps the
                // wizard on this page.
                alreadyOpenedDoc = FindDocument();
                if (alreadyOpenedDoc != null)
                {
                    if (alreadyOpenedDoc.Modified == false || ServiceManager.Messages.AskQuestion(null, string.Format(SR.BackupWizard_SaveAndProceed, FileName)))
                    {
                        ServiceManager.Documents.SaveDocument(alreadyOpenedDoc, Shell.SaveOptions.None, null);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected override bool IsWizardValid()
        {
            if (base.IsWizardValid())
            {
                // Opening the file with a StreamReader confirms it can be read; the reader is
                // always closed in finally. Only ArgumentException and IOException become
                // warnings, and other exceptions propagate.
                StreamReader reader = null;
                try
                {
                    reader = new StreamReader(this.FileName);
                    return true;
                }
                catch (ArgumentException ae)
                {
                    ServiceManager.Messages.ShowWarning(Window, ae.Message);
                    return false;
                }
                catch (IOException ioe)
                {
                    ServiceManager.Messages.ShowWarning(Window, ioe.Message);
                    return false;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
            return false;
        }

        protected virtual void OutputMessage(bool start)
        {
            // Start opens a "General" output group with the header and the file name and turns
            // scrolling on.
            if (start)
            {
                if (IsModal)
                {
                    ServiceManager.Output.Window.Activate();
                }

                ServiceManager.Output.SetScroll("General", true);
                ServiceManager.Output.StartGroup("General", restoreBeginHeader, false);
                ServiceManager.Output.OutputString("General", String.Format(SR.RestoringFile, this.FileName), false);
            }
            else
            {
                // At the end a user abort adds the abort line, and an empty or null message adds
                // the error-count report with the same "1000+" cap. Any other message adds neither
                // line, and the group is always closed.
                if (errorMessage != null && errorMessage == SR.UserAbort)
                    ServiceManager.Output.OutputString("General", String.Format(SR.AbortMessage), false);
                if (errorMessage == null || errorMessage == string.Empty)
                    ServiceManager.Output.OutputString("General", String.Format(SR.ReportMessage, errorCount >= 1000 ? "1000+" : errorCount.ToString()), false);

                ServiceManager.Output.EndGroup("General", OutputDoneMessage, false);
            }
        }

        internal void SetProvider(Guid provider)
        {
            // An empty provider guid is rejected with ArgumentException.
            if (provider == Guid.Empty)
                throw new ArgumentException("The provider guid can not be empty.");
            base.Provider = provider;
        }

        private void SetRestoreEvents(bool assign)
        {
            // Attaches or detaches the same five handlers, so each call with true must be matched
            // by one with false.
            if (assign)
            {
                restore.Progress += OnRestoreProgress;
                restore.Error += OnRestoreError;
                restore.Failed += OnRestoreFailed;
                restore.Done += OnRestoreDone;
                restore.Completed += OnRestoreCompleted;
            }
            else
            {
                restore.Error -= OnRestoreError;
                restore.Progress -= OnRestoreProgress;
                restore.Failed -= OnRestoreFailed;
                restore.Done -= OnRestoreDone;
                restore.Completed -= OnRestoreCompleted;
            }
        }

        private void OnRestoreProgress(object sender, ProgressEventArgs e)
        {
            // The progress value is truncated to int for the wizard's progress, and its full value
            // is passed as the argument when formatting progressMessage.
            OnProgress(new WizardProgressEventArgs((int)e.Progress,
                                                   String.Format(CultureInfo.InvariantCulture, progressMessage, e.Progress)));
        }

        private void OnRestoreError(object sender, SchemaExportErrorEventArgs e)
        {
            errorCount++;

            // A fatal error, or one already answered with Cancel, records the message, shows it,
            // and forces Cancel to stop execution.
            if (ConnectionSupport.IsFatalError(e.Exception) || (e.DialogResult == ErrorAction.Cancel))
            {
                errorMessage = e.Exception.Message;
                ServiceManager.Messages.ShowError(null, e.Exception.Message);
                e.DialogResult = ErrorAction.Cancel;
                return;
            }

            // Once any error has been ignored, all later errors are ignored without prompting.
            ignoreAll = ignoreAll || e.DialogResult == ErrorAction.Ignore;
            if (ignoreAll)
            {
                e.DialogResult = ErrorAction.Ignore;
                return;
            }
            string question;
            // The prompt includes line and position only when LinePosition is positive.
            if (e.LinePosition > 0)
            {
                question = String.Format(CultureInfo.CurrentCulture, DbErrorsRes.AskIgnoreErrorWithPosition, e.Exception.Message, e.LineNumber, e.LinePosition);
            }
            else
            {
                question = String.Format(CultureInfo.CurrentCulture, DbErrorsRes.AskIgnoreError, e.Exception.Message);
            }
            // A related database object is passed only when exactly one is attached to the error.
            IDbObject dbObject = (e.DbObjects != null && e.DbObjects.Length == 1) ? e.DbObjects[0] : null;
            e.DialogResult = AskQuestion(e.Exception.Message, dbObject, question, ignoreAll, allowRetry);
            // On Cancel the recorded message uses the same position rule as the prompt; choosing
            // Ignore turns on silent ignoring for the rest of the run.
            if (e.DialogResult == ErrorAction.Cancel)
            {
                if (e.LinePosition > 0)
                {
                    errorMessage = String.Format(CultureInfo.CurrentCulture, SR.ErrorWithPosition, e.LineNumber, e.LinePosition, e.Exception.Message);
                }
                else
                {
                    errorMessage = String.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorGeneral, e.Exception.Message);
                }
            }
            else if (e.DialogResult == ErrorAction.Ignore)
            {
                ignoreAll = true;
            }
        }

        private void OnRestoreCompleted(object sender, Devart.Shell.AsyncOperationEventArgs e)
        {
            // After completion, if the connection belongs to a hierarchy, the first data
            // connection with the same name has its parent hierarchy refreshed.
            if (ConnectionSupport.Hierarchy != null)
            {
                IDataConnectionService dataConnService = ServiceManager.GetService<IDataConnectionService>();
                foreach (IDataConnection dataConnection in dataConnService)
                {
                    if (dataConnection.Name == ConnectionSupport.DataConnection.Name)
                    {
                        dataConnection.ParentHierarchy.StartRefresh(dataConnection);
                        break;
                    }
                }
            }
        }

        private void OnRestoreDone(object sender, AsyncOperationEventArgs e)
        {
            // Handlers are detached first, so no further Restore events reach the wizard.
            if (restore != null)
            {
                SetRestoreEvents(false);
            }

            // A processing error takes priority over abort. For example, a run aborted after two
            // ignored errors has errorCount 2 and is marked ProcessingError, not Aborted.
            if ((!string.IsNullOrEmpty(errorMessage) && errorMessage != SR.UserAbort) || errorCount > 0)
            {
                wizardResult.State |= WizardResultState.ProcessingError;
            }
            else if (base.Aborted || ((IAsyncOperation)sender).CancelRequested)
            {
                wizardResult.State |= WizardResultState.Aborted;
            }

            // The output summary must be written before ExecutionDone is raised, since it reads
            // errorMessage and errorCount.
            OutputMessage(false);
            OnExecutionDone(new WizardExecutionDoneEventArgs());
        }

        private void OnRestoreFailed(object sender, AsyncExceptionEventArgs e)
        {
            // Cancellation is not recorded as a failure, so an abort keeps errorMessage as set by
            // Abort.
            if (e.Exception != null && !(e.Exception is OperationCanceledException))
            {
                errorMessage = e.Exception.Message;
            }
        }
    }
}
