using UnityEngine;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[ExecuteInEditMode]
public class AlphaRendererGroup : AlphaGroupBase
{
}
