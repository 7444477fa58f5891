/*
 * Hides characters one after another by squashing each one's bottom and top edges from their
 * original y toward its pivot height until flat, with eased timing per letter and a stagger
 * governed by stepTransition. ResetText restores the saved original heights.
 */
using UnityEngine;

namespace core.utils.TextVertexUtilities
{
    public class TextVerticalShrinkAnimation : BaseTextAnimation
    {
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
                // Only the y of this pivot is read by this class.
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
                    // An invisible character is skipped; when it is the only one started the count
                    // is raised so the stagger can proceed.
                    if (!charInfo.isVisible)
                    {
                        if (animatingCharacterCount <= 1) animatingCharacterCount++;
                        continue;
                    }

                    var vertexIndex = charInfo.vertexIndex;

                    characterData[charIndex].Proportion = characterData[charIndex].ElapsedTime / durationPerLetter;
                    var easeIntensity = easePattern.Evaluate(characterData[charIndex].Proportion);

                    // Reverse of the expand lerp: min 0, max 20, pivot 10 at ease 0.25 give bottom
                    // 2.5 and top 17.5; an ease of 1 collapses the character to zero height.
                    var newMinY = Mathf.LerpUnclamped(_minPoints[charIndex], characterData[charIndex].PivotPosition.y, easeIntensity);
                    var newMaxY = Mathf.LerpUnclamped(_maxPoints[charIndex], characterData[charIndex].PivotPosition.y, easeIntensity);

                    // Vertices 0 and 3 form the bottom edge, 1 and 2 the top edge.
                    vertices[vertexIndex].y = newMinY;
                    vertices[vertexIndex + 3].y = newMinY;

                    vertices[vertexIndex + 1].y = newMaxY;
                    vertices[vertexIndex + 2].y = newMaxY;

                    if (characterData[charIndex].Proportion >= 1) characterData[charIndex].IsDone = true;

                    // Once the latest started character reaches stepTransition another one starts,
                    // with an invisible one stepped over.
                    if (animatingCharacterCount < text.textInfo.characterCount &&
                        characterData[animatingCharacterCount - 1].Proportion >= stepTransition)
                    {
                        animatingCharacterCount++;
        
                        var nextIndex = animatingCharacterCount - 1;
                        if (nextIndex < text.textInfo.characterCount)
                        {
                            charInfo = text.textInfo.characterInfo[nextIndex];
                            if (!charInfo.isVisible && animatingCharacterCount < text.textInfo.characterCount) animatingCharacterCount++;
                        }
                    }
            
                    // Added after drawing, so each character first appears at Proportion 0.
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

                // Writes back the heights saved at initialization, undoing the shrink; only y
                // values are touched.
                var minY = _minPoints[i];
                var maxY = _maxPoints[i];

                vertices[vertexIndex].y = minY;
                vertices[vertexIndex + 1].y = maxY;
                vertices[vertexIndex + 2].y = maxY;
                vertices[vertexIndex + 3].y = minY;
            }

            mesh.vertices = vertices;
            text.canvasRenderer.SetMesh(mesh);
        }
    }
}
