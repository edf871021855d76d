// Stand-in for the IDE's schema comparison service contracts.
using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public interface ISchemaComparisonOptions : IOptionGroup
  {
    /// <summary>Adds the options of another group; they are read and written through this one.</summary>
    void RegisterOptionGroup(IOptionGroup group);
  }

  public interface IComparisonService
  {
    IIocContainer Container { get; }
    /// <summary>The script turning target into source: a null source gives a drop, a null target a create.</summary>
    string GetAlterScript(IDbObject source, IDbObject target, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction);
    string GetAlterScript(List<IDbObject> sources, List<IDbObject> targets, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction);
    /// <summary>Writes the script creating the source objects (dropping the targets where given) to the writer.</summary>
    void WriteAlterScript(System.IO.TextWriter writer, IList<IDbObject> sources, IList<IDbObject> targets, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction);
  }
}
