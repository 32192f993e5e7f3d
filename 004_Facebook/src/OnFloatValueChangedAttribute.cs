/*
 * Property attribute that stores a method name as a string, set at construction and exposed
 * read-only through MethodName.
 */
using UnityEngine;

public class OnFloatValueChangedAttribute : PropertyAttribute
{
    private string methodName;

    public OnFloatValueChangedAttribute(string methodName)
    {
        this.methodName = methodName;
    }

    public string MethodName
    {
        get
        {
            return methodName;
        }
    }
}
