// Stand-in for the members of Wintellect.PowerCollections that the files call.
using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
  public static class Algorithms
  {
    /// <summary>The index of the first item matching the predicate, or -1.</summary>
    public static int FindFirstIndexWhere<T>(IList<T> list, Predicate<T> predicate)
    {
      for (int i = 0; i < list.Count; i++)
        if (predicate(list[i]))
          return i;
      return -1;
    }
  }
}
