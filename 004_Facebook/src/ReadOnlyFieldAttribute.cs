/*
 * Marker property attribute with no members of its own beyond what PropertyAttribute supplies.
 */
using UnityEngine;

public class ReadOnlyFieldAttribute : PropertyAttribute
{
}
