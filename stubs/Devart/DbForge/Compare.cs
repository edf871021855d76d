// Stand-in for the IDE's schema comparison service contracts.
using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public interface ISchemaComparisonOptions : IOptionGroup
  {
  }

  public interface IComparisonService
  {
    IIocContainer Container { get; }
    /// <summary>The script turning target into source: a null source gives a drop, a null target a create.</summary>
    string GetAlterScript(IDbObject source, IDbObject target, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction);
    string GetAlterScript(List<IDbObject> sources, List<IDbObject> targets, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction);
  }
}
