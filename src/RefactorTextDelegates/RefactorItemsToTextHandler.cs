/*
 * Delegate type that turns a list of refactoring entries into one string.
 */
using System.Collections.Generic;
using Devart.DbForge;

namespace RefactorTextDelegates
{
    internal delegate string RefactorItemsToTextHandler(IList<IDbObjectRefactorEntry> refactorItems);
}
