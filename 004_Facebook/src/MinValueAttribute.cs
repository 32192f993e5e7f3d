/*
 * Property attribute that stores one float lower bound, fixed at construction and exposed
 * read-only through Value.
 */
using UnityEngine;

public class MinValueAttribute : PropertyAttribute
{
    private float value;

    public MinValueAttribute(float value)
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
