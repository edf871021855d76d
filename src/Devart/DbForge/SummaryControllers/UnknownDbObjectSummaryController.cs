/*
 * Summary controller for database objects of unknown type. Every override passes its arguments
 * straight to DbObjectSummaryController and returns the base result unchanged, except Provider.
 */
using System;
using System.Data;

using Devart.Common;
using Devart.Shell;
using Devart.DbForge.DbObjects;

namespace Devart.DbForge.SummaryControllers
{
  public class UnknownDbObjectSummaryController : DbObjectSummaryController
  {
    public UnknownDbObjectSummaryController() : base()
    {
    }

    /// <summary>
    /// Guid.Empty is the only value this class supplies itself rather than taking it from the base.
    /// </summary>
    protected override Guid Provider
    {
      get { return Guid.Empty; }
    }

    /// <summary>
    /// Builds a row for the summary object by delegating to the base, with no extra columns or
    /// changes.
    /// </summary>
    public override object[] GetDataRow(ISummaryObject summaryObject)
    {
      return base.GetDataRow(summaryObject);
    }

    protected override ISummaryObject CreateSummaryObject(IDataConnectionSupport connectionSupport, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
    {
      return base.CreateSummaryObject(connectionSupport, mainObjectFullName, mainObjectType, subObjectFullName, subObjectType);
    }

    /// <summary>
    /// Describing, data loading and property loading all go through the base implementation with
    /// the same asynchronous operation and callback.
    /// </summary>
    protected internal override void DescribeDbObject(IDbObject dbObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
    {
      base.DescribeDbObject(dbObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
    }

    protected override DataTable GetData(ISummaryObject summaryObject, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
    {
      return base.GetData(summaryObject, asyncOperation, onStartInternalOperationHandler);
    }

    protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
    {
      return base.GetProperties(summaryObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
    }
  }
}
