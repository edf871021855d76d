namespace Devart.DbForge.Compare
{
  /// <summary>
  /// Names and descriptions of the synchronization options the SQL Server option groups share.
  /// </summary>
  internal static class CompareSR
  {
    public static string DataSynchronizationOptions_DisableForeignKeys => "Disable foreign keys";
    public static string DataSynchronizationOptionDesc_DisableForeignKeys => "Disables foreign keys while data is inserted and enables them afterwards.";
    public static string DataSynchronizationOptions_DropKeys => "Drop and re-create keys";
    public static string DataSynchronizationOptionDesc_DropKeys => "Drops keys before data is inserted and re-creates them afterwards.";
  }
}
