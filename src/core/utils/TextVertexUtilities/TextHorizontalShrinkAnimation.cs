/*
 * Narrows each character horizontally from its laid-out width down to a pivot line, one character
 * after another, leaving the y values untouched. InitializeCharacterData stores each quad's left
 * and right x and a pivot x between them. ProcessCharacterData moves both edges from those stored
 * values toward the pivot by the eased proportion. ResetText restores the full width.
 */
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {

    /// <summary>
    /// Enables text animation with horizontal shrinking per character.
    /// <para>Attach this script to a text object to apply an animation that shrinks the text characters horizontally.</para>  
    /// </summary>
    public class TextHorizontalShrinkAnimation : BaseTextAnimation {

        /// <summary>
        /// Left edge x, taken from vertex 0, and right edge x, taken from vertex 3, as laid out
        /// when Init ran.
        /// </summary>
        private float[] _minPoints;
        private float[] _maxPoints;

        protected override void InitializeCharacterData() {

            int totalCharacters = this.text.textInfo.characterCount;
            _minPoints = new float[totalCharacters];
            _maxPoints = new float[totalCharacters];

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                _minPoints[i] = this.vertices[vertexIndex].x;
                _maxPoints[i] = this.vertices[vertexIndex + 3].x;

                //Calculate pivot in reference to the larger one, so it doesn't matter where we start.
                float horizontalPivot = GetPivotCoordinate(_maxPoints[i], _minPoints[i], this.charactersPivot.x);

                // Only the x of this pivot is read by this animation.
                this.characterData[i].PivotPosition = new Vector2(horizontalPivot, 0.5f);
            }
        }

        protected override void ProcessCharacterData() {
            for (int i = 0; i < animatingCharacterCount; i++) {

                if (this.characterData[i].IsDone) {
                    continue;
                }

                TMP_CharacterInfo charInfo = this.text.textInfo.characterInfo[i];

                // Invisible characters are skipped. If the window holds only this one, it widens
                // and the loop reaches the next character in the same frame.
                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // Worked example: 0.5 s elapsed with durationPerLetter 1 gives proportion 0.5.
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the position of the vertex based on the percentage completed and the animation curve given
                float proportionOnGraph = easePattern.Evaluate(characterData[i].Proportion);
                // With left 10, pivot 20 and a curve value of 0.5, the left x is 15. At a curve
                // value of 1 both edges sit at 20, which is zero width, and that is where a
                // finished character stays.
                float minPointX = Mathf.LerpUnclamped(_minPoints[i], characterData[i].PivotPosition.x, proportionOnGraph);
                float maxPointX = Mathf.LerpUnclamped(_maxPoints[i], characterData[i].PivotPosition.x, proportionOnGraph);

                // Vertices 0 and 1 carry the left edge and vertices 2 and 3 the right edge.
                this.vertices[vertexIndex].x = minPointX;
                this.vertices[vertexIndex + 1].x = minPointX;

                this.vertices[vertexIndex + 2].x = maxPointX;
                this.vertices[vertexIndex + 3].x = maxPointX;

                //Stops the animation from looping forever by checking if all points have reached their final position
                if (characterData[i].Proportion >= 1) {
                    this.characterData[i].IsDone = true;
                }

                // The next character starts once the newest one reaches stepTransition, and one
                // invisible character right after it is stepped over.
                if (animatingCharacterCount < this.text.textInfo.characterCount
                    && this.characterData[animatingCharacterCount - 1].Proportion >= stepTransition) {

                    animatingCharacterCount++;

                    int nextCharIndex = animatingCharacterCount - 1;

                    if (nextCharIndex < this.text.textInfo.characterCount) {
                        charInfo = this.text.textInfo.characterInfo[nextCharIndex];

                        if (!charInfo.isVisible && animatingCharacterCount < this.text.textInfo.characterCount) {
                            animatingCharacterCount++;
                        }
                    }
                }
                // Advanced after drawing, so the first processed frame uses proportion 0.
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Restores the laid-out edges recorded in Init, which is the pose where the curve is 0, so
        /// every character shows at full width again.
        /// </summary>
        public override void ResetText() {
            this.text.ForceMeshUpdate();

            int totalCharacters = this.text.textInfo.characterCount;

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                float minPoint = _minPoints[i];
                float maxPoint = _maxPoints[i];

                this.vertices[vertexIndex].x = minPoint;
                this.vertices[vertexIndex + 1].x = minPoint;

                this.vertices[vertexIndex + 2].x = maxPoint;
                this.vertices[vertexIndex + 3].x = maxPoint;
            }

            // Uploads the restored quads directly, as UpdateTextData would.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);
        }
    }
}
