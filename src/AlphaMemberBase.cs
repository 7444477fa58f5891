using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something whose alpha an AlphaGroupBase above it in the hierarchy multiplies: its shown alpha
/// is its own Alpha times the CalculatedAlpha of its nearest parent group, and a group's change
/// reaches every member under it.
/// </summary>
public abstract class AlphaMemberBase : MonoBehaviour
{
    private AlphaMemberBase m_Parent;
    private readonly List<AlphaMemberBase> m_Members = new List<AlphaMemberBase>();

    public bool HasParent => m_Parent != null;

    public abstract float Alpha { get; set; }

    /// <summary>
    /// The product of the group alphas above this member.
    /// </summary>
    protected virtual float CalculatedAlpha()
    {
        return m_Parent != null ? m_Parent.CalculatedAlpha() : 1f;
    }

    /// <summary>
    /// Passes the change on to the members of this group.
    /// </summary>
    public virtual void OnAlphaChange()
    {
        foreach (AlphaMemberBase member in m_Members.ToArray())
        {
            if (member != null)
            {
                member.OnAlphaChange();
            }
        }
    }

    /// <summary>
    /// Joins the nearest AlphaGroupBase above this object, and applies its alpha.
    /// </summary>
    public void UpdateMemberParent()
    {
        AlphaMemberBase parent = null;
        for (Transform t = transform.parent; t != null && parent == null; t = t.parent)
        {
            parent = t.GetComponent<AlphaGroupBase>();
        }

        if (parent != m_Parent)
        {
            m_Parent?.m_Members.Remove(this);
            m_Parent = parent;
            m_Parent?.m_Members.Add(this);
        }

        OnAlphaChange();
    }

    protected virtual void OnEnable()
    {
        UpdateMemberParent();
    }

    protected virtual void OnDisable()
    {
        m_Parent?.m_Members.Remove(this);
        m_Parent = null;
    }
}
