/*
 * Base for UI meshes appended to a VertexHelper. Build records where this shape's vertices start,
 * lets the subclass emit them in BuildShape, then runs SetTriangles over them in fixed-size
 * groups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI_JShape
{
    public abstract class JShapeBase
    {
        protected VertexHelper vh;
        protected RectTransform rectTransform;
        public float pixelsPerUnitMultiplier = 1;
        protected int startVertexIndex;
        protected readonly int trianglePatternSkip;
        public List<UIVertex> vertexList = new List<UIVertex>();

        //Post transformation
        public Vector2 position = Vector2.zero;

        public Vector2 scale = Vector2.one;

        //Vertex customization
        public Color color = Color.white;

        public JShapeBase(int trianglePatternSkip)
        {
            this.trianglePatternSkip = trianglePatternSkip;
        }

        public void Build(VertexHelper vh, RectTransform rectTransform)
        {
            this.vh = vh;
            this.rectTransform = rectTransform;
            // Recording the current count lets this shape follow vertices already in the helper.
            // BuildShape must run before SetTriangles, which reads the final count.
            startVertexIndex = vh.currentVertCount;
            BuildShape();
            SetTriangles();
        }


        protected virtual Vector2 GetUV(Vector2 vertexPos)
        {
            // Maps a pivot-relative position into the rect's normalised space; e.g. size 100×100,
            // pivot 0.5 and position (50,0) give UV (1, 0.5).
            return vertexPos / rectTransform.sizeDelta * pixelsPerUnitMultiplier + rectTransform.pivot;
        }


        protected virtual void ApplyPostTransformations(ref Vector2 vextexPosition)
        {
            // The offset is added before scaling, so it is scaled too: vertex (5,0), position
            // (10,0) and scale 2 give (30,0).
            vextexPosition = (vextexPosition + position) * scale;
        }


        protected virtual void SetTriangles()
        {
            int i = startVertexIndex;
            while (i < vh.currentVertCount - trianglePatternSkip)
            {
                SetTrianglePattern(i);
                i += trianglePatternSkip;
            }
        }

        protected abstract void SetTrianglePattern(int index);

        protected virtual void BuildShape()
        {
            vertexList.Clear();
        }
    }
}
