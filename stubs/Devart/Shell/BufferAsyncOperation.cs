// Stand-in for the IDE shell's buffered asynchronous operation: producers hand filled buffers in,
// a consumer thread works through them record by record.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Devart.Shell.Common.AsyncOperation
{
  public enum BufferAsyncOperationState { None, Running, Finished, Canceled, Failed }

  /// <summary>
  /// A consumer of buffers. Any thread calls LockNextBuffer with the buffer it filled and gets an empty
  /// one back; the operation's own thread processes the filled buffers in order until UnlockLastBuffer
  /// says no more will come.
  /// </summary>
  public abstract class BufferAsyncOperation<T> : AsyncOperation
  {
    readonly Queue<IList<T>> filled = new Queue<IList<T>>();
    readonly Stack<IList<T>> free = new Stack<IList<T>>();
    bool lastBuffer;
    IList<T> locked;

    protected BufferAsyncOperation() : base(ServiceManager.SyncInvoke, true)
    {
      StartOperation += (sender, e) => OnStart(e);
    }

    public BufferAsyncOperationState State { get; private set; }

    /// <summary>Hands over a filled buffer (null or empty hands nothing) and returns an empty one to fill.</summary>
    public IList<T> LockNextBuffer(IList<T> buffer)
    {
      lock (filled)
      {
        if (buffer != null && buffer.Count > 0)
        {
          filled.Enqueue(buffer);
          Monitor.PulseAll(filled);
        }
        else if (buffer != null)
          return buffer;
        return locked = free.Count > 0 ? free.Pop() : CreateBuffer();
      }
    }

    /// <summary>Hands over the buffer last given out, if it was filled, and tells the consumer that no more buffers come; it stops when the queued ones are done.</summary>
    public void UnlockLastBuffer()
    {
      lock (filled)
      {
        if (locked != null && locked.Count > 0)
          filled.Enqueue(locked);
        locked = null;
        lastBuffer = true;
        Monitor.PulseAll(filled);
      }
    }

    protected virtual IList<T> CreateBuffer() => new List<T>();

    protected virtual void OnStart(CancelEventArgs e)
    {
      lock (filled)
      {
        filled.Clear();
        lastBuffer = false;
      }
      State = BufferAsyncOperationState.None;
    }

    /// <summary>Runs first on the operation's thread.</summary>
    protected virtual void StartedAsync()
    {
    }

    /// <summary>Runs last on the operation's thread, whatever the end; an exception here fails the operation.</summary>
    protected virtual void OnFinish()
    {
    }

    protected virtual void ProcessRecord(T record)
    {
    }

    /// <summary>Processes a buffer; true keeps its records for the caller, false lets the buffer be reused.</summary>
    protected virtual bool ProcessBuffer(IList<T> buffer)
    {
      foreach (T record in buffer)
      {
        if (CancelRequested)
          break;
        ProcessRecord(record);
      }
      return false;
    }

    protected override void DoWork()
    {
      State = BufferAsyncOperationState.Running;
      bool failed = true;
      try
      {
        StartedAsync();
        for (;;)
        {
          IList<T> buffer;
          lock (filled)
          {
            while (filled.Count == 0 && !lastBuffer && !CancelRequested)
              Monitor.Wait(filled, 100);
            if (CancelRequested || filled.Count == 0)
              break;
            buffer = filled.Dequeue();
          }
          if (!ProcessBuffer(buffer))
          {
            buffer.Clear();
            lock (filled)
              free.Push(buffer);
          }
        }
        failed = false;
      }
      finally
      {
        State = CancelRequested ? BufferAsyncOperationState.Canceled
          : failed ? BufferAsyncOperationState.Failed : BufferAsyncOperationState.Finished;
        OnFinish();
      }
      if (CancelRequested)
        throw new OperationCanceledException();
    }

    protected override void DoCancel()
    {
      lock (filled)
        Monitor.PulseAll(filled);
      base.DoCancel();
    }
  }
}

namespace Devart.DbForge
{
  /// <summary>How far an operation has got, in percent.</summary>
  public class ProgressEventArgs : System.EventArgs
  {
    public ProgressEventArgs(long progress)
    {
      Progress = progress;
    }

    public long Progress { get; private set; }
  }
}
