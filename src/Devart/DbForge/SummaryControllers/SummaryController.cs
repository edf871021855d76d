using System;
using System.ComponentModel;
using System.Collections.Generic;
using Devart.DbForge.DbObjects;
using System.Drawing;
using System.Data;
using Devart.Shell.Common.AsyncOperation;
using SummaryOperations;

namespace Devart.DbForge.SummaryControllers
{
    /// <summary>
    /// Provides base functionality for summary controllers.
    /// </summary>
    public class SummaryController : ISummaryController, IDisposable
    {
        #region Fields

        /// <summary>
        /// Pending operations in arrival order; only the first one runs, and the rest wait until it
        /// is done and removed.
        /// </summary>
        private List<SummaryInfoOperation> _operations;
        /// <summary>
        /// Guards the queue, which the Done handler changes on the operation's thread.
        /// </summary>
        private readonly object _operationsLock = new object();
        /// <summary>
        /// The operation currently started, or null between one finishing and the next starting.
        /// CancelAsync compares against it to tell a running operation from a queued one.
        /// </summary>
        private SummaryInfoOperation _currentOperation;
        /// <summary>
        /// Used to marshal GetSummaryInfoCompleted onto the thread that owns this invoker, because
        /// operations finish on a background thread.
        /// </summary>
        private ISynchronizeInvoke _eventInvoker;
        private bool _disposed;
        /// <summary>
        /// Icon cache keyed by icon index, so each image is fetched from the shell once per
        /// controller.
        /// </summary>
        private Dictionary<int, Image> _images;
        #endregion Fields

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryController"/> class.
        /// </summary>
        public SummaryController()
        {
            // The invoker is captured at construction, so completion events go to the thread
            // behind the shell's SyncInvoke and not to the caller's thread.
            _eventInvoker = Devart.Shell.ServiceManager.SyncInvoke;
            _operations = new List<SummaryInfoOperation>();
            _images = new Dictionary<int, Image>(5);
        }

