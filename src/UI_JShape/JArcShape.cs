/*
 * Builds the mesh of a ring arc for UI: every step along the arc adds four vertices at rising
 * radii, an inner antialiasing vertex, two solid band vertices and an outer antialiasing vertex,
 * and SetTrianglePattern stitches two neighbouring steps into three quads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI_JShape
{
    public class JArcShape : JDiscShapeBase
    {
        public float width = 100;

        /// <summary>
        /// The 4 equals the vertices one GenerateSector call adds and the stride SetTrianglePattern
        /// uses.
        /// </summary>
        public JArcShape() : base(4) { }

        /// <summary>
        /// Point midway between the two solid vertex positions at t = 0; with radius 200, width 100
        /// and antialiasing 2 their radii are 101 and 199.
        /// </summary>
        public Vector2 startOrigin
        {
            get
            {
                var normalPos = JShapeHelper.GetPointInCircle(0, radius - width + antialiasingAmount * 0.5f, startAngle);
                var aaPos = JShapeHelper.GetPointInCircle(0, radius - antialiasingAmount * 0.5f, startAngle);
                return Vector2.Lerp(normalPos, aaPos, 0.5f);
            }
        }

        protected override void GenerateSector(float t)
        {
            //Aa vertex
            var pos1 = JShapeHelper.GetPointInCircle(t, radius - width - antialiasingAmount * 0.5f, startAngle);
            ApplyPostTransformations(ref pos1);
            var vert1 = new UIVertex()
            {
                color = aaVerterColor,
                position = pos1,
                uv0 = GetUV(pos1)
            };
            // Add order is fixed: SetTrianglePattern reads this step's vertices as offsets 0 to 3,
            // from inner to outer.
            vh.AddVert(vert1);
            vertexList.Add(vert1);

            //Normal vertex
            var pos2 = JShapeHelper.GetPointInCircle(t, radius - width + antialiasingAmount * 0.5f, startAngle);
            ApplyPostTransformations(ref pos2);
            var vert2 = new UIVertex()
            {
                color = color,
                position = pos2,
                uv0 = GetUV(pos2)
            };
            vh.AddVert(vert2);
            vertexList.Add(vert2);

            var pos3 = JShapeHelper.GetPointInCircle(t, radius - antialiasingAmount * 0.5f, startAngle);
            ApplyPostTransformations(ref pos3);
            var vert3 = new UIVertex()
            {
                color = color,
                position = pos3,
                uv0 = GetUV(pos3)
            };
            vh.AddVert(vert3);
            vertexList.Add(vert3);

            //AA Vertex
            var pos4 = JShapeHelper.GetPointInCircle(t, radius + antialiasingAmount * 0.5f, startAngle);
            ApplyPostTransformations(ref pos4);
            var vert4 = new UIVertex()
            {
                color = aaVerterColor,
                position = pos4,
                uv0 = GetUV(pos4)
            };
            vh.AddVert(vert4);
            vertexList.Add(vert4);
        }

        /// <summary>
        /// index is a step's first vertex and index + 4 to index + 7 are the same radii one step
        /// on; the three triangle pairs fill the inner fringe, the solid band and the outer fringe.
        /// </summary>
        protected override void SetTrianglePattern(int index)
        {
            vh.AddTriangle(index, index + 4, index + 1);
            vh.AddTriangle(index + 1, index + 4, index + 5);

            vh.AddTriangle(index + 1, index + 5, index + 2);
            vh.AddTriangle(index + 2, index + 5, index + 6);

            vh.AddTriangle(index + 2, index + 6, index + 3);
            vh.AddTriangle(index + 3, index + 6, index + 7);
        }
    }
}
