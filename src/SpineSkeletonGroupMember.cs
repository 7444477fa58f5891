using UnityEngine;
using Spine.Unity;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[RequireComponent(typeof(SkeletonAnimation))]
public sealed class SpineSkeletonGroupMember : AlphaMemberBase
{
    [HideInInspector]
    [SerializeField]
    private SkeletonAnimation m_SkeletonAnimation;

    [Range(0, 1)]
    [SerializeField]
    private float alpha = 1;

    public Spine.Skeleton skeleton
    {
        get
        {
            if (m_SkeletonAnimation == null)
            {
                m_SkeletonAnimation = GetComponent<SkeletonAnimation>();
            }

            if (m_SkeletonAnimation.skeleton == null)
            {
                m_SkeletonAnimation.Initialize(true);
                alpha = m_SkeletonAnimation.skeleton.GetColor().a;
            }

            return m_SkeletonAnimation.skeleton;
        }
    }

    public override float Alpha
    {
        get { return alpha; }
        set
        {
            alpha = value;
            OnAlphaChange();
        }

    }

    public override void OnAlphaChange()
    {
        float _Alpha = alpha * CalculatedAlpha();

        var skeletonColor = skeleton.GetColor();
        skeletonColor.a = _Alpha;
        skeleton.SetColor(skeletonColor);

        m_SkeletonAnimation.meshRenderer.forceRenderingOff = Mathf.Approximately(0, _Alpha);

        base.OnAlphaChange();
    }

}
