// Stand-in for Unity's LineRenderer: draws a line through points; here it holds the points.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        // Growing keeps the points there are and adds points at the origin.
        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }
}
