/*
 * Holds the data passed around during a refactoring. An item records one text location with its
 * original text, the replacement text and the objects involved. An entry groups a main item with
 * its sibling and dependency items, plus an optional script getter for the main object. Both types
 * are plain containers with no logic beyond a default.
 */
using System.Collections;
using System.Collections.Generic;

using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Resources;

using Devart.DbForge;
using Devart.DbForge.Scripting.Data;
using Devart.DbForge.Scripting;
using Devart.DbForge.Scripting.Data.Controls;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Utils;
using Devart.DbForge.Options;
using Devart.DbForge.Resources;
using Devart.DbForge.Interfaces;
using Devart.DbForge.Controls;
using Devart.Data.SqlDom;
using Devart.Data.SqlParser;
using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.DbObjectControllers.Refactoring;

namespace Devart.DbForge.DbObjectControllers.Refactoring
{
  public class DbObjectRefactorItem : IDbObjectRefactorItem
  {
    public DbObjectRefactorItem()
    {
      // Items start marked for renaming, so a caller must clear PerformRenaming to leave one out.
      PerformRenaming = true;
    }

    public ITextMarker TextMarker { get; set; }
    public ITextAddress Address { get; set; }
    public string OriginalText { get; set; }
    public bool PerformRenaming { get; set; }
    public string MatchTextLine { get; set; }
    public string RenameWithText { get; set; }
    public string RenameWithNotValidatedText { get; set; }
    public IDbObject RenamingOriginalObject { get; set; }
    public IDbObject RenamingLocalObject { get; set; }
    public IDbObject DependentObject { get; set; }
    public string DependentObjectText { get; set; }
  }

  public class DbObjectRefactorEntry : IDbObjectRefactorEntry
  {
    /// <summary>
    /// The lists are stored as given, not copied, so later changes the caller makes to them show
    /// through Siblings and Dependencies; null lists stay null.
    /// </summary>
    public DbObjectRefactorEntry(IDbObjectRefactorItem mainItem, IList<IDbObjectRefactorItem> siblings, IList<IDbObjectRefactorItem> dependencies)
    {
      MainItem = mainItem;
      Siblings = siblings;
      Dependencies = dependencies;
    }

    public IDbObjectRefactorItem MainItem { get; private set; }
    public IList<IDbObjectRefactorItem> Siblings { get; private set; }
    public IList<IDbObjectRefactorItem> Dependencies { get; private set; }
    /// <summary>
    /// Unlike the three items fixed by the constructor, this can be set after construction.
    /// </summary>
    public GetScriptAction MainObjectScriptGetter { get; set; }
  }


}
