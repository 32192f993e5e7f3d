using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A pair of values, as the scene scripts use it without importing System. Comparison and hashing
/// go item by item through the given comparer.
/// </summary>
public class Tuple<T1, T2> : IStructuralComparable, ITuple
{
    private readonly T1 item1;
    private readonly T2 item2;

    public Tuple(T1 item1, T2 item2)
    {
        this.item1 = item1;
        this.item2 = item2;
    }

    public T1 Item1 { get { return item1; } }

    public T2 Item2 { get { return item2; } }

    int ITuple.Size { get { return 2; } }

    int IStructuralComparable.CompareTo(object other, IComparer comparer)
    {
        if (other == null)
        {
            return 1;
        }

        var tuple = (Tuple<T1, T2>)other;
        int c = comparer.Compare(item1, tuple.item1);
        return c != 0 ? c : comparer.Compare(item2, tuple.item2);
    }

    int ITuple.GetHashCode(IEqualityComparer comparer)
    {
        return comparer.GetHashCode(item1) * 31 + comparer.GetHashCode(item2);
    }

    string ITuple.ToString(StringBuilder sb)
    {
        return sb.Append(item1).Append(", ").Append(item2).Append(')').ToString();
    }

    public override string ToString()
    {
        return ((ITuple)this).ToString(new StringBuilder("("));
    }
}
