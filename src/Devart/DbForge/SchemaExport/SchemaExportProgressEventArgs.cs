/*
 * Immutable event data for one progress report from a schema export: the owner and object being
 * processed, their group and subgroup, two progress integers and a long index range. The
 * constructor is internal, so only code in the same assembly can create these reports, and
 * handlers read the values through getter-only properties.
 */
namespace Devart.DbForge.SchemaExport
{
  using System;

  public class SchemaExportProgressEventArgs : EventArgs
  {
    private readonly string ownerName;
    private readonly string objectName;

    private readonly string groupName;
    private readonly string subGroupName;

    private readonly int globalProgress;
    private readonly int localProgress;
    
    private readonly long indexFrom;
    private readonly long indexTo;

    /// <summary>
    /// Arguments are stored exactly as given, with no checks, so nulls and out-of-range progress
    /// values pass straight through to the properties.
    /// </summary>
    internal SchemaExportProgressEventArgs(string ownerName, string objectName, string groupName, string subGroupName, int globalProgress, int localProgress, long indexFrom, long indexTo)
    {
      this.ownerName = ownerName;
      this.objectName = objectName;
      this.groupName = groupName;
      this.subGroupName = subGroupName;
      this.globalProgress = globalProgress;
      this.localProgress = localProgress;
      this.indexFrom = indexFrom;
      this.indexTo = indexTo;
    }

    public string OwnerName
    {
      get
      {
        return this.ownerName;
      }
    }

    public string ObjectName
    {
      get
      {
        return this.objectName;
      }
    }

    public string GroupName
    {
      get
      {
        return this.groupName;
      }
    }

    public string SubGroupName
    {
      get
      {
        return this.subGroupName;
      }
    }

    public int GlobalProgress
    {
      get
      {
        return this.globalProgress;
      }
    }

    public int LocalProgress
    {
      get
      {
        return this.localProgress;
      }
    }

    public long IndexFrom
    {
      get
      {
        return this.indexFrom;
      }
    }

    public long IndexTo
    {
      get
      {
        return this.indexTo;
      }
    }
  }
}
