/*
 * Runs one of two refactoring steps as an asynchronous operation: building refactor entries for an
 * object, a related object and a new name, or turning a list of entries into text. Each
 * constructor supplies the inputs for one step, and the matching delegate is assigned afterwards
 * through SetEntriesBuilder or SetEntriesSummarizer. DoWork calls whichever delegate applies and
 * stores its output. GetResultEntries or GetResultText then returns that output, so a delegate
 * must be set before the operation runs.
 */
using System.Collections.Generic;
using System.Collections;

using Devart.Shell;
using Devart.Shell.Commands;
using Devart.Shell.Options;

using Devart.DbForge.DbObjects;
using Devart.DbForge.Scripting.Data;
using Devart.DbForge.Utils;
using Devart.DbForge.Resources;
using Devart.DbForge.Interfaces;
using Devart.DbForge.Info;
using Devart.DbForge.Data;
using Devart.Data.SqlParser;
using Devart.DbForge.Parsers;
using Devart.DbForge.Parsers.Generic;
using Devart.DbForge.Parsers.Stubs;
using System.ComponentModel;
using Devart.Shell.Common;
using Devart.DbForge.Converters.SqlServer.Native.GenericEditor;
using EditorParsingHandler = Devart.DbForge.Converters.SqlServer.Native.GenericEditor.ParsingHandler;
using EditorDmlStatement = Devart.DbForge.Converters.SqlServer.Native.GenericEditor.DmlStatement;
using Devart.DbForge.Controls;
using Devart.DbForge.Options;
using Devart.DbForge.Scripting;
using Devart.Shell.Tools;
using Devart.DbForge.Export;
using Devart.DbForge.Schema.Providers;
using System.Diagnostics.CodeAnalysis;
using Devart.DbForge;

namespace RefactorEntryOperations
{
  internal class RefactorEntryOperation : Devart.Shell.Common.AsyncOperation.AsyncOperation
  {
    private IDbObject dbObject;
    private IDbObject relatedObject;
    private string newName;
    private IList<IDbObjectRefactorEntry> entries;
    private RefactorEntryDelegates.RefactorEntriesBuilderHandler entriesBuilder;
    private RefactorTextDelegates.RefactorItemsToTextHandler entriesSummarizer;
    private IList<IDbObjectRefactorEntry> resultEntries;
    private string resultText;

    /// <summary>
    /// This constructor fills only the inputs the entries builder uses, and entries stays null.
    /// </summary>
    internal RefactorEntryOperation(IDbObject dbObject, IDbObject relatedObject, string newName) : base((ISynchronizeInvoke) null, true)
    {
      this.dbObject = dbObject;
      this.relatedObject = relatedObject;
      this.newName = newName;
    }

    /// <summary>
    /// This constructor fills only the entries the summarizer uses, and the object fields and
    /// newName stay null.
    /// </summary>
    internal RefactorEntryOperation(IList<IDbObjectRefactorEntry> entries)
        : base((ISynchronizeInvoke)null, true)
    {
      this.entries = entries;
    }

    public RefactorEntryDelegates.RefactorEntriesBuilderHandler GetEntriesBuilder()
    {
      return entriesBuilder;
    }

    public void SetEntriesBuilder(RefactorEntryDelegates.RefactorEntriesBuilderHandler builder)
    {
      entriesBuilder = builder;
    }

    public RefactorTextDelegates.RefactorItemsToTextHandler GetEntriesSummarizer()
    {
      return entriesSummarizer;
    }

    public void SetEntriesSummarizer(RefactorTextDelegates.RefactorItemsToTextHandler summarizer)
    {
      entriesSummarizer = summarizer;
    }

    public IList<IDbObjectRefactorEntry> GetResultEntries()
    {
      return resultEntries;
    }

    /// <summary>
    /// Only DoWork sets the results, so callers read them through the getters after the operation
    /// has run.
    /// </summary>
    private void SetResultEntries(IList<IDbObjectRefactorEntry> value)
    {
      resultEntries = value;
    }

    public string GetResultText()
    {
      return resultText;
    }

    private void SetResultText(string value)
    {
      resultText = value;
    }

    protected override void DoWork()
    {
      // The builder takes precedence when both delegates are set, so the summarizer runs only when
      // no builder is assigned. For example, with both set only GetResultEntries gets a value, and
      // GetResultText stays null. With neither set, DoWork does nothing and both results stay
      // null.
      if (GetEntriesBuilder() != null)
      {
        SetResultEntries(GetEntriesBuilder()(dbObject, relatedObject, newName));
      }
      else if (GetEntriesSummarizer() != null)
      {
        SetResultText(GetEntriesSummarizer()(entries));
      }
    }
  }
}
