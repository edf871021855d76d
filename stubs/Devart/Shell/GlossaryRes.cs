// Stand-in for the IDE shell's glossary resources: common words of the user interface, in English.
namespace Devart.Shell
{
  public static class GlossaryRes
  {
    public static string Name => "Name";
    public static string Type => "Type";
    public static string PrimaryKey => "Primary Key";
    public static string UniqueKey => "Unique Key";
    public static string ForeignKey => "Foreign Key";
    public static string CheckConstraint => "Check Constraint";
    public static string Unique => "Unique";
    public static string Databases => "Databases";
    public static string Udf => "User-Defined Function";
    public static string YesButton => "Yes";
    public static string NoButton => "No";
    public static string RetryButton => "Retry";
    public static string IgnoreAllErrors => "Ignore All Errors";
    public static string DataType => "Data Type";
    public static string Direction => "Direction";
    public static string Columns => "Columns";
    public static string Constraints => "Constraints";
    public static string Indexes => "Indexes";
    public static string Triggers => "Triggers";
    public static string AnyFileFilter => "All files (*.*)|*.*";
    public static string Comments => "Comments";
    public static string IndexOrganizationInfo => "Index Organization";
    public static string LogFileFilter => "Log files (*.log)|*.log|All files (*.*)|*.*";
    public static string OkButton => "OK";
    public static string PartitionInfo => "Partitioning";
    public static string ViewOptions => "View Options";
  }
}
