/*
 * Lets a component reshape the geometry of the TextMeshPro text or uGUI graphic on the same
 * GameObject. For TextMeshPro, it listens for the global text-changed event. It then either hands
 * each generated mesh to ModifyMesh(Mesh) or copies it into a shared VertexHelper for
 * ModifyMesh(VertexHelper), writes the result back, and uploads the meshes to the canvas
 * renderers. For other graphics it relies on the normal uGUI rebuild, which calls
 * ModifyMesh(VertexHelper) through IMeshModifier. Component references are looked up lazily on
 * first property access, and static scratch lists shared by all instances are reused to avoid
 * allocating per call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMModifier
{
    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        /// <summary>
        /// Scratch buffers shared by every instance; FillVertexHelper refills them for each mesh,
        /// so their contents only mean something during that call.
        /// </summary>
        private static readonly List<Vector2> s_Uv0 = new List<Vector2>();
        private static readonly List<Vector2> s_Uv1 = new List<Vector2>();
        private static readonly List<Vector3> s_Vertices = new List<Vector3>();
        private static readonly List<int> s_Indices = new List<int>();
        private static readonly List<Vector3> s_Normals = new List<Vector3>();
        private static readonly List<Vector4> s_Tangents = new List<Vector4>();

        private static readonly List<Color32> s_Colors = new List<Color32>();
        /// <summary>
        /// A single VertexHelper reused for every mesh in OnTextChanged; it is cleared before each
        /// fill.
        /// </summary>
        private static readonly VertexHelper s_VertexHelper = new VertexHelper();
        /// <summary>
        /// Both lists are filled and then cleared within one call, so they are empty between calls.
        /// </summary>
        private static readonly List<TMP_SubMeshUI> s_SubMeshUIs = new List<TMP_SubMeshUI>();
        private static readonly List<Mesh> s_Meshes = new List<Mesh>();
        /// <summary>
        /// Returned instead of null when nothing renders, so callers can iterate the result without
        /// a null check.
        /// </summary>
        private static readonly Material[] s_EmptyMaterials = new Material[0];
        /// <summary>
        /// Set once Initialize has cached the component references; OnEnable clears it to force
        /// another lookup.
        /// </summary>
        private bool _initialized;

        private CanvasRenderer _canvasRenderer;

        private RectTransform _rectTransform;

        private Graphic _graphic;

        public Graphic graphic
        {
            get
            {
                Initialize();
                return _graphic;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                Initialize();
                return _canvasRenderer;
            }
        }

        /// <summary>
        /// One-element array reused by the materials getter for the Graphic case, so each call
        /// returns the same array with slot 0 refreshed.
        /// </summary>
        private Material[] _materials = new Material[1];

        public TMP_Text textMeshPro
        {
            get
            {
                Initialize();
                return _textMeshPro;
            }
        }

        /// <summary>
        /// The associated RectTransform.
        /// </summary>
        /// <remarks>
        /// This will get the RectTransform on the associated component.
        /// </remarks>
        public RectTransform rectTransform
        {
            get
            {
                Initialize();
                return _rectTransform;
            }
        }

        public bool isTMPro => textMeshPro != null;

        /// <summary>
        /// Active state of the text seen on the previous LateUpdate, used to notice when the text
        /// is enabled or disabled.
        /// </summary>
        private bool _isTextMeshProActive;

        private TMP_Text _textMeshPro;

        /// <summary>
        /// The material that's currently rendering.
        /// </summary>
        public virtual Material material
        {
            get
            {
                // TMP_Text is itself a Graphic, so it is checked first; when text is present, the
                // font's shared material is used rather than Graphic.material.
                if (textMeshPro)
                {
                    return textMeshPro.fontSharedMaterial;
                }

                if (graphic)
                {
                    return graphic.material;
                }

                return null;
            }
            set
            {
                if (textMeshPro)
                {
                    textMeshPro.fontSharedMaterial = value;
                    return;
                }

                if (graphic)
                {
                    graphic.material = value;
                }
            }
        }

        /// <summary>
        /// The materials that are currently rendering.
        /// </summary>
        public virtual Material[] materials
        {
            get
            {
                if (textMeshPro)
                {
                    // fontSharedMaterials may be null, in which case the empty array is returned.
                    return textMeshPro.fontSharedMaterials ?? s_EmptyMaterials;
                }

                if (graphic)
                {
                    _materials[0] = graphic.material;
                    return _materials;
                }

                return s_EmptyMaterials;
            }
        }

        protected BaseMeshEffect() { }

        public virtual void ModifyMesh(Mesh mesh)
        {
        }

        public virtual void ModifyMesh(VertexHelper vh)
        {
        }

        /// <summary>
        /// For TextMeshPro, rebuilds each mesh from the arrays TMP generated, which drops any edits
        /// made by ModifyMesh, and uploads them. It then flags the text so TMP regenerates it, and
        /// that regeneration raises the text-changed event that reapplies the effect in
        /// OnTextChanged. Other graphics get the standard uGUI rebuild request instead.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            if (textMeshPro)
            {
                TMP_TextInfo textInfo = textMeshPro.textInfo;
                if (textInfo != null)
                {
                    foreach (TMP_MeshInfo meshInfo in textInfo.meshInfo)
                    {
                        Mesh mesh = meshInfo.mesh;
                        if (!mesh)
                        {
                            continue;
                        }

                        mesh.Clear();
                        mesh.vertices = meshInfo.vertices;
                        mesh.uv = meshInfo.uvs0;
                        mesh.uv2 = meshInfo.uvs2;
                        mesh.colors32 = meshInfo.colors32;
                        mesh.normals = meshInfo.normals;
                        mesh.tangents = meshInfo.tangents;
                        mesh.triangles = meshInfo.triangles;
                    }
                }

                if (canvasRenderer)
                {
                    canvasRenderer.SetMesh(textMeshPro.mesh);

                    // Only active TMP_SubMeshUI children are collected; each draws its own mesh
                    // through its own canvas renderer, so each needs its own upload.
                    GetComponentsInChildren(false, s_SubMeshUIs);
                    foreach (TMP_SubMeshUI subMeshUI in s_SubMeshUIs)
                    {
                        subMeshUI.canvasRenderer.SetMesh(subMeshUI.mesh);
                    }

                    s_SubMeshUIs.Clear();
                }

                textMeshPro.havePropertiesChanged = true;
                return;
            }

            if (graphic)
            {
                graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// When true, OnTextChanged passes each Mesh straight to ModifyMesh(Mesh); otherwise each
        /// mesh is round-tripped through a VertexHelper and ModifyMesh(VertexHelper).
        /// </summary>
        protected virtual bool isLegacyMeshModifier
        {
            get => false;
        }

        protected virtual void Initialize()
        {
            if (!_initialized)
            {
                _initialized = true;
                // The ?? keeps any reference that is already set, so only missing ones are looked
                // up again.
                _graphic = _graphic ?? GetComponent<Graphic>();
                _canvasRenderer = _canvasRenderer ?? GetComponent<CanvasRenderer>();
                _rectTransform = _rectTransform ?? GetComponent<RectTransform>();
                _textMeshPro = _textMeshPro ?? GetComponent<TMP_Text>();
            }
        }

        protected override void OnEnable()
        {
            // Clearing the flag makes the next property access rerun Initialize.
            _initialized = false;

            SetVerticesDirty();

            if (textMeshPro)
            {
                TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
            }
        }

        protected override void OnDisable()
        {
            // Unsubscribing first means the regeneration requested by SetVerticesDirty no longer
            // reaches OnTextChanged, so the text is redrawn without this effect.
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);

            SetVerticesDirty();
        }

        protected virtual void LateUpdate()
        {
            if (textMeshPro)
            {
                // Refreshes when TMP reports pending property changes or the text's active state
                // differs from last frame, e.g. false last frame and true now.
                if (textMeshPro.havePropertiesChanged || _isTextMeshProActive != textMeshPro.isActiveAndEnabled)
                {
                    SetVerticesDirty();
                }

                _isTextMeshProActive = textMeshPro.isActiveAndEnabled;
            }
        }

        protected override void OnDidApplyAnimationProperties()
        {
            // Animation may have changed the serialized fields that drive the effect, so the mesh
            // is rebuilt.
            SetVerticesDirty();
        }

        private void OnTextChanged(Object changedObject)
        {
            TMP_TextInfo textInfo = textMeshPro.textInfo;

            // The event fires for every TextMeshPro object, so changes from other texts are
            // ignored; text with no characters or only spaces (characterCount 5, spaceCount 5
            // gives 0) is skipped too.
            if (textMeshPro != changedObject || textInfo.characterCount - textInfo.spaceCount <= 0)
            {
                return;
            }

            // Meshes are gathered before any modification runs, and the list is cleared again at
            // the end so no references stay held between calls.
            s_Meshes.Clear();

            foreach (TMP_MeshInfo meshInfo in textInfo.meshInfo)
            {
                s_Meshes.Add(meshInfo.mesh);
            }

            if (isLegacyMeshModifier)
            {
                foreach (Mesh mesh in s_Meshes)
                {
                    ModifyMesh(mesh);
                }
            }
            else
            {
                foreach (Mesh mesh in s_Meshes)
                {
                    // Copy the mesh into the helper, let the subclass edit it, then write the
                    // edited geometry back into the same Mesh.
                    FillVertexHelper(s_VertexHelper, mesh);
                    ModifyMesh(s_VertexHelper);
                    s_VertexHelper.FillMesh(mesh);
                }
            }

            // Modified meshes only reach the screen once uploaded again to the main and sub-mesh
            // canvas renderers.
            if (canvasRenderer)
            {
                canvasRenderer.SetMesh(textMeshPro.mesh);

                GetComponentsInChildren(false, s_SubMeshUIs);
                foreach (TMP_SubMeshUI subMeshUI in s_SubMeshUIs)
                {
                    subMeshUI.canvasRenderer.SetMesh(subMeshUI.mesh);
                }

                s_SubMeshUIs.Clear();
            }

            s_Meshes.Clear();
        }

        /// <summary>
        /// Loads the mesh's vertex streams and submesh 0's indices into the shared lists and
        /// rebuilds them as vertices and triangles; every stream is indexed per vertex, so each
        /// must hold as many entries as the vertex list.
        /// </summary>
        private void FillVertexHelper(VertexHelper vh, Mesh mesh)
        {
            // Clearing first keeps vertices from the previously processed mesh out of the result.
            vh.Clear();

            mesh.GetVertices(s_Vertices);
            mesh.GetColors(s_Colors);
            mesh.GetUVs(0, s_Uv0);
            mesh.GetUVs(1, s_Uv1);
            mesh.GetNormals(s_Normals);
            mesh.GetTangents(s_Tangents);
            mesh.GetIndices(s_Indices, 0);

            for (int i = 0; i < s_Vertices.Count; i++)
            {
                s_VertexHelper.AddVert(s_Vertices[i], s_Colors[i], s_Uv0[i], s_Uv1[i], s_Normals[i], s_Tangents[i]);
            }

            // Indices are read in threes: 0,1,2,2,3,0 becomes triangles (0,1,2) and (2,3,0).
            for (int i = 0; i < s_Indices.Count; i += 3)
            {
                vh.AddTriangle(s_Indices[i], s_Indices[i + 1], s_Indices[i + 2]);
            }
        }
    }
}
