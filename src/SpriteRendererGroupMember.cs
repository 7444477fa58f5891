using UnityEngine;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[RequireComponent( typeof(SpriteRenderer) )]
public sealed class SpriteRendererGroupMember : AlphaMemberBase
{
	[HideInInspector]
	[SerializeField]
	private Color m_MemberColor = new Color(1, 1, 1, 1);

	private SpriteRenderer m_SpriteRenderer;

	public SpriteRenderer spriteRenderer
	{
		get
		{
			if (m_SpriteRenderer == null)
			{
				m_SpriteRenderer = GetComponent<SpriteRenderer>();
			}

			return m_SpriteRenderer;
		}
	}

	public Color color
	{
		get { return m_MemberColor; }
		set
		{
			m_MemberColor = value;
			OnAlphaChange();
		}
	}

	public override float Alpha
	{
		get { return m_MemberColor.a; }
		set
		{
			m_MemberColor.a = value;
			color = m_MemberColor;
			OnAlphaChange();
		}
	}

	public override void OnAlphaChange()
	{
		float _Alpha = m_MemberColor.a * CalculatedAlpha();

		spriteRenderer.forceRenderingOff = Mathf.Approximately(0, _Alpha);

		spriteRenderer.color = spriteRenderer.color = new Color(m_MemberColor.r, m_MemberColor.g, m_MemberColor.b, _Alpha);

		base.OnAlphaChange();
	}

}
