/*
 * Editor attribute that keeps, as requiredType, the Type given to its constructor.
 */
using System;
using UnityEngine;

public class RequireInterfaceAttribute : PropertyAttribute
{
    public Type requiredType { get; private set; }
    public RequireInterfaceAttribute (Type type)
    {
        requiredType = type;
    }
}
