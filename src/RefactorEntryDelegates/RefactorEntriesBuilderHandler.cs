/*
 * Delegate type that builds refactoring entries from an original object, a local object and a new
 * name.
 */
using System.Collections.Generic;
using Devart.DbForge;
using Devart.Shell;


namespace RefactorEntryDelegates 
{
  internal delegate IList<IDbObjectRefactorEntry> RefactorEntriesBuilderHandler(IDbObject originalDbObject, IDbObject localDbObject, string newName);
}
