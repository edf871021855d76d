/*
 * Delegate type that creates summary info for a summary operation, given a handler for starting
 * internal operations.
 */
using Devart.DbForge;
using Devart.DbForge.SummaryControllers;


namespace SummaryInfoDelegates {
  internal delegate ISummaryInfo CreateSummaryInfoHandler(SummaryOperations.SummaryInfoOperation summaryInfoOperation, OnStartInternalOperationHandler startInternalOperationHandler);
}
