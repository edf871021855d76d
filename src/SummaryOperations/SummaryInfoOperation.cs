/*
 * Wraps one summary request as an asynchronous UI operation. It holds either a ready summary
 * object, or a connection plus main and sub object names and types from which the controller's
 * handler builds one, together with the requested summary type and refresh flag. DoWork calls the
 * handler given at construction with this operation and a callback; the handler's result is kept
 * for GetResult. Through that callback each nested async operation the handler starts is recorded
 * when it starts, so DoCancel can cancel it as well. Failures are kept for GetError, and Done
 * handlers run through Target.Invoke.
 */
using System;
using Devart.Shell.Common.AsyncOperation;
using System.ComponentModel;
using Devart.DbForge;
using Devart.DbForge.SummaryControllers;

namespace SummaryOperations
{
    internal class SummaryInfoOperation : AsyncUIOperation
    {
        #region fields
        private readonly SummaryInfoDelegates.CreateSummaryInfoHandler GetSummaryInfoDelegate;

        /// <summary>
        /// The nested operation that last started through the callback; DoCancel cancels it while
        /// it is still running.
        /// </summary>
        private Devart.Shell.IAsyncOperation subOperation;
        /// <summary>
        /// Identifies the operation; the controller finds queued operations by reference equality
        /// on this value.
        /// </summary>
        private object usertState;
        private Exception exception;
        private string mainObjectFullName;
        private string mainObjectType;
        private string subObjectFullName;
        private string subObjectType;
        private IDataConnectionSupport _connectionSupport;

        #endregion fields

        #region .ctor

        /// <summary>
        /// Used when the summary object is already known; the name and connection fields stay null,
        /// so the controller's handler skips CreateSummaryObject.
        /// </summary>
        public SummaryInfoOperation(object userState, ISummaryObject summaryObject, SummaryTypes summaryType,
            bool forceRefresh, 
            SummaryInfoDelegates.CreateSummaryInfoHandler getSummaryInfo) :
            this(userState, summaryType, forceRefresh, getSummaryInfo)
        {
            _summaryObject = summaryObject;
        }

        /// <summary>
        /// Used when only names and types are known; SummaryObject stays null until the handler
        /// creates the object and stores it through the setter.
        /// </summary>
        public SummaryInfoOperation(object userState, IDataConnectionSupport connectionSupport, string mainObjectFullName,
            string mainObjectType, string subObjectFullName, string subObjectType, SummaryTypes summaryType,
            bool forceRefresh, 
            SummaryInfoDelegates.CreateSummaryInfoHandler getSummaryInfo) :
            this(userState, summaryType, forceRefresh, getSummaryInfo)
        {
            this.mainObjectFullName = mainObjectFullName;
            this.mainObjectType = mainObjectType;
            this.subObjectFullName = subObjectFullName;
            this.subObjectType = subObjectType;
            this._connectionSupport = connectionSupport;
        }

        private SummaryInfoOperation(object userState, 
            SummaryTypes summaryType, 
            bool forceRefresh, SummaryInfoDelegates.CreateSummaryInfoHandler getSummaryInfo)
        {
            this.name = "SummaryInfoOperation";
            GetSummaryInfoDelegate = getSummaryInfo;
            this.usertState = userState;
            this.summaryType = summaryType;
            this.forceRefresh = forceRefresh;
        }

        #endregion .ctor

        #region properties

        internal Exception GetError()
        {
            return this.exception;
        }

        internal string GetMainObjectFullName()
        {
            return this.mainObjectFullName;
        }

        internal string GetSubObjectFullName()
        {
            return this.subObjectFullName;
        }

        internal string GetMainObjectType()
        {
            return this.mainObjectType;
        }

        internal string GetSubObjectType()
        {
            return this.subObjectType;
        }

        internal IDataConnectionSupport GetConnectionSupport()
        {
            return this._connectionSupport;
        }

        private ISummaryObject _summaryObject;

        /// <summary>
        ///  Gets the summary object associated with the current operation.
        /// </summary>
        internal ISummaryObject SummaryObject
        {
            get { return _summaryObject; }
            set { _summaryObject = value; }
        }

        internal bool GetForceRefresh()
        {
            return this.forceRefresh;
        }

        private bool forceRefresh;

        internal SummaryTypes GetSummaryType()
        {
            return this.summaryType;
        }

        private SummaryTypes summaryType;

        internal ISummaryInfo GetResult()
        {
            return this.summaryInfo;
        }

        internal object GetUserState()
        {
            return this.usertState;
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Once the stored exception is an OperationCanceledException, later failures do not
        /// replace it.
        /// </summary>
        protected override void OnFailed(Devart.Shell.AsyncExceptionEventArgs e)
        {
            if (!(this.exception is OperationCanceledException))
            {
                this.exception = e.Exception;
            }
            base.OnFailed(e);
        }
        /// <summary>
        /// Cancels the recorded nested operation first, only if it has not finished, and then
        /// cancels this operation.
        /// </summary>
        protected override void DoCancel()
        {
            if (this.subOperation != null && !this.subOperation.IsDone)
            {
                this.subOperation.Cancel();
            }
            base.DoCancel();
        }

        /// <summary>
        /// Calls the Done handlers through base.Target instead of base.OnDone, so the controller's
        /// operation_Done runs wherever Target invokes it.
        /// </summary>
        protected override void OnDone(Devart.Shell.AsyncOperationEventArgs args)
        {
            if (this.doneEventHandler != null)
            {
                base.Target.Invoke(this.doneEventHandler, new object[]
				{
					this,
					args
				});
            }
        }

        private ISummaryInfo summaryInfo;

        /// <summary>
        /// The handler reads the object, names, summary type and cancel flag from this operation;
        /// if it throws, summaryInfo keeps its previous value, which is null for a new operation.
        /// </summary>
        protected override void DoWork()
        {
            summaryInfo = GetSummaryInfoDelegate(this, new OnStartInternalOperationHandler(SetupNestedOperationInfo));
        }

        /// <summary>
        /// Unsubscribes itself, so it acts only on the first start of each nested operation. If
        /// cancel was already requested, that start is refused; otherwise the operation is recorded
        /// for DoCancel.
        /// </summary>
        private void OnSubOperationStart(object sender, CancelEventArgs e)
        {
            Devart.Shell.IAsyncOperation asyncOperation = sender as Devart.Shell.IAsyncOperation;
            asyncOperation.StartOperation -= OnSubOperationStart;
            if (CancelRequested)
            {
                e.Cancel = true;
                return;
            }
            subOperation = asyncOperation;
        }

        /// <summary>
        /// Handed to the handler as OnStartInternalOperationHandler; it must be called before the
        /// nested operation starts, or its start is never seen.
        /// </summary>
        private void SetupNestedOperationInfo(Devart.Shell.IAsyncOperation subOperation)
        {
            subOperation.StartOperation += OnSubOperationStart;
        }

        #endregion methods



    }
}
