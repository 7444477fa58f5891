// Stand-in for TextMeshPro's TMPro.TMP_CharacterInfo: where one character of a text lies and which vertices its quad takes.
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        // The first of the quad's four vertices in meshInfo[materialReferenceIndex]: bottom left, top left, top right, bottom right.
        public int vertexIndex;
        public int materialReferenceIndex;
        public float baseLine;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }
}
