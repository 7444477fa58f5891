using System;
using UnityEngine;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[ExecuteInEditMode]
public abstract class AlphaGroupBase : AlphaMemberBase
{
    [Range( 0, 1 )]
    [SerializeField]
    protected float m_GroupAlpha = 1;

    public override float Alpha
    {
        get { return m_GroupAlpha; }
        set
        {
            m_GroupAlpha = Mathf.Clamp01(value);
            OnAlphaChange();
        }
    }

    protected override float CalculatedAlpha()
    {
        return base.CalculatedAlpha() * m_GroupAlpha;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        AlphaMemberBase[] _Members = GetComponentsInChildren<AlphaMemberBase>();
        foreach (AlphaMemberBase _Member in _Members)
        {
            if (_Member.HasParent) continue;

            _Member.UpdateMemberParent();
        }
    }
}
