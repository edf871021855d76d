// Stand-in for the IDE's rename-refactoring and dependency contracts.
using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge
{
  public delegate string GetBodyAction(IDbObject dbObject);

  public delegate string GetScriptAction(IDbObjectRefactorEntry entry);

  /// <summary>An object one object depends on, or that depends on it.</summary>
  public class DbDependencyInfo
  {
  }

  public interface IDependencyExtractor
  {
    string ParsedSource { get; }
    IList<DbDependencyInfo> GetDependentObjects(IAsyncOperation asyncOperation, bool allDatabases, bool skipNonSource, string objectType, string objectOwner,
      string objectName, string parentObjectName = null, GetBodyAction getBodyAction = null, IDbObject dbObject = null);
    IList<DbDependencyInfo> GetDependencies(IAsyncOperation asyncOperation, string objectType, string objectName, string owner,
      IDbCommandExtension command = null, IDbObject dbObject = null);
  }

  /// <summary>One place of text to rename.</summary>
  public interface IDbObjectRefactorItem
  {
    ITextMarker TextMarker { get; set; }
    ITextAddress Address { get; set; }
    string OriginalText { get; set; }
    bool PerformRenaming { get; set; }
    string MatchTextLine { get; set; }
    string RenameWithText { get; set; }
    string RenameWithNotValidatedText { get; set; }
    IDbObject RenamingOriginalObject { get; set; }
    IDbObject RenamingLocalObject { get; set; }
    IDbObject DependentObject { get; set; }
    string DependentObjectText { get; set; }
  }

  /// <summary>The renaming of one object: its own text, its siblings and the objects depending on it.</summary>
  public interface IDbObjectRefactorEntry
  {
    IDbObjectRefactorItem MainItem { get; }
    IList<IDbObjectRefactorItem> Siblings { get; }
    IList<IDbObjectRefactorItem> Dependencies { get; }
    GetScriptAction MainObjectScriptGetter { get; set; }
  }
}
