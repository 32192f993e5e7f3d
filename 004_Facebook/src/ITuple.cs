/*
 * Internal tuple contract: element count, StringBuilder formatting, and comparer-based hashing.
 */
using System.Collections;
using System.Text;

internal interface ITuple
{
    string ToString(StringBuilder sb);
    int GetHashCode(IEqualityComparer comparer);
    int Size { get; }
}
