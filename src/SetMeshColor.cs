/*
 * Paints every vertex of this object's mesh instance with one color. Awake must run before
 * SetColor. The color array is sized once from the vertex count on the first call and reused
 * afterwards.
 */
using UnityEngine;

public class SetMeshColor : MonoBehaviour
{
    private Mesh mesh;
    private Color32[] cachedColors;

    private void Awake()
    {
        mesh = GetComponent<MeshFilter>().mesh;
    }

    public void SetColor(Color color)
    {
        if (cachedColors == null)
        {
            cachedColors = new Color32[mesh.vertices.Length];
        }

        for (int i = 0; i < cachedColors.Length; i++) cachedColors[i] = color;
        mesh.SetColors(cachedColors);
    }
}
