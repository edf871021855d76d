using System.Drawing;

namespace Devart.DbForge.Resources
{
  /// <summary>Icons of the export and execution wizards: blank placeholders.</summary>
  internal static class Resources
  {
    static Icon Blank() => Icon.FromHandle(new Bitmap(32, 32).GetHicon());

    public static Icon BackupDataIcon => Blank();
    public static Icon RestoreDataIcon => Blank();
    public static Icon ExecuteScriptIcon => Blank();
    public static Icon GenerateScriptIcon => Blank();
  }
}
