// Stand-in for the pair of the PowerCollections library: two values compared first by First, then by Second.
using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
  public struct Pair<TFirst, TSecond> : IComparable, IComparable<Pair<TFirst, TSecond>>
  {
    public TFirst First;
    public TSecond Second;

    public Pair(TFirst first, TSecond second)
    {
      First = first;
      Second = second;
    }

    public int CompareTo(Pair<TFirst, TSecond> other)
    {
      int result = Comparer<TFirst>.Default.Compare(First, other.First);
      return result != 0 ? result : Comparer<TSecond>.Default.Compare(Second, other.Second);
    }

    int IComparable.CompareTo(object obj) => CompareTo((Pair<TFirst, TSecond>)obj);

    public override string ToString() => "First: " + First + ", Second: " + Second;
  }
}
