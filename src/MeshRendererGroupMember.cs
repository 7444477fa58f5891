using UnityEngine;

#region Editor
#if UNITY_EDITOR
using UnityEditor;
#endif
#endregion

[RequireComponent( typeof(MeshRenderer) )]
public sealed class MeshRendererGroupMember : AlphaMemberBase
{
	[HideInInspector]
	[SerializeField]
	private MeshRenderer m_MeshRenderer;

	[HideInInspector]
	[SerializeField]
	private Color m_MemberColor = new Color(1, 1, 1, 1);

	[SerializeField]
	string colorPropertyName = "_BaseColor";
	int colorPropertyId;

	MaterialPropertyBlock materialPropertyBlock;

	public MeshRenderer meshRenderer
	{
		get
		{
			if (m_MeshRenderer == null)
			{
				colorPropertyId = Shader.PropertyToID(colorPropertyName);
				m_MeshRenderer = GetComponent<MeshRenderer>();


				if (materialPropertyBlock == null)
				{
					materialPropertyBlock = new MaterialPropertyBlock();
					m_MemberColor = meshRenderer.sharedMaterial.color;
				}

				if (meshRenderer.HasPropertyBlock())
				{
					meshRenderer.GetPropertyBlock(materialPropertyBlock);
				}
			}

			return m_MeshRenderer;
		}
	}

	void UpdatePropertyBlock()
    {
		colorPropertyId = Shader.PropertyToID(colorPropertyName);
		if (materialPropertyBlock == null)
		{
			materialPropertyBlock = new MaterialPropertyBlock();
			m_MemberColor = meshRenderer.sharedMaterial.color;
		}

		if (meshRenderer.HasPropertyBlock())
		{
			meshRenderer.GetPropertyBlock(materialPropertyBlock);
		}
	}

	public Color color
	{
		get { return m_MemberColor; }
		set
		{
			UpdatePropertyBlock();
			m_MemberColor = value;
			OnAlphaChange();
		}
	}

	public override float Alpha
	{
		get { return m_MemberColor.a; }
		set
		{
			UpdatePropertyBlock();
			m_MemberColor.a = value;
			color = m_MemberColor;
			OnAlphaChange();
		}
	}

	public override void OnAlphaChange()
	{
		UpdatePropertyBlock();
		float _Alpha = m_MemberColor.a * CalculatedAlpha();

		meshRenderer.forceRenderingOff = Mathf.Approximately(0, _Alpha);

		Color _Color = new Color(m_MemberColor.r, m_MemberColor.g, m_MemberColor.b, _Alpha);

		materialPropertyBlock.SetColor(colorPropertyId, _Color);
		meshRenderer.SetPropertyBlock(materialPropertyBlock);

		base.OnAlphaChange();
	}

}
