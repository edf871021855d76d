using System.Text;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Contains basic properties and methods to load/save various parameters.
  /// </summary>
  public class ExecuteCommandLineParameters : ConnectableCommandLineParameters
  {
    #region Variable

    /// <summary>
    /// Stores values for the generator. An unset Encoding is null, and the generator reads it
    /// without a check.
    /// </summary>
    Encoding encoding;
    string zipPassword;
    #endregion


    #region Properties
    /// <summary>
    /// Gets or sets the <see cref="Encoding"/>.
    /// </summary>
    public Encoding Encoding
    {
      get
      {
        return encoding;
      }
      set
      {
        encoding = value;
      }
    }

    /// <summary>
    /// Gets or sets the zip password.
    /// </summary>
    public string ZipPassword
    {
      get
      {
        return zipPassword;
      }
      set
      {
        zipPassword = value;
      }
    }
    #endregion
  }
}
