/*
 * Bends TextMeshPro text along an AnimationCurve. While enabled, WarpText runs before each render;
 * it moves every visible character so its baseline midpoint sits on the curve, turns it toward the
 * curve's slope and scales it by TextSizeVariation, all from the character's normalized horizontal
 * position. ForceWarpUpdate rebuilds and warps the mesh once on demand.
 */
using UnityEngine;

namespace core.utils.TextVertexUtilities
{
    public class TextWarpEffect : MonoBehaviour
    {
        /// <summary>
        /// Height offset over normalized x, 0 at the first character's left edge and 1 at the last
        /// one's right edge, multiplied by CurveScale; the flat default leaves the text straight.
        /// </summary>
        public AnimationCurve VertexCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
        public float CurveScale = 1.0f;
        [Range(0f, 1f)]
        public float TextOrientation = 1.0f;
        public AnimationCurve TextSizeVariation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        private const float BaseTangentAngle = Mathf.Rad2Deg;
    
        private TMPro.TMP_Text _textComponent;

        private void OnEnable()
        {
            TextComponent.OnPreRenderText += WarpText;
        }

        private void OnDisable()
        {
            TextComponent.OnPreRenderText -= WarpText;
        }

        public TMPro.TMP_Text TextComponent
        {
            get
            {
                if (_textComponent == null)
                {
                    _textComponent = GetComponent<TMPro.TMP_Text>();
                }

                return _textComponent;
            }
        }

        [ContextMenu("Warp Text")]
        public void ForceWarpUpdate()
        {
            // Unsubscribed during the manual rebuild so WarpText runs once, here, on the fresh
            // mesh; UpdateVertexData then uploads the result.
            TextComponent.OnPreRenderText -= WarpText;
            TextComponent.havePropertiesChanged = true;
            TextComponent.ForceMeshUpdate();
            WarpText(TextComponent.textInfo);
            TextComponent.UpdateVertexData();
            TextComponent.OnPreRenderText += WarpText;
        }
    
        private void WarpText(TMPro.TMP_TextInfo textInfo)
        {
            // Clamp makes samples just past 1, like labelTDelta for the last character, read the
            // end value.
            VertexCurve.preWrapMode = WrapMode.Clamp;
            VertexCurve.postWrapMode = WrapMode.Clamp;

            Vector3[] vertices;
            Matrix4x4 vertexMatrix;

            var characterCount = textInfo.characterCount;

            if (characterCount == 0)
            {
                return;
            }

            var boundsMinX = textInfo.characterInfo[0].bottomLeft.x;
            var boundsMaxX = textInfo.characterInfo[characterCount - 1].bottomRight.x;
    
            for (int i = 0; i < characterCount; i++)
            {
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                // This array is the mesh's own buffer, so the edits below change the text mesh in
                // place.
                vertices = textInfo.meshInfo[materialIndex].vertices;

                // Shifting the baseline midpoint to the origin makes the rotation and scale pivot
                // there; it is added back after the transform.
                Vector3 charMidBasline = new Vector2((vertices[vertexIndex + 0].x + vertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);
                vertices[vertexIndex + 0] += -charMidBasline;
                vertices[vertexIndex + 1] += -charMidBasline;
                vertices[vertexIndex + 2] += -charMidBasline;
                vertices[vertexIndex + 3] += -charMidBasline;

                // E.g. bounds 0 to 200 and a midpoint at 50 give labelT 0.25.
                float labelT = (charMidBasline.x - boundsMinX) / (boundsMaxX - boundsMinX);
                // Sampling a tiny step ahead gives a tangent from (x, zeroY) to the next curve
                // point.
                float labelTDelta = labelT + 0.0001f;
                float zeroY = VertexCurve.Evaluate(labelT) * CurveScale;
                float deltaY = VertexCurve.Evaluate(labelTDelta) * CurveScale;

                Vector3 horizontal = new Vector3(1, 0, 0);
                Vector3 tangent = new Vector3(labelTDelta * (boundsMaxX - boundsMinX) + boundsMinX, deltaY) - new Vector3(charMidBasline.x, zeroY);

                float slopeAngle = Mathf.Acos(Vector3.Dot(horizontal, tangent.normalized)) * Mathf.Lerp(1f, BaseTangentAngle, TextOrientation);
                // Acos is unsigned; a positive cross-product z means the curve rises, otherwise
                // the angle is mirrored as 360 minus it.
                float zRotation = Vector3.Cross(horizontal, tangent).z > 0.0f ? slopeAngle : 360 - slopeAngle;

                Vector3 textSizeVariation = Vector3.one * TextSizeVariation.Evaluate(labelT);

                // Only the y offset is added here because x returns with the midpoint below.
                vertexMatrix = Matrix4x4.TRS(new Vector3(0, zeroY, 0), Quaternion.Euler(0, 0, zRotation), textSizeVariation);

                vertices[vertexIndex + 0] = vertexMatrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
                vertices[vertexIndex + 1] = vertexMatrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
                vertices[vertexIndex + 2] = vertexMatrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
                vertices[vertexIndex + 3] = vertexMatrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

                vertices[vertexIndex + 0] += charMidBasline;
                vertices[vertexIndex + 1] += charMidBasline;
                vertices[vertexIndex + 2] += charMidBasline;
                vertices[vertexIndex + 3] += charMidBasline;
            }
        }
    }
}
