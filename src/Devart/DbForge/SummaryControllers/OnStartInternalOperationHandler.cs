using Devart.Shell;

namespace Devart.DbForge.SummaryControllers
{
   /// <summary>
   /// Processes events of internal operation progress.
   /// </summary>
   /// <remarks>
   /// Occurs before a data summary operation is started.
   /// </remarks>
    public delegate void OnStartInternalOperationHandler(IAsyncOperation internalOperation);
}
