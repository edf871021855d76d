/*
 * Serves as a shared base for dependency lookups on one database connection. The constructor
 * captures the connection support, its server information and a schema object name converter from
 * the container, and derived classes use them to implement two abstract lookups on a named object,
 * GetDependentObjects and GetDependencies. Both lookups take an asynchronous operation and may
 * also take an optional already-loaded object. ParsedSource is readable by anyone but can be set
 * only from this class or its subclasses, so derived lookups are the place that records it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Devart.Shell;
using Devart.Shell.Commands;
using Devart.Shell.Documents;
using Devart.Shell.Options;
using Devart.Shell.Scripting;
using Devart.Shell.Common;
using Devart.Shell.Resources;
using Devart.Shell.Controls;
using Devart.Shell.ExtensibleDocument;
using Devart.Shell.Controls.Progress;
using Devart.Shell.Tools;
using Devart.Shell.UserInterface;
using Devart.Shell.Common.OptionsDialog;
using Devart.Shell.Scripting.Events;

using Devart.Data.Utils;
using Devart.Data;
using Devart.Data.Entity;
using Devart.Data.Linq;

using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Export;
using Devart.DbForge.Info;
using Devart.DbForge.Interfaces;
using Devart.DbForge.VCS;
using Devart.DbForge.Utils;
using Devart.DbForge.Options;
using Devart.DbForge.Resources;
using Devart.DbForge.Security;
using Devart.DbForge.Scripting;
using Devart.DbForge.Scripting.Data;
using Devart.DbForge.DataExplorer;
using Devart.Data.IntelliLang;
using Devart.Data.SqlParser;
using Devart.DbForge.Converters.SqlServer.Native.GenericEditor;
using Devart.DbForge.Parsers.Generic;
using Devart.Shell.Platform;
using Devart.Shell.ContainerDefinition;

namespace Devart.DbForge.DbObjectControllers.Refactoring
{
  public abstract class DependencyExtractor : IDependencyExtractor
  {
    public DependencyExtractor(IIocContainer container, IDataConnectionSupport connectionSupport)
    {
      this.ConnectionSupport = connectionSupport;
      // ServerInfo keeps the value the connection support returned at construction time rather
      // than reading it again on each use.
      this.ServerInfo = connectionSupport.ServerInformation;
      this.NameConverter = container.Resolve<ISchemaObjectNameConverter>();
    }
    
    public string ParsedSource { get; protected set; }

    protected IDataConnectionSupport ConnectionSupport { get; private set; }
    protected IServerInformation ServerInfo { get; private set; }
    protected ISchemaObjectNameConverter NameConverter { get; private set; }
    
    /// <summary>
    /// The trailing parameters default to null, so a caller may pass only the object's identity;
    /// each derived class decides how it handles the null cases.
    /// </summary>
    public abstract IList<DbDependencyInfo> GetDependentObjects(IAsyncOperation asyncOperation, bool allDatabases, bool skipNonSource, string objectType, string objectOwner, 
                                                                 string objectName, string parentObjectName = null, GetBodyAction getBodyAction = null, IDbObject dbObject = null);

    /// <summary>
    /// The command and object parameters are optional here as well, so implementations must cope
    /// with null for both.
    /// </summary>
    public abstract IList<DbDependencyInfo> GetDependencies(IAsyncOperation asyncOperation, string objectType, string objectName, string owner, 
                                                             IDbCommandExtension command = null, IDbObject dbObject = null);
  }
}