        #endregion .ctor

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the <see cref="SummaryController"/> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the object.
        /// </summary>
        /// <param name="disposing">true if Managed resources should be also released; false if only unmanaged resources should be released.</param>
        private void Dispose(bool disposing)
        {
            // Guards repeated calls; once _disposed is set, later calls do nothing.
            if (!_disposed)
            {
                // Only clears the queue when called from Dispose(). From the finalizer the list
                // may already have been collected. After this, IsBusy and the GetSummaryInfoAsync
                // overloads would throw on the null list.
                if (disposing && _operations != null)
                {
                    lock (_operationsLock)
                    {
                        _operations.Clear();
                        _operations = null;
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// SummaryController destructor.
        /// </summary>
        ~SummaryController()
        {
            Dispose(false);
        }

        #endregion IDisposable Members

        #region methods

        /// <summary>
        /// Returns the row values representing the summary object.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the row representation for.</param>
        public virtual object[] GetDataRow(ISummaryObject summaryObject)
        {
            return new object[] { summaryObject };
        }

        /// <summary>
        /// Creates a sub-object for the specified <see cref="SummaryController"/>.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the child for.</param>
        /// <param name="childName">The name of the child object to create.</param>
        public virtual ISummaryObject GetChild(ISummaryObject summaryObject, string childName)
        {
            return null;
        }

        /// <summary>
        /// Shared worker for the synchronous path and for queued operations. When operation is null
        /// (synchronous call), there is no cancellation check, and sub-operations get a null
        /// handler.
        /// </summary>
        private ISummaryInfo GetSummaryInfo(ISummaryObject summaryObject, SummaryTypes summaryType, bool forceRefresh, SummaryInfoOperation operation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            // Checked before any fetch, so an operation cancelled while still waiting in the queue
            // does no database work.
            if (operation != null && operation.CancelRequested)
                throw new System.OperationCanceledException();
            SummaryInfo result = new SummaryInfo(summaryType);
            DbObject dbObject = summaryObject as DbObject;
            if (dbObject != null && dbObject.Database != null)
                result.DatabaseName = dbObject.Database.Name;
            // SummaryTypes is a flag set, so one call can fill any mix of Text, Data and
            // Properties. For example, Text | Properties calls GetText and GetProperties but
            // leaves Data null.
            if ((summaryType & SummaryTypes.Text) == SummaryTypes.Text)
            {
                result.Text = GetText(summaryObject, forceRefresh, operation, onStartInternalOperationHandler);
            }
            if ((summaryType & SummaryTypes.Data) == SummaryTypes.Data)
            {
                result.Data = GetData(summaryObject, operation, onStartInternalOperationHandler);
            }
            if ((summaryType & SummaryTypes.Properties) == SummaryTypes.Properties)
            {
                result.Properties = GetProperties(summaryObject, forceRefresh, operation, onStartInternalOperationHandler);
            }
            return result;
        }

        /// <summary>
        /// Returns a list of property columns' types associated with the specified <see cref="SummaryObject"/>.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the property schema for.</param>
        /// <returns>A list of <see cref="Devart.DbForge.SummaryPropertyColumn"/> instances that specify the property column schema.</returns>
        public virtual IList<SummaryPropertyColumn> GetPropertySchema(ISummaryObject summaryObject)
        {
            return new List<SummaryPropertyColumn>(new SummaryPropertyColumn[] { new SummaryPropertyColumn("SummaryObject", typeof(ISummaryObject)) });
        }

        /// <summary>
        /// Returns a textual representation of the <see cref="SummaryObject"/>.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to retrieve text for</param>
        /// <param name="asyncOperation">An <see cref="AsyncOperation"/> instance used to query the database asynchronously.</param>
        /// <param name="forceRefresh">If true, refresh the data even if it's already available.</param>
        /// <param name="onStartInternalOperationHandler">This parameters specifies a user delegate of the <see cref="OnStartInternalOperationHandler"/> type.
        /// It defines the operation used in the SummaryController to execute the specified AsyncOperation. This parameter can be null.</param> 
        protected virtual string GetText(ISummaryObject summaryObject, bool forceRefresh, Devart.Shell.IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            // The base throws only when the object claims Text support. A subclass that advertises
            // a type must override the matching getter. Unsupported types just yield null.
            if (((summaryObject.SupportedTypes & SummaryTypes.Text) == SummaryTypes.Text))
                throw new System.NotImplementedException();
            return null;
        }

        /// <summary>
        /// Returns the data associated with the <see cref="SummaryObject"/>.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to retrieve data for.</param>
        /// <param name="asyncOperation">An <see cref="AsyncOperation"/> instance used to query the database asynchronously.</param>
        /// <param name="onStartInternalOperationHandler">This parameters specifies a user delegate of the <see cref="OnStartInternalOperationHandler"/> type.
        /// It defines the operation used in the SummaryController to execute the specified AsyncOperation. This parameter can be null.</param> 
        protected virtual DataTable GetData(ISummaryObject summaryObject, Devart.Shell.IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            if ((summaryObject.SupportedTypes & SummaryTypes.Data) == SummaryTypes.Data)
                throw new System.NotImplementedException();

            return null;
        }

        /// <summary>
        /// Returns property name-value pairs for the <see cref="SummaryObject"/>.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to get the properties for.</param>
        /// <param name="asyncOperation">An <see cref="AsyncOperation"/> instance used to query the database asynchronously.</param>
        /// <param name="forceRefresh">If true, refresh the data even if it's already available.</param>
        /// <param name="onStartInternalOperationHandler">This parameters specifies a user delegate of the <see cref="OnStartInternalOperationHandler"/> type.
        /// It defines the operation used in the SummaryController to execute the specified AsyncOperation. This parameter can be null.</param> 
        protected virtual ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, Devart.Shell.IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            if (((summaryObject.SupportedTypes & SummaryTypes.Properties) == SummaryTypes.Properties))
                throw new System.NotImplementedException();
            return null;
        }

        /// <summary>
        /// Sub-objects may only be resolvable after their parent is described. If the first attempt
        /// fails for a sub-object, the main object is created, described, and creation is tried
        /// once more.
        /// </summary>
        internal ISummaryObject ResolveSummaryObject(IDataConnectionSupport cs, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
        {
            ISummaryObject summaryObject = CreateSummaryObject(cs, mainObjectFullName, mainObjectType, subObjectFullName, subObjectType);
            // With no sub-object name there is no parent to describe, so a null result is final.
            if (summaryObject != null || string.IsNullOrEmpty(subObjectFullName))
                return summaryObject;
            IDbObject dbObject = CreateSummaryObject(cs, mainObjectFullName, mainObjectType, string.Empty, string.Empty) as IDbObject;
            if (dbObject == null)
                return null;
            // Describe loads the main object's details so that the second CreateSummaryObject can
            // find the sub-object.
            dbObject.Describe(false, null);
            return CreateSummaryObject(cs, mainObjectFullName, mainObjectType, subObjectFullName, subObjectType);
        }

        /// <summary>
        /// Creates a summary object based on the specified information.
        /// </summary>
        /// <param name="connectionSupport">Data connection, that will be used to create a summary object.</param>
        /// <param name="mainObjectFullName">Full name of the main database object.</param>
        /// <param name="mainObjectType">Type of the main database object.</param>
        /// <param name="subObjectFullName">Full name of the sub database object.</param>
        /// <param name="subObjectType">Type of the sub database object.</param>
        protected virtual ISummaryObject CreateSummaryObject(IDataConnectionSupport connectionSupport, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
        {
            return null;
        }

        /// <summary>
        /// Returns an <see cref="Image"/> instance associated with the specified summary object.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the icon for.</param>
        protected Image GetImage(ISummaryObject summaryObject)
        {
            // Only non-null images are cached, so a missing icon is looked up again on every call.
            Image image;
            int iconIndex = GetIconIndex(summaryObject);
            if (!_images.TryGetValue(iconIndex, out image))
            {
                image = Devart.Shell.ServiceManager.Images.GetImage(iconIndex);
                if (image != null)
                {
                    _images.Add(iconIndex, image);
                }
            }
            return image;
        }

        /// <summary>
        /// Returns the <see cref="SummaryInfo"/> instance containing text, data, and properties associated with the specified summary object.
        /// </summary>
        /// <param name="operation">Represent the SummaryInfo operation to capture the summary object from.</param>
        /// <param name="onStartInternalOperationHandler">This parameters specifies a user delegate of the <see cref="OnStartInternalOperationHandler"/> type.
        /// It defines the operation used in the SummaryController to execute the specified AsyncOperation. This parameter can be null.</param>
        private ISummaryInfo GetSummaryInfo(SummaryInfoOperation operation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            ISummaryObject summaryObject = operation.SummaryObject;
            if (summaryObject == null)
            {
                summaryObject = CreateSummaryObject(operation.GetConnectionSupport(), operation.GetMainObjectFullName(), operation.GetMainObjectType(), operation.GetSubObjectFullName(), operation.GetSubObjectType());
                // Stores the created object on the operation so that the completion event
                // arguments carry it.
                if (summaryObject != null)
                    operation.SummaryObject = summaryObject;
                else
                    return null;
            }
            if (summaryObject == null)
                return null;
            // Second cancellation check, after the possibly slow CreateSummaryObject.
            if (operation != null && operation.CancelRequested)
                throw new System.OperationCanceledException();
            return GetSummaryInfo(summaryObject, operation.GetSummaryType(), operation.GetForceRefresh(), operation, onStartInternalOperationHandler);
        }

        #endregion methods

        #region properties

        /// <summary>
        /// Indicates whether this controller is executing a GetSummaryInfo operation.
        /// </summary>
        public bool IsBusy
        {
            // Throws NullReferenceException after Dispose, because _operations is then null.
            get
            {
                return _operations.Count > 0;
            }
        }

        #endregion properties

        #region events

        /// <summary>
        /// Raised this event, when the GetSummaryInfo method is complete.
        /// </summary>
        public event EventHandler<GetSummaryInfoEventArgs> GetSummaryInfoCompleted;
        #endregion events

        #region GetSummaryInfo methods

        /// <summary>
        /// Asynchronously retrieves the requested summary information for the specified summary object (summaryObject) and stores the result in the SummaryInfo instance.
        /// </summary>
        /// <param name="userState">This parameter is returned to the user in the GetSummaryInfoCompleted event.
        /// Because operations on the same summary object can be in progress simultaneously,
        /// an additional userState parameter should be used to identify a single operation.</param>
        /// <param name="summaryObject">Represents the summary object to obtain the information for.</param>
        /// <param name="summaryType">Specifies the kind of summary object to retrieve.</param>
        /// <param name="forceRefresh">If true, refresh the data even if it's already loaded.</param>
        public void GetSummaryInfoAsync(object userState, ISummaryObject summaryObject, SummaryTypes summaryType, bool forceRefresh)
        {
            // userState identifies the operation by reference equality (see GetOperationIndex), so
            // it must be non-null and distinct per pending request.
            Guard.ArgumentNotNull(userState, "userState");
            int index = GetOperationIndex(userState);
            if (index > -1)
            {
                SummaryInfoOperation operation = _operations[index];
                // Reusing the userState of a cancelled operation blocks until it has finished.
                // Reusing the userState of a live operation is rejected.
                if (operation.CancelRequested)
                    operation.WaitUntilDone();
                else
                    throw new ArgumentException("Invalid argument userState. Such operation is already registered.");
            }
            // Bound to the private two-argument GetSummaryInfo, which is run by the operation's
            // DoWork.
            SummaryInfoOperation newOperation = new SummaryInfoOperation(userState, summaryObject, summaryType, forceRefresh, new SummaryInfoDelegates.CreateSummaryInfoHandler(GetSummaryInfo));
            newOperation.Done += new EventHandler<Devart.Shell.AsyncOperationEventArgs>(operation_Done);

            // The operation is queued first. It starts immediately only when the queue was empty;
            // otherwise operation_Done starts it later.
            lock (_operationsLock)
            {
                _operations.Add(newOperation);

                if (_operations.Count == 1)
                {
                    _currentOperation = newOperation;
                    newOperation.Start(false);
                }
            }
        }

        /// <summary>
        /// Asynchronously retrieves the requested summary information for the sub object with the specified name and type and stores the result in the SummaryInfo instance.
        /// </summary>
        /// <param name="userState">This parameter is returned to the user in the GetSummaryInfoCompleted event.
        /// Because operations on the same summary object can be in progress simultaneously,
        /// an additional userState parameter should be used to identify a single operation.</param>
        /// <param name="connectionSupport">The data connection, that is used to create a summary object and retrieve a summary information.</param>
        /// <param name="mainObjectFullName">Full name of the main database object.</param>
        /// <param name="mainObjectType">Type of the main database object.</param>
        /// <param name="subObjectName">The name of the sub-object to retrieve the summary information for.</param>
        /// <param name="subObjectType">The type of the sub-object to retrieve the summary information for.</param>
        /// <param name="summaryType">The type of the requested summary information.</param>
        /// <param name="forceRefresh">If true, refresh the data even if it's already loaded.</param>
        public void GetSummaryInfoAsync(object userState, IDataConnectionSupport connectionSupport, string mainObjectFullName,
            string mainObjectType, string subObjectName, string subObjectType, SummaryTypes summaryType, bool forceRefresh)
        {
            // Unlike the other overload, a null connection is rejected here, because the summary
            // object must be created from it.
            if (connectionSupport == null)
                throw new System.InvalidOperationException();
            if (userState == null)
                throw new ArgumentException("Invalid argument userState.");

            int index = GetOperationIndex(userState);
            if (index > -1)
            {
                SummaryInfoOperation operation = _operations[index];
                if (operation.CancelRequested)
                    operation.WaitUntilDone();
                else
                    throw new ArgumentException("Invalid argument userState. Such operation is already registered.");
            }
            SummaryInfoOperation newOperation = new SummaryInfoOperation(userState, connectionSupport, mainObjectFullName,
                mainObjectType, subObjectName, subObjectType, summaryType, forceRefresh,
                new SummaryInfoDelegates.CreateSummaryInfoHandler(GetSummaryInfo));
            newOperation.Done += new EventHandler<Devart.Shell.AsyncOperationEventArgs>(operation_Done);

            lock (_operationsLock)
            {
                _operations.Add(newOperation);

                if (_operations.Count == 1)
                {
                    _currentOperation = newOperation;
                    newOperation.Start(false);
                }
            }
        }

        /// <summary>
        /// Synchronously retrieves the requested summary information for the specified summary object (summaryObject) and stores the result in the SummaryInfo instance.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the information for.</param>
        /// <param name="summaryType">Specifies the kind of summary object to retrieve.</param>
        /// <param name="forceRefresh">If true, refresh the data even if it's already loaded.</param>
        public ISummaryInfo GetSummaryInfo(ISummaryObject summaryObject, SummaryTypes summaryType, bool forceRefresh)
        {
            // Runs on the calling thread, with no queue, no cancellation and no completion event.
            return GetSummaryInfo(summaryObject, summaryType, forceRefresh, null, null);
        }

        /// <summary>
        /// Specifies the index of the 16-pixel image that will be associated with the specified summary object.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the icon for.</param>
        /// <returns>An integer representing the index of the image in the resulting list.</returns>
        public virtual int GetIconIndex(ISummaryObject summaryObject)
        {
            // Default icon index for controllers that do not override this. Subclasses return
            // their own index.
            return 1000;
        }
        #endregion GetSummaryInfo methods

        #region side operations

        /// <summary>
        /// Creates the parent of the summary object.
        /// </summary>
        /// <param name="summaryObject">Represents the summary object to obtain the parent for.</param>
        public virtual ISummaryObject GetParent(ISummaryObject summaryObject)
        {
            return null;
        }

        /// <summary>
        /// Cancels the asynchronous operation that retrieves the summary information for the specified summary object (summaryObject).
        /// </summary>
        /// <param name="userState">Identifies the asynchronous operation to cancel.</param>
        public void CancelAsync(object userState)
        {
            // Unknown userState (for example, already completed) is silently ignored.
            int index = GetOperationIndex(userState);
            if (index == -1)
                return;
            SummaryInfoOperation operation = _operations[index];
            // A running operation is only asked to cancel. Its Done handler then raises the event
            // and advances the queue. A queued operation never started, so it is removed and
            // reported as cancelled at once.
            if (operation == _currentOperation)
            {
                operation.Cancel();
            }
            else
            {
                _operations.RemoveAt(index);
                CompleteOperation(operation, true);
            }
        }
        #endregion side operations

        #region common operations

        /// <summary>
        /// Compares by reference, not Equals, so two equal but distinct userState objects are
        /// treated as different operations.
        /// </summary>
        private int GetOperationIndex(object userState)
        {
            for (int i = 0; i < _operations.Count; i++)
            {
                if (_operations[i].GetUserState() == userState)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// For a queued operation cancelled before starting, result and error are null and
        /// SummaryObject is whatever was passed in (null for the name-based overload).
        /// </summary>
        private void CompleteOperation(SummaryInfoOperation op, bool canceled)
        {
            if (GetSummaryInfoCompleted != null)
            {
                GetSummaryInfoEventArgs args = new GetSummaryInfoEventArgs(op.SummaryObject, op.GetResult(), op.GetError(), canceled, op.GetUserState());
                // Raised asynchronously via BeginInvoke when off the invoker's thread, so handlers
                // may run after the operation has left the queue.
                if (_eventInvoker.InvokeRequired)
                    _eventInvoker.BeginInvoke(GetSummaryInfoCompleted, new object[] { this, args });
                else
                    GetSummaryInfoCompleted(this, args);
            }
        }

        private void operation_Done(object sender, Devart.Shell.AsyncOperationEventArgs args)
        {
            SummaryInfoOperation operation = (SummaryInfoOperation)args.AsyncOperation;
            // Unsubscribes so a finished operation holds no reference back to this controller.
            operation.Done -= new EventHandler<Devart.Shell.AsyncOperationEventArgs>(this.operation_Done);
            _currentOperation = null;
            try
            {
                CompleteOperation(operation, operation.CancelRequested);
            }
            finally
            {
                lock (_operationsLock)
                {
                    // A controller disposed while the operation ran has no queue left.
                    if (_operations != null)
                    {
                        _operations.Remove(operation);
                        if (_operations.Count > 0)
                        {
                            // The next operation is started from the Done callback, keeping execution
                            // strictly one at a time in queue order.
                            _currentOperation = _operations[0];
                            _currentOperation.Start(false);
                        }
                    }
                }
            }
        }
        #endregion common operations
    }
}
