using System;
using UnityEngine;

/// <summary>
/// Property Attribute to specify that you want a field to appear readOnly in the Unity Editor
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute { }
