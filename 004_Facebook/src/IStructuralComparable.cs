/*
 * Declares ordering against another object through a caller-supplied IComparer.
 */
using System.Collections;

public interface IStructuralComparable
{
    int CompareTo(object other, IComparer comparer);
}
