// Stand-in for the IDE shell's wizard framework: pages registered by id and shown in a modal form with
// Back, Next, the action button and Cancel; execution on the progress page, the result on the finish page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Devart.Shell
{
  /// <summary>The steps of a wizard's sequence; Wizard.Steps holds those of the pages shown so far.</summary>
  [Flags]
  public enum UISequenceSteps
  {
    None = 0,
    Connection = 1,
    Page3 = 2,
    StandalonePage1 = 4,
    StandalonePage3 = 8,
    StandalonePage4 = 16,
    Progress = 32,
    ProcessScale = 64,
    FinishPage = 128
  }

  public interface IWizard
  {
    bool IsPropertySupported(string propertyName);
    object GetProperty(string propertyName);
    void SetProperty(string propertyName, object value);
    void SetButtonsState(Wizards.WizardButtons buttons, bool enabled);
    void Execute();
  }
}

namespace Devart.Shell.Wizards
{
  [Flags]
  public enum WizardButtons
  {
    Back = 1,
    Continue = 2,
    Cancel = 4,
    All = Back | Continue | Cancel
  }

  [Flags]
  public enum WizardResultState
  {
    None = 0,
    Error = 1,
    Warnings = 2,
    ProcessingError = 4,
    Aborted = 8
  }

  /// <summary>What the finish page shows: a header, a text and the state.</summary>
  public class WizardResult
  {
    public string Summary { get; set; }
    public string Description { get; set; }
    public WizardResultState State { get; set; }
  }

  public class WizardProgressEventArgs : EventArgs
  {
    public WizardProgressEventArgs(int globalProgress, string text) : this(globalProgress, text, -1, null)
    {
    }

    public WizardProgressEventArgs(int globalProgress, string text, int localProgress, string localText)
    {
      GlobalProgress = globalProgress;
      Text = text;
      LocalProgress = localProgress;
      LocalText = localText;
    }

    public int GlobalProgress { get; private set; }
    public string Text { get; private set; }
    public int LocalProgress { get; private set; }
    public string LocalText { get; private set; }
  }

  public class WizardExecutionDoneEventArgs : EventArgs
  {
    public WizardExecutionDoneEventArgs()
    {
    }

    public WizardExecutionDoneEventArgs(Exception exception, bool cancelled)
    {
      Exception = exception;
      Cancelled = cancelled;
    }

    public Exception Exception { get; private set; }
    public bool Cancelled { get; private set; }
  }

  /// <summary>A page of a wizard. LoadState fills it (reloading on the first show and after NextTimeReload), SaveState writes it back.</summary>
  public class WizardPage : UserControl
  {
    bool reload = true;
    bool loading;
    bool canContinue = true;

    public WizardPage()
    {
    }

    public WizardPage(IWizard wizard)
    {
      Wizard = wizard;
      Size = new Size(497, 268);
    }

    public IWizard Wizard { get; private set; }
    public string Id { get; internal set; }
    public string Caption { get; internal set; }
    public string Description { get; internal set; }
    public string HelpKeyword { get; internal set; }

    protected bool IsLoading => loading;

    /// <summary>Whether the wizard may go on from this page; UpdateButtons applies it.</summary>
    protected virtual bool CanContinue
    {
      get { return canContinue; }
      set { canContinue = value; UpdateButtons(); }
    }

    public void LoadState()
    {
      loading = true;
      try
      {
        LoadStateInternal(reload);
        reload = false;
      }
      finally
      {
        loading = false;
      }
      UpdateButtons();
    }

    protected virtual void LoadStateInternal(bool reload)
    {
    }

    public virtual void SaveState()
    {
    }

    /// <summary>Makes the next LoadState a reload.</summary>
    protected internal void NextTimeReload() => reload = true;

    protected virtual void UpdateButtons()
    {
      if (Wizard != null && !loading)
        Wizard.SetButtonsState(WizardButtons.Continue, CanContinue);
    }
  }

  /// <summary>Shows the progress the wizard reports through OnProgress.</summary>
  public class ProgressPage : WizardPage
  {
    readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
    readonly Label lbText = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 60 };
    readonly ProgressBar localBar = new ProgressBar { Dock = DockStyle.Top, Height = 12, Visible = false };

    public ProgressPage(IWizard wizard) : base(wizard)
    {
      Controls.Add(localBar);
      Controls.Add(lbText);
      Controls.Add(progressBar);
      Padding = new Padding(16);
    }

