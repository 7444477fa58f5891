/*
 * Reveals characters one after another by swinging each one's bottom and top edges from a flipped
 * start band around its pivot height to their original heights. _startHeightOffset sets how far
 * apart the start band is, and each character starts once the previous one reaches stepTransition.
 */
using UnityEngine;

namespace core.utils.TextVertexUtilities
{
    public class TextTwistAnimation : BaseTextAnimation
    {
        [Range(0f, 1f)]
        [SerializeField]
        private float _startHeightOffset;

        /// <summary>
        /// Original bottom (vertex 0) and top (vertex 1) y of each character.
        /// </summary>
        private float[] _minPoints, _maxPoints;

        protected override void InitializeCharacterData()
        {
            var charCount = text.textInfo.characterCount;

            _minPoints = new float[charCount];
            _maxPoints = new float[charCount];
        
            for (int i = 0; i < charCount; i++)
            {
                var vertexIndex = text.textInfo.characterInfo[i].vertexIndex;

                _minPoints[i] = vertices[vertexIndex].y;
                _maxPoints[i] = vertices[vertexIndex + 1].y;

                var pivotCoordinate = GetPivotCoordinate(_maxPoints[i], _minPoints[i], charactersPivot.y);
                // This class reads only the y of PivotPosition.
                characterData[i].PivotPosition = new Vector2(0.5f, pivotCoordinate);
            }
        }

        protected override void ProcessCharacterData()
        {
            for (int i = 0; i < animatingCharacterCount; i++)
            {
                if (!characterData[i].IsDone)
                {
                    var charIndex = i;
                    var charInfo = text.textInfo.characterInfo[charIndex];
                    if (!charInfo.isVisible)
                    {
                        if (animatingCharacterCount <= 1) animatingCharacterCount++;
                        continue;
                    }

                    var vertexIndex = charInfo.vertexIndex;

                    characterData[charIndex].Proportion = characterData[charIndex].ElapsedTime / durationPerLetter;
                    var easeIntensity = easePattern.Evaluate(characterData[charIndex].Proportion);

                    // Start heights are flipped about the pivot: min 0, max 20, pivot 10 and
                    // offset 0.5 give a bottom start of 15 and a top start of 5; offset 0 starts
                    // both at the pivot, 1 fully upside down.
                    var yMinPoint = characterData[charIndex].PivotPosition.y + (_maxPoints[charIndex] - characterData[charIndex].PivotPosition.y) * _startHeightOffset;
                    var yMaxPoint = characterData[charIndex].PivotPosition.y - (characterData[charIndex].PivotPosition.y - _minPoints[charIndex]) * _startHeightOffset;
                
                    // Unclamped, so an ease curve overshooting 1 stretches the character past its
                    // original height; at ease 0.5 the example above gives bottom 7.5 and top
                    // 12.5.
                    var newMinY = Mathf.LerpUnclamped(yMinPoint, _minPoints[charIndex], easeIntensity);
                    var newMaxY = Mathf.LerpUnclamped(yMaxPoint, _maxPoints[charIndex], easeIntensity);

                    vertices[vertexIndex].y = newMinY;
                    vertices[vertexIndex + 3].y = newMinY;

                    vertices[vertexIndex + 1].y = newMaxY;
                    vertices[vertexIndex + 2].y = newMaxY;

                    if (characterData[charIndex].Proportion >= 1) characterData[charIndex].IsDone = true;

                    // Stagger step; the extra increment below steps over an invisible next
                    // character.
                    if (animatingCharacterCount < text.textInfo.characterCount && characterData[animatingCharacterCount - 1].Proportion >= stepTransition)
                    {
                        animatingCharacterCount++;
        
                        var nextIndex = animatingCharacterCount - 1;
                        if (nextIndex < text.textInfo.characterCount)
                        {
                            charInfo = text.textInfo.characterInfo[nextIndex];
                            if (!charInfo.isVisible && animatingCharacterCount < text.textInfo.characterCount) animatingCharacterCount++;
                        }
                    }
            
                    characterData[charIndex].ElapsedTime += Time.deltaTime;
                }
            }
        }
    
        public override void ResetText()
        {
            text.ForceMeshUpdate();
            var charCount = text.textInfo.characterCount;
            for (int i = 0; i < charCount; i++)
            {
                var vertexIndex = text.textInfo.characterInfo[i].vertexIndex;

                // Flattens each character onto its pivot height, which matches the first animated
                // frame only when _startHeightOffset is 0.
                var yValue = characterData[i].PivotPosition.y;

                vertices[vertexIndex].y = yValue;
                vertices[vertexIndex + 1].y = yValue;
                vertices[vertexIndex + 2].y = yValue;
                vertices[vertexIndex + 3].y = yValue;
            }

            mesh.vertices = vertices;
            text.canvasRenderer.SetMesh(mesh);
        }
    }
}
