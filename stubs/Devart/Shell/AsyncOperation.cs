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

  public class AsyncExceptionEventArgs : AsyncOperationEventArgs
  {
    public AsyncExceptionEventArgs(IAsyncOperation operation, Exception exception) : base(operation)
    {
      Exception = exception;
    }

    public Exception Exception { get; private set; }
  }
}

namespace Devart.Shell.Common.AsyncOperation
{
  /// <summary>
  /// Runs DoWork on its own thread. Done follows a normal end, Failed an exception (cancelling included),
  /// Completed either; events go through Target when it needs invoking.
  /// </summary>
  public abstract class AsyncOperation : IAsyncOperation
  {
    readonly ManualResetEvent doneEvent = new ManualResetEvent(true);
    readonly bool isBackground;
    volatile bool cancelRequested;
    volatile bool isDone;
    IAsyncOperation injected;
    protected string name;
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
    public event EventHandler<AsyncOperationEventArgs> Done
    {
      add { doneEventHandler += value; }
      remove { doneEventHandler -= value; }
    }

    protected abstract void DoWork();

    /// <summary>Starts the work on a new thread, or on the calling thread when asynchronous is false.</summary>
    public void Start(bool asynchronous)
    {
      var args = new CancelEventArgs(cancelRequested);
      StartOperation?.Invoke(this, args);
      cancelRequested = args.Cancel;
      isDone = false;
      HasCompleted = false;
      doneEvent.Reset();
      if (!asynchronous)
        Run();
      else
        new Thread(Run) { IsBackground = isBackground, Name = name }.Start();
    }

    void Run()
    {
      var args = new AsyncOperationEventArgs(this);
      try
      {
        if (cancelRequested)
          throw new OperationCanceledException();
        DoWork();
        HasCompleted = !cancelRequested;
        isDone = true;
        OnDone(args);
      }
      catch (Exception e)
      {
        isDone = true;
        OnFailed(new AsyncExceptionEventArgs(this, e));
      }
      finally
      {
        doneEvent.Set();
        Raise(Completed, args);
      }
    }

    public void Cancel()
    {
      cancelRequested = true;
      injected?.Cancel();
      DoCancel();
    }

    public void WaitUntilDone() => doneEvent.WaitOne();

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
  }
}
