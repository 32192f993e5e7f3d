/*
 * Declares an empty attribute type with no members, so it can only serve as a marker.
 */
using System;

namespace HardCore
{
    public class DisabledAttribute : System.Attribute
    {
    }
}
