/*
 * Property attribute that stores one float upper bound, fixed at construction and exposed
 * read-only through Value.
 */
using UnityEngine;

public class MaxValueAttribute : PropertyAttribute
{
    private float value;

    public MaxValueAttribute(float value)
    {
        this.value = value;
    }

    public float Value
    {
        get
        {
            return value;
        }
    }
}