    internal void SetProgress(WizardProgressEventArgs e)
    {
      progressBar.Value = Math.Max(0, Math.Min(100, e.GlobalProgress));
      if (e.Text != null)
        lbText.Text = e.Text;
      localBar.Visible = e.LocalProgress >= 0;
      if (e.LocalProgress >= 0)
        localBar.Value = Math.Max(0, Math.Min(100, e.LocalProgress));
    }
  }

  /// <summary>
  /// Shows the wizard's result. When the wizard supports "OpenResult", a check box (text "OpenResultText",
  /// shown and enabled by "VisibleOpenResult" and "EnabledOpenResult") sets it back on SaveState; a button
  /// opens the log file when LogFilePath is set.
  /// </summary>
  public class FinishPage : WizardPage
  {
    protected TableLayoutPanel tlPageLayout;
    readonly Label lbSummary = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Margin = new Padding(3, 3, 3, 8) };
    readonly Label lbDescription = new Label { AutoSize = true, MaximumSize = new Size(460, 0) };
    readonly CheckBox chkOpenResult = new CheckBox { AutoSize = true, Visible = false };
    readonly Label lbOpenResultDescription = new Label { AutoSize = true, MaximumSize = new Size(460, 0), Visible = false };
    readonly Button btnOpenLog = new Button { Text = "Open Log File", AutoSize = true, Visible = false };
    string logFilePath;

    public FinishPage(IWizard wizard) : base(wizard)
    {
      tlPageLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, GrowStyle = TableLayoutPanelGrowStyle.AddRows, AutoScroll = true };
      tlPageLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 8));
      tlPageLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      tlPageLayout.Controls.Add(lbSummary, 1, 0);
      tlPageLayout.Controls.Add(lbDescription, 1, 1);
      tlPageLayout.Controls.Add(chkOpenResult, 1, 2);
      tlPageLayout.Controls.Add(lbOpenResultDescription, 1, 3);
      tlPageLayout.Controls.Add(btnOpenLog, 1, 4);
      btnOpenLog.Click += (s, e) => ServiceManager.UIShell.OpenEditor(logFilePath, "Code", Guid.Empty, null, null, null, true);
      Controls.Add(tlPageLayout);
    }

    public string SummaryText => lbSummary.Text;
    public string ResultText => lbDescription.Text;
    public CheckBox OpenResultCheckBox => chkOpenResult;

    public string LogFilePath
    {
      set
      {
        logFilePath = value;
        btnOpenLog.Visible = !string.IsNullOrEmpty(value) && (!Wizard.IsPropertySupported("ShowLogFileVisible") || (bool)Wizard.GetProperty("ShowLogFileVisible"));
      }
    }

    public bool OpenLogFileButtonEnabled
    {
      set { btnOpenLog.Enabled = value && File.Exists(logFilePath); }
    }

    protected override void LoadStateInternal(bool reload)
    {
      base.LoadStateInternal(reload);
      // This cast ties FinishPage to the Wizard class of this stub, so a page built on another
      // IWizard throws here.
      WizardResult result = ((Wizard)Wizard).Result;
      lbSummary.Text = result.Summary;
      lbDescription.Text = result.Description;
      bool open = Wizard.IsPropertySupported("OpenResult");
      chkOpenResult.Visible = open && (!Wizard.IsPropertySupported("VisibleOpenResult") || (bool)Wizard.GetProperty("VisibleOpenResult"));
      chkOpenResult.Enabled = !Wizard.IsPropertySupported("EnabledOpenResult") || (bool)Wizard.GetProperty("EnabledOpenResult");
      if (open)
      {
        chkOpenResult.Text = Wizard.IsPropertySupported("OpenResultText") ? (string)Wizard.GetProperty("OpenResultText") : "Open the result";
        chkOpenResult.Checked = (bool)Wizard.GetProperty("OpenResult");
      }
      lbOpenResultDescription.Visible = chkOpenResult.Visible && Wizard.IsPropertySupported("OpenResultDescription");
      if (lbOpenResultDescription.Visible)
        lbOpenResultDescription.Text = (string)Wizard.GetProperty("OpenResultDescription");
    }

    public override void SaveState()
    {
      base.SaveState();
      if (chkOpenResult.Visible)
        Wizard.SetProperty("OpenResult", chkOpenResult.Checked && chkOpenResult.Enabled);
    }
  }

  /// <summary>
  /// A wizard: RegisterPages registers its pages by id; Execute shows them in a modal form. Next and Back go
  /// to the next page CanShowPage allows (the progress and finish pages only come with execution); leaving a
  /// page needs IsPageValid. The action button validates the page and the wizard, shows the progress page
  /// and runs DoExecuteInternal (on a worker thread when IsAsynchronous); OnExecutionDone shows the finish
  /// page; closing the form after execution calls AfterWork.
  /// </summary>
  public abstract class Wizard : IWizard, IDisposable
  {
    class PageInfo
    {
      public Type Type;
      public string Id, Caption, Description, HelpKeyword;
      public WizardPage Page;
    }

    readonly List<PageInfo> pages = new List<PageInfo>();
    PageInfo creating;
    PageInfo current;
    WizardForm form;
    bool executionDone;

    protected WizardResult wizardResult = new WizardResult();
    protected string actionText = "&Execute";
    protected bool needsNavigationButtons = true;

    public string Caption { get; set; }
    public string Name { get; set; }
    public int HeaderImageId { get; set; }
    public bool IsModal { get; set; } = true;
    public Point MinimalSizeCorrection { get; set; }
    public IWin32Window Window => form;
    public WizardPage CurrentPage => current?.Page;
    public string CurrentPageId => current?.Id;
    public bool ExecutionStarted { get; private set; }
    public bool Aborted { get; private set; }
    /// <summary>True once the action button was pressed: moving on then leads to the progress page.</summary>
    public bool ImmediateExecution { get; private set; }
    public UISequenceSteps Steps { get; private set; }
    public bool Modified { get; private set; }

    internal WizardResult Result => wizardResult;

    public virtual bool IsPropertySupported(string propertyName) => false;

    public virtual object GetProperty(string propertyName)
    {
      // The base wizard supports no property, so any name throws. FinishPage checks
      // IsPropertySupported before each GetProperty call.
      throw new ArgumentException(string.Format("The wizard {0} has no property '{1}'.", Name, propertyName), nameof(propertyName));
    }

    public virtual void SetProperty(string propertyName, object value)
    {
      throw new ArgumentException(string.Format("The wizard {0} has no property '{1}'.", Name, propertyName), nameof(propertyName));
    }

    public virtual bool IsNavigationSupported => true;
    public virtual bool Sizable => false;
    protected virtual bool AllowSaveToCommandLine => false;
    protected virtual bool AllowSaveTemplate => false;
    protected virtual string SaveTemplateCaption => "Save &Project...";
    protected virtual bool IsAsynchronous => false;
    protected virtual Icon Icon => null;

    public virtual void SaveAsCommandLine()
    {
    }

    protected virtual void SaveTemplate()
    {
    }

    protected virtual void SetResultMessages()
    {
    }

    protected virtual void RegisterPages()
    {
    }

    protected abstract void DoExecuteInternal();

    protected virtual void ChangeSequenceInternal()
    {
    }

    protected virtual bool CanExecuteNow() => true;

    protected virtual bool CanShowPage(bool forward, string currentPageId, string candidateId) => true;

    protected virtual UISequenceSteps GetUISequenceStep(string pageId)
    {
      // This stub maps steps only by page type and position. Progress and finish pages go by type,
      // index 0 gives Connection, index 2 or more gives Page3, and index 1 gives None. The
      // Standalone and ProcessScale steps are never produced.
      int index = pages.FindIndex(p => p.Id == pageId);
      if (index < 0)
        return UISequenceSteps.None;
      if (typeof(ProgressPage).IsAssignableFrom(pages[index].Type))
        return UISequenceSteps.Progress;
      if (typeof(FinishPage).IsAssignableFrom(pages[index].Type))
        return UISequenceSteps.FinishPage;
      return index == 0 ? UISequenceSteps.Connection : index >= 2 ? UISequenceSteps.Page3 : UISequenceSteps.None;
    }

    protected virtual bool IsPageValid(string pageId) => true;

    protected virtual bool IsWizardValid() => true;

    protected virtual void AfterWork(bool success)
    {
    }

    /// <summary>Asks to cancel: before execution the form closes; a running execution goes on to its end.</summary>
    public virtual void Abort()
    {
      // During execution only Aborted is set. The stub does not interrupt DoExecuteInternal, which
      // has to check Aborted itself. OnExecutionDone then adds Aborted to the result state.
      Aborted = true;
      if (!ExecutionStarted)
        form?.Close();
    }

    protected void RegisterPage(Type pageType, string id, string caption, string description, string helpKeyword)
    {
      pages.Add(new PageInfo { Type = pageType, Id = id, Caption = caption, Description = description, HelpKeyword = helpKeyword });
    }

    /// <summary>Creates the page being shown; a wizard may adjust it.</summary>
    protected virtual WizardPage CreatePage()
    {
      var page = (WizardPage)Activator.CreateInstance(creating.Type, this);
      page.Id = creating.Id;
      page.Caption = creating.Caption;
      page.Description = creating.Description;
      page.HelpKeyword = creating.HelpKeyword;
      return page;
    }

    /// <summary>The pages named reload their state when next shown.</summary>
    protected void ForcePagesReload(string[] ids)
    {
      foreach (PageInfo info in pages)
        if (info.Page != null && Array.IndexOf(ids, info.Id) >= 0)
          info.Page.NextTimeReload();
    }

    public void ChangeSequence()
    {
      ChangeSequenceInternal();
      form?.UpdateButtons();
    }

    /// <summary>The settings changed: the pages after the current one reload when shown.</summary>
    public void SetModified()
    {
      Modified = true;
      for (int i = pages.IndexOf(current) + 1; i < pages.Count; i++)
        pages[i].Page?.NextTimeReload();
    }

    public void SetButtonsState(WizardButtons buttons, bool enabled) => form?.SetButtonsState(buttons, enabled);

    /// <summary>The log options: with WriteLog on, LogFileName must name a file in an existing folder.</summary>
    protected bool CheckLogOptions(IOptionGroup options, string caption)
    {
      if (!options.IsOptionSupported("WriteLog") || !(bool)options.GetValue("WriteLog"))
        return true;
      string logFile = options.GetValue("LogFileName") as string;
      string error = null;
      try
      {
        if (string.IsNullOrEmpty(logFile) || string.IsNullOrEmpty(Path.GetFileName(logFile)))
          error = "The log file name is not set.";
        else if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(logFile))))
          error = string.Format("The folder of the log file '{0}' does not exist.", logFile);
      }
      catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
      {
        error = string.Format("The log file name '{0}' is not valid: {1}", logFile, e.Message);
      }
      if (error == null)
        return true;
      ServiceManager.Messages.ShowMessage(Window, error, caption, new[] { "OK" }, 0, 0, MessageIcon.Warning);
      return false;
    }

    /// <summary>Makes the name a full path; an existing file is kept only when overwrite is given or the user agrees.</summary>
    protected bool ValidateFile(ref string fileName, bool overwrite)
    {
      fileName = Path.GetFullPath(fileName);
      if (!File.Exists(fileName) || overwrite)
        return true;
      return ServiceManager.Messages.AskQuestion(Window, "The file '{0}' already exists. Do you want to replace it?", fileName);
    }

    protected void OnProgress(WizardProgressEventArgs e)
    {
      // Progress is shown only while the current page is a ProgressPage. Otherwise the report is
      // dropped.
      form?.Post(() => (CurrentPage as ProgressPage)?.SetProgress(e));
    }

    protected void OnExecutionDone(WizardExecutionDoneEventArgs e)
    {
      form?.Post(() =>
      {
        // Only the first report counts. A second OnExecutionDone, for example one from
        // RunExecution's catch after the execution already reported, changes nothing.
        if (executionDone)
          return;
        executionDone = true;
        if (e.Exception != null)
        {
          wizardResult.State |= WizardResultState.ProcessingError;
          if (string.IsNullOrEmpty(wizardResult.Description))
            wizardResult.Description = e.Exception.Message;
        }
        if (e.Cancelled || Aborted)
          wizardResult.State |= WizardResultState.Aborted;
        SetResultMessages();
        PageInfo finish = pages.Find(p => typeof(FinishPage).IsAssignableFrom(p.Type));
        if (finish != null)
          ShowPage(finish);
        form.ExecutionDone();
      });
    }

    public void Execute()
    {
      // Pages are registered only when none are. End disposes and clears the page objects, so a
      // later Execute creates them again from the same registrations.
      if (pages.Count == 0)
        RegisterPages();
      form = new WizardForm(this);
      PageInfo first = pages.Find(p => IsInputPage(p) && CanShowPage(true, null, p.Id));
      if (first != null)
        ShowPage(first);
      if (!IsModal)
      {
        // A modeless wizard stays open after Execute; closing its form ends it.
        form.FormClosed += (s, e) => End();
        form.Show(ServiceManager.Windows.DialogOwner);
        return;
      }
      form.ShowDialog(ServiceManager.Windows.DialogOwner);
      End();
    }

    void End()
    {
      if (executionDone)
        AfterWork((wizardResult.State & (WizardResultState.Error | WizardResultState.ProcessingError | WizardResultState.Aborted)) == 0);
      form.Dispose();
      form = null;
      Dispose();
    }

    static bool IsInputPage(PageInfo info) => !typeof(ProgressPage).IsAssignableFrom(info.Type) && !typeof(FinishPage).IsAssignableFrom(info.Type);

    PageInfo FindPage(bool forward, bool inputOnly)
    {
      int index = pages.IndexOf(current);
      for (int i = forward ? index + 1 : index - 1; i >= 0 && i < pages.Count; i += forward ? 1 : -1)
        if ((!inputOnly || IsInputPage(pages[i])) && CanShowPage(forward, current?.Id, pages[i].Id))
          return pages[i];
      return null;
    }

    internal bool CanGoBack => !ExecutionStarted && FindPage(false, true) != null;
    internal bool CanGoNext => !ExecutionStarted && FindPage(true, true) != null;
    internal bool ShowsNavigation => needsNavigationButtons && IsNavigationSupported;
    internal string ActionText => actionText;
    internal bool SaveCommandLineAllowed => AllowSaveToCommandLine;
    internal bool SaveTemplateAllowed => AllowSaveTemplate;
    internal string SaveTemplateText => SaveTemplateCaption;
    internal Icon FormIcon => Icon;
    internal void DoSaveTemplate() => SaveTemplate();

    void ShowPage(PageInfo info)
    {
      if (info.Page == null)
      {
        creating = info;
        info.Page = CreatePage();
      }
      current = info;
      Steps |= GetUISequenceStep(info.Id);
      form.ShowPage(info.Page, info.Caption, info.Description);
      info.Page.LoadState();
    }

    bool LeaveCurrent()
    {
      CurrentPage.SaveState();
      return IsPageValid(current.Id);
    }

    internal void GoBack()
    {
      PageInfo page = FindPage(false, true);
      if (page != null)
      {
        CurrentPage.SaveState();
        ShowPage(page);
      }
    }

    internal void GoNext()
    {
      if (!LeaveCurrent())
        return;
      ChangeSequence();
      PageInfo page = FindPage(true, true);
      if (page != null)
        ShowPage(page);
    }

    /// <summary>The action button: validates, then runs the execution on the progress page.</summary>
    internal void StartExecution()
    {
      ImmediateExecution = true;
      if (!LeaveCurrent() || !IsWizardValid() || !CanExecuteNow())
      {
        ImmediateExecution = false;
        return;
      }
      int index = pages.IndexOf(current);
      // The progress page has to come after the current page and pass CanShowPage. If none does,
      // execution runs with the form still on the current page.
      PageInfo progress = pages.Find(p => pages.IndexOf(p) > index && typeof(ProgressPage).IsAssignableFrom(p.Type) && CanShowPage(true, current.Id, p.Id));
      ExecutionStarted = true;
      // Each run starts from a fresh result, so state or text from an earlier run does not reach
      // the finish page.
      wizardResult = new WizardResult();
      if (progress != null)
        ShowPage(progress);
      form.ExecutionStarted();
      if (IsAsynchronous)
        new Thread(RunExecution) { IsBackground = true, Name = Name }.Start();
      else
        RunExecution();
    }

    void RunExecution()
    {
      try
      {
        // Only a thrown exception ends the execution here. A DoExecuteInternal that returns
        // normally must call OnExecutionDone itself. Otherwise the form stays running: Next, Back
        // and the action button stay disabled, and closing only calls Abort.
        DoExecuteInternal();
      }
      catch (Exception e)
      {
        ServiceManager.Output.OutputString("General", e.Message, false);
        OnExecutionDone(new WizardExecutionDoneEventArgs(e, false));
      }
    }

    internal void Finish()
    {
      CurrentPage?.SaveState();
      form.Close();
    }

    public void Dispose()
    {
      Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
        return;
      foreach (PageInfo info in pages)
      {
        info.Page?.Dispose();
        info.Page = null;
      }
    }
  }

  /// <summary>The form of a wizard: a header with the page caption and description, the page, and the buttons.</summary>
  class WizardForm : Form
  {
    readonly Wizard wizard;
    readonly Label lbCaption = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Bold), Padding = new Padding(8, 4, 0, 0) };
    readonly Label lbDescription = new Label { Dock = DockStyle.Top, Height = 34, Padding = new Padding(16, 2, 0, 0) };
    readonly Panel pagePanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
    readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
    readonly Button btnCancel = new Button { Text = "Cancel", AutoSize = true, Name = "btnCancel" };
    readonly Button btnAction = new Button { AutoSize = true, Name = "btnAction" };
    readonly Button btnNext = new Button { Text = "&Next >", AutoSize = true, Name = "btnNext" };
    readonly Button btnBack = new Button { Text = "< &Back", AutoSize = true, Name = "btnBack" };
    readonly Button btnCommandLine = new Button { Text = "Save Command &Line...", AutoSize = true, Name = "btnCommandLine" };
    readonly Button btnTemplate = new Button { AutoSize = true, Name = "btnTemplate" };
    bool continueEnabled = true, backEnabled = true, cancelEnabled = true;
    bool running, done;

    public WizardForm(Wizard wizard)
    {
      this.wizard = wizard;
      Text = wizard.Caption;
      Name = wizard.Name;
      if (wizard.FormIcon != null)
        Icon = wizard.FormIcon;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;
      MaximizeBox = wizard.Sizable;
      FormBorderStyle = wizard.Sizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
      ClientSize = new Size(540 + wizard.MinimalSizeCorrection.X, 420 + wizard.MinimalSizeCorrection.Y);
      MinimumSize = Size;
      btnAction.Text = wizard.ActionText;
      btnTemplate.Text = wizard.SaveTemplateText;
      btnBack.Click += (s, e) => wizard.GoBack();
      btnNext.Click += (s, e) => wizard.GoNext();
      btnAction.Click += (s, e) => { if (done) wizard.Finish(); else wizard.StartExecution(); };
      btnCancel.Click += (s, e) => wizard.Abort();
      btnCommandLine.Click += (s, e) => wizard.SaveAsCommandLine();
      btnTemplate.Click += (s, e) => wizard.DoSaveTemplate();
      buttons.Controls.AddRange(new Control[] { btnCancel, btnAction, btnNext, btnBack, btnTemplate, btnCommandLine });
      btnBack.Visible = btnNext.Visible = wizard.ShowsNavigation;
      btnCommandLine.Visible = wizard.SaveCommandLineAllowed;
      btnTemplate.Visible = wizard.SaveTemplateAllowed;
      Controls.Add(pagePanel);
      Controls.Add(buttons);
      Controls.Add(lbDescription);
      Controls.Add(lbCaption);
      AcceptButton = btnAction;
    }

    /// <summary>Runs the action on the UI thread, now when already on it.</summary>
    public void Post(Action action)
    {
      if (InvokeRequired)
        BeginInvoke(action);
      else
        action();
    }

    public void ShowPage(WizardPage page, string caption, string description)
    {
      lbCaption.Text = caption;
      lbDescription.Text = description;
      pagePanel.Controls.Clear();
      page.Dock = DockStyle.Fill;
      pagePanel.Controls.Add(page);
      continueEnabled = backEnabled = cancelEnabled = true;
      UpdateButtons();
    }

    public void SetButtonsState(WizardButtons which, bool enabled)
    {
      if ((which & WizardButtons.Continue) != 0)
        continueEnabled = enabled;
      if ((which & WizardButtons.Back) != 0)
        backEnabled = enabled;
      if ((which & WizardButtons.Cancel) != 0)
        cancelEnabled = enabled;
      UpdateButtons();
    }

    public void UpdateButtons()
    {
      // The running and done flags override the page's own button state. After ExecutionDone only
      // the action button, now Finish, is enabled.
      btnBack.Enabled = backEnabled && !running && !done && wizard.CanGoBack;
      btnNext.Enabled = continueEnabled && !running && !done && wizard.CanGoNext;
      btnAction.Enabled = done || continueEnabled && !running;
      btnCancel.Enabled = cancelEnabled && !done;
      btnCommandLine.Enabled = btnTemplate.Enabled = !running && !done;
    }

    public void ExecutionStarted()
    {
      running = true;
      UpdateButtons();
    }

    public void ExecutionDone()
    {
      running = false;
      done = true;
      btnAction.Text = "&Finish";
      UpdateButtons();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      // While the execution runs, closing asks the wizard to abort and waits for the end.
      if (running)
      {
        e.Cancel = true;
        wizard.Abort();
      }
      base.OnFormClosing(e);
    }
  }
}
