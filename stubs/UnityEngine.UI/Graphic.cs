// Stand-in for Unity's UnityEngine.UI.Graphic: a UI element with a colour and a mesh. The mesh is built for real
// (OnPopulateMesh, then the IMeshModifiers on the object) when it is dirty, once a frame; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> dirtyGraphics = new HashSet<Graphic>();

        [SerializeField] Color m_Color = Color.white;
        bool verticesDirty;
        bool materialDirty;
        Action fade;

        // The mesh as last built.
        internal readonly VertexHelper mesh = new VertexHelper();

        static Graphic()
        {
            PlayerLoopDriver.frameUpdate += RebuildDirty;
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        protected override void OnDisable()
        {
            StopFade();
            base.OnDisable();
        }

        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
            dirtyGraphics.Add(this);
        }

        public virtual void SetMaterialDirty()
        {
            materialDirty = true;
            dirtyGraphics.Add(this);
        }

        // What the canvas does before it renders: the dirty mesh is built again.
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (verticesDirty) UpdateGeometry();
            // Unity's Graphic also gives the material and texture to the CanvasRenderer here when
            // the material is dirty; this stub only clears the flag.
            materialDirty = false;
        }

        protected virtual void UpdateGeometry()
        {
            // Unlike Unity, which then fills a Mesh and sets it on the CanvasRenderer, the result
            // stays in this VertexHelper and nothing is handed on; and with no RectTransform this
            // stub returns before the mesh modifiers run, where Unity still runs them.
            verticesDirty = false;
            mesh.Clear();
            if (rectTransform == null) return;
            OnPopulateMesh(mesh);
            foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
                if (!(modifier is Behaviour b) || b.isActiveAndEnabled) modifier.ModifyMesh(mesh);
        }

        // One quad over the rectangle in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new UIVertex { position = new Vector3(r.x, r.y), color = color, uv0 = new Vector2(0f, 0f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.x, r.y + r.height), color = color, uv0 = new Vector2(0f, 1f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.x + r.width, r.y + r.height), color = color, uv0 = new Vector2(1f, 1f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.x + r.width, r.y), color = color, uv0 = new Vector2(1f, 0f) });
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Fades the CanvasRenderer's alpha to the value over the duration, on the player's clock.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            StopFade();
            CanvasRenderer target = canvasRenderer;
            if (target == null) return;
            if (duration <= 0f || !isActiveAndEnabled)
            {
                target.SetAlpha(alpha);
                return;
            }
            float start = target.alpha;
            float elapsed = 0f;
            fade = () =>
            {
                if (!target || !isActiveAndEnabled)
                {
                    StopFade();
                    return;
                }
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                target.SetAlpha(Mathf.Lerp(start, alpha, t));
                if (t >= 1f) StopFade();
            };
            PlayerLoopDriver.frameUpdate += fade;
        }

        void StopFade()
        {
            if (fade == null) return;
            PlayerLoopDriver.frameUpdate -= fade;
            fade = null;
        }

        static void RebuildDirty()
        {
            Graphic[] dirty = new Graphic[dirtyGraphics.Count];
            dirtyGraphics.CopyTo(dirty);
            dirtyGraphics.Clear();
            foreach (Graphic g in dirty)
                if (g && g.IsActive()) g.Rebuild(CanvasUpdate.PreRender);
        }
    }
}
