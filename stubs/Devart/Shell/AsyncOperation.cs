// Stand-in for the IDE shell's asynchronous operations: DoWork runs on a real thread, with cancel, wait and events.
using System;
using System.ComponentModel;
using System.Threading;

namespace Devart.Shell
{
  public interface IAsyncOperation
  {
    bool CancelRequested { get; }
    bool IsDone { get; }
    bool HasCompleted { get; }
    void Cancel();
    event CancelEventHandler StartOperation;
    event EventHandler<AsyncExceptionEventArgs> Failed;
  }

  public class AsyncOperationEventArgs : EventArgs
  {
    public AsyncOperationEventArgs(IAsyncOperation operation)
    {
      AsyncOperation = operation;
    }

    public IAsyncOperation AsyncOperation { get; private set; }
  }

  /// <summary>The failure of an operation; it is the framework's thread exception, so callers may read it as one.</summary>
  public class AsyncExceptionEventArgs : System.Threading.ThreadExceptionEventArgs
  {
    public AsyncExceptionEventArgs(IAsyncOperation operation, Exception exception) : base(exception)
    {
      AsyncOperation = operation;
    }

    public IAsyncOperation AsyncOperation { get; private set; }
  }
}

namespace Devart.Shell.Common.AsyncOperation
{
  /// <summary>
  /// Runs DoWork on its own thread. Completed follows a normal end, Failed an exception (cancelling included),
  /// Done either, last; events go through Target when it needs invoking.
  /// </summary>
  public abstract class AsyncOperation : IAsyncOperation
  {
    readonly ManualResetEvent doneEvent = new ManualResetEvent(true);
    readonly bool isBackground;
    volatile bool cancelRequested;
    volatile bool isDone;
    IAsyncOperation injected;
    protected string name;
    /// <summary>True while the work runs where its events need no marshalling to Target.</summary>
    protected bool inMainThread;
    protected EventHandler<AsyncOperationEventArgs> doneEventHandler;

    protected AsyncOperation(ISynchronizeInvoke target, bool isBackground)
    {
      Target = target;
      this.isBackground = isBackground;
      name = GetType().Name;
    }

    public ISynchronizeInvoke Target { get; private set; }
    public bool CancelRequested => cancelRequested;
    public bool IsDone => isDone;
    public bool HasCompleted { get; private set; }

    public event CancelEventHandler StartOperation;
    public event EventHandler<AsyncExceptionEventArgs> Failed;
    public event EventHandler<AsyncOperationEventArgs> Completed;
    /// <summary>Raised instead of Failed when the work ended because it was cancelled.</summary>
    public event EventHandler<AsyncOperationEventArgs> Canceled;
    public event EventHandler<AsyncOperationEventArgs> Done
    {
      add { doneEventHandler += value; }
      remove { doneEventHandler -= value; }
    }

    protected abstract void DoWork();

    /// <summary>Starts the work on a new thread; showStatus asks the shell's status bar to show it (the stand-in has none).</summary>
    public void Start(bool showStatus)
    {
      var args = new CancelEventArgs(cancelRequested);
      StartOperation?.Invoke(this, args);
      cancelRequested = args.Cancel;
      isDone = false;
      HasCompleted = false;
      doneEvent.Reset();
      new Thread(Run) { IsBackground = isBackground, Name = name }.Start();
    }

    void Run()
    {
      var args = new AsyncOperationEventArgs(this);
      inMainThread = Target == null || !Target.InvokeRequired;
      try
      {
        if (cancelRequested)
          throw new OperationCanceledException();
        DoWork();
        HasCompleted = !cancelRequested;
        isDone = true;
        Raise(Completed, args);
      }
      catch (Exception e)
      {
        isDone = true;
        // An end by cancelling goes to Canceled when someone listens there, else to Failed.
        if (e is OperationCanceledException && cancelRequested && Canceled != null)
          Raise(Canceled, args);
        else
          OnFailed(new AsyncExceptionEventArgs(this, e));
      }
      finally
      {
        doneEvent.Set();
        OnDone(args);
      }
    }

    public void Cancel()
    {
      cancelRequested = true;
      injected?.Cancel();
      DoCancel();
    }

    /// <summary>Waits for the end of the work; true when it completed normally.</summary>
    public bool WaitUntilDone()
    {
      doneEvent.WaitOne();
      return HasCompleted;
    }

    /// <summary>Runs a nested operation's work within this one, so cancelling this cancels it too.</summary>
    public void InjectOperation(IAsyncOperation operation, Action work)
    {
      if (cancelRequested)
        throw new OperationCanceledException();
      injected = operation;
      try
      {
        work();
      }
      finally
      {
        injected = null;
      }
    }

    protected virtual void DoCancel()
    {
    }

    protected virtual void OnDone(AsyncOperationEventArgs e) => Raise(doneEventHandler, e);

    protected virtual void OnFailed(AsyncExceptionEventArgs e) => Raise(Failed, e);

    /// <summary>Raises an event through Target without waiting for its handlers.</summary>
    protected void FireAsync(Delegate handler, object[] args)
    {
      if (handler == null)
        return;
      if (Target != null && Target.InvokeRequired)
        Target.BeginInvoke(handler, args);
      else
        handler.DynamicInvoke(args);
    }

    void Raise(Delegate handler, EventArgs e)
    {
      if (handler == null)
        return;
      if (Target != null && Target.InvokeRequired)
        Target.Invoke(handler, new object[] { this, e });
      else
        handler.DynamicInvoke(this, e);
    }
  }

  /// <summary>An operation whose events are raised on the UI thread of the shell.</summary>
  public abstract class AsyncUIOperation : AsyncOperation
  {
    protected AsyncUIOperation() : base(ServiceManager.SyncInvoke, true)
    {
    }

    /// <summary>Whether the shell's status bar shows the operation.</summary>
    public bool ShowStatus { get; set; }
  }
}
