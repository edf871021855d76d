using Devart.DbForge.UI.Basic.CommandLine;
using System.Text;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Used to generate command line string for execute files.
  /// </summary>
  public class ExecuteCommandLineGenerator : ConnectableCommandLineGenerator
  {
    #region Variables
    /// <summary>
    /// Kept in its own field in addition to being passed to the base.
    /// </summary>
    IIocContainer container;
    #endregion

    #region Constructor
    /// <summary>
    /// This constructor accepts <see cref="Container"/> and <see cref="ExecuteCommandLineParameters">ExecuteCommandLineParameters</see> instance to initialize Container and Parameters properties.
    /// </summary>
    /// <param name="container">Contains IocContainer.</param>
    /// <param name="parameters">Contains initial parameters values.</param>
    public ExecuteCommandLineGenerator(IIocContainer container, ExecuteCommandLineParameters parameters)
      : base(container, parameters)
    {
      this.container = container;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Appends the attribute to text and passes the input text value.
    /// </summary>
    /// <param name="sb">Contains text to which attribute should be appended.</param>
    /// <param name="attributeName">Contains the attribute name key.</param>
    protected override void AppendAttributeText(StringBuilder sb, string attributeName)
    {
      // The cast assumes the generator was built with ExecuteCommandLineParameters.
      ExecuteCommandLineParameters parameters = (ExecuteCommandLineParameters) this.Parameters;

      switch (attributeName)
      {
        case "execute":
          AppendFormatedAttributeText(sb, attributeName, null, false, false, false);
          break;

        case "encoding":
          // The encoding is written as its code page number, so a null Encoding throws when this
          // attribute is requested.
          AppendFormatedAttributeText(sb, attributeName, parameters.Encoding.CodePage.ToString(), false, false, false);
          break;

        case "zippassword":
          AppendFormatedAttributeText(sb, attributeName, parameters.ZipPassword, false, false, false);
          break;
      }
      // The base is always called after the switch, so it can also append its own text for these
      // keys.
      base.AppendAttributeText(sb, attributeName);
    }
    #endregion
  }
}
