/*
 * Builds a disc or pie slice as a fan around a centre vertex, with a rim of fading vertices for
 * antialiasing. BuildShape appends the centre vertex, then an opaque inner and a transparent outer
 * vertex per sector boundary, and SetTriangles stitches those pairs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI_JShape
{

    public class JDiscShape : JDiscShapeBase
    {
        /// <summary>
        /// A skip of 2 matches the two vertices each sector adds.
        /// </summary>
        public JDiscShape() : base(2)
        {
        }

        protected override void BuildShape()
        {
            vertexList.Clear();
            if (fill <= 0)
                return;

            sectors = Mathf.Max(sectors, 4);
            aaVerterColor = new Color(color.r, color.g, color.b, 0);

            Vector2 centerOfCircle = Vector2.zero;
            ApplyPostTransformations(ref centerOfCircle);
            UIVertex centerVert = new UIVertex
            {
                color = color,
                position = centerOfCircle,
                uv0 = GetUV(centerOfCircle)
            };
            vh.AddVert(centerVert);
            vertexList.Add(centerVert);

            // The inclusive bound gives sectors+1 boundaries, so the last one lands exactly at
            // fill; e.g. sectors 4 and fill 0.5 give t = 0, 0.125, 0.25, 0.375, 0.5.
            for (float i = 0; i <= sectors; i++)
            {
                float t = (i / sectors) * fill;
                GenerateSector(t);
            }
        }

        protected override void GenerateSector(float t)
        {
            // The inner and outer rims straddle radius by half the antialiasing width, and the
            // outer vertex is transparent so the edge fades out.
            Vector2 p1 = JShapeHelper.GetPointInCircle(t, radius - (antialiasingAmount * .5f), startAngle);
            ApplyPostTransformations(ref p1);
            UIVertex v1 = new UIVertex
            {
                color = color,
                position = p1,
                uv0 = GetUV(p1)
            };
            vh.AddVert(v1);
            vertexList.Add(v1);

            Vector2 p2 = JShapeHelper.GetPointInCircle(t, radius + (antialiasingAmount * .5f), startAngle);
            ApplyPostTransformations(ref p2);
            UIVertex v2 = new UIVertex
            {
                color = aaVerterColor,
                position = p2,
                uv0 = GetUV(p2)
            };
            vh.AddVert(v2);
            vertexList.Add(v2);
        }

        protected override void SetTriangles()
        {
            int i = startVertexIndex;
            // With the centre at startVertexIndex, sector k's inner vertex sits at +1+2k and its
            // outer at +2+2k; stopping three short of the end keeps index+4 in range.
            while (i < vh.currentVertCount - 3)
            {
                SetTrianglePattern(i);
                i += trianglePatternSkip;
            }
        }

        protected override void SetTrianglePattern(int index)
        {
            // One fan triangle from the centre, then two triangles forming the antialiasing quad
            // between neighbouring boundaries.
            vh.AddTriangle(startVertexIndex, index + 1, index + 3);
            vh.AddTriangle(index + 1, index + 2, index + 4);
            vh.AddTriangle(index + 1, index + 4, index + 3);
        }
    }
}
