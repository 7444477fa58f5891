using UnityEngine;

using TMPro;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[RequireComponent( typeof(TextMeshPro) )]
public sealed class TextMeshProGroupMember : AlphaMemberBase
{
	[HideInInspector]
	[SerializeField]
	private TextMeshPro m_TextMeshPro;

	[Range(0,1)]
	[SerializeField]
	private float alpha = 1;

	public TextMeshPro textMeshPro
	{
		get
		{
			if (m_TextMeshPro == null)
			{
				m_TextMeshPro = GetComponent<TextMeshPro>();
				alpha = m_TextMeshPro.alpha;
			}

			return m_TextMeshPro;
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
		textMeshPro.alpha = _Alpha;
		textMeshPro.renderer.forceRenderingOff = Mathf.Approximately(0, _Alpha);

		base.OnAlphaChange();
	}

}
