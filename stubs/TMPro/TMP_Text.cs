// Stand-in for TextMeshPro's TMPro.TMP_Text: holds a text and lays it out as one quad a character (a plain grid, no font), so that
// code reading or editing the text's geometry runs; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex RichTextTag = new Regex("<[^<>]*>");
        // The quad's two triangles, by its vertices: bottom left, top left, top right, bottom right.
        static readonly int[] QuadTriangles = { 0, 1, 2, 2, 3, 0 };
        static readonly HashSet<TMP_Text> changed = new HashSet<TMP_Text>();
        string m_text = "";
        bool m_havePropertiesChanged;
        TMP_TextInfo m_textInfo;
        Mesh m_mesh;

        static TMP_Text()
        {
            PlayerLoopDriver.frameUpdate += RegenerateChanged;
        }

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == (value ?? "")) return;
                m_text = value ?? "";
                havePropertiesChanged = true;
            }
        }

        public float fontSize { get; set; } = 36f;

        public bool overrideColorTags { get; set; }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public Material fontSharedMaterial { get; set; }

        public Material[] fontSharedMaterials => fontSharedMaterial == null ? null : new[] { fontSharedMaterial };

        // Set when the text must be laid out again; the next frame does it (as TextMeshPro does before rendering).
        public bool havePropertiesChanged
        {
            get { return m_havePropertiesChanged; }
            set
            {
                m_havePropertiesChanged = value;
                if (value) changed.Add(this);
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null) GenerateTextMesh();
                return m_textInfo;
            }
        }

        public new Mesh mesh => m_mesh ?? (m_mesh = new Mesh());

        // Raised after the layout, before the geometry goes to the mesh: handlers may move the vertices.
        public event Action<TMP_TextInfo> OnPreRenderText;

        // A change to the graphic (its colour, its enabling) lays the text out again.
        public override void SetVerticesDirty()
        {
            havePropertiesChanged = true;
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        // Lays the text out now.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            GenerateTextMesh();
        }

        public void UpdateVertexData()
        {
            UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        }

        // Hands the geometry of textInfo, as it stands, to the mesh.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
            if (m_textInfo == null) return;
            TMP_MeshInfo info = m_textInfo.meshInfo[0];
            Mesh target = mesh;
            if ((flags & TMP_VertexDataUpdateFlags.Vertices) != 0) target.vertices = info.vertices;
            if ((flags & TMP_VertexDataUpdateFlags.Uv0) != 0) target.uv = info.uvs0;
            if ((flags & TMP_VertexDataUpdateFlags.Uv2) != 0) target.uv2 = info.uvs2;
            if ((flags & TMP_VertexDataUpdateFlags.Colors32) != 0) target.colors32 = info.colors32;
        }

        static void RegenerateChanged()
        {
            foreach (TMP_Text text in new List<TMP_Text>(changed))
            {
                if (!text)
                {
                    changed.Remove(text);
                }
                else if (text.isActiveAndEnabled)
                {
                    changed.Remove(text);
                    text.GenerateTextMesh();
                }
            }
        }

        // Each character but rich-text tags gets a cell fontSize high and half as wide, lines going down from the top left;
        // a visible character gets a quad of four vertices in the cell, a space or line break none.
        void GenerateTextMesh()
        {
            string shown = RichTextTag.Replace(m_text, "");
            var info = new TMP_TextInfo { characterCount = shown.Length, characterInfo = new TMP_CharacterInfo[shown.Length] };
            int visible = 0;
            foreach (char c in shown)
                if (!char.IsWhiteSpace(c)) visible++;
            var vertices = new Vector3[visible * 4];
            var uvs0 = new Vector2[visible * 4];
            var uvs2 = new Vector2[visible * 4];
            var colors32 = new Color32[visible * 4];
            var normals = new Vector3[visible * 4];
            var tangents = new Vector4[visible * 4];
            var triangles = new int[visible * 6];
            float width = fontSize / 2f;
            float x = 0f;
            float baseLine = -fontSize;
            int vertex = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                char c = shown[i];
                bool isVisible = !char.IsWhiteSpace(c);
                if (c == ' ') info.spaceCount++;
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = c,
                    isVisible = isVisible,
                    vertexIndex = vertex,
                    materialReferenceIndex = 0,
                    baseLine = baseLine,
                    bottomLeft = new Vector3(x, baseLine, 0f),
                    topLeft = new Vector3(x, baseLine + fontSize, 0f),
                    topRight = new Vector3(x + width, baseLine + fontSize, 0f),
                    bottomRight = new Vector3(x + width, baseLine, 0f)
                };
                if (c == '\n')
                {
                    x = 0f;
                    baseLine -= fontSize;
                    continue;
                }
                x += width;
                if (!isVisible) continue;
                TMP_CharacterInfo ch = info.characterInfo[i];
                vertices[vertex] = ch.bottomLeft;
                vertices[vertex + 1] = ch.topLeft;
                vertices[vertex + 2] = ch.topRight;
                vertices[vertex + 3] = ch.bottomRight;
                uvs0[vertex + 1] = new Vector2(0f, 1f);
                uvs0[vertex + 2] = new Vector2(1f, 1f);
                uvs0[vertex + 3] = new Vector2(1f, 0f);
                for (int v = vertex; v < vertex + 4; v++)
                {
                    colors32[v] = color;
                    normals[v] = new Vector3(0f, 0f, -1f);
                    tangents[v] = new Vector4(-1f, 0f, 0f, 1f);
                }
                for (int k = 0; k < 6; k++) triangles[vertex / 4 * 6 + k] = vertex + QuadTriangles[k];
                vertex += 4;
            }
            info.meshInfo = new[]
            {
                new TMP_MeshInfo
                {
                    mesh = mesh,
                    vertices = vertices,
                    uvs0 = uvs0,
                    uvs2 = uvs2,
                    colors32 = colors32,
                    normals = normals,
                    tangents = tangents,
                    triangles = triangles
                }
            };
            m_textInfo = info;
            m_havePropertiesChanged = false;
            OnPreRenderText?.Invoke(info);
            Mesh target = mesh;
            target.Clear();
            target.vertices = vertices;
            target.uv = uvs0;
            target.uv2 = uvs2;
            target.colors32 = colors32;
            target.normals = normals;
            target.tangents = tangents;
            target.triangles = triangles;
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }
    }
}
