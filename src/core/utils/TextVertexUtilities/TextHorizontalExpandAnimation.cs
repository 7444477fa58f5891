/*
 * Widens each character horizontally from a pivot line to its laid-out width, one character after
 * another, and never changes vertical positions. InitializeCharacterData stores each quad's left
 * and right x and a pivot x placed between them by charactersPivot.x. ProcessCharacterData moves
 * both edges outward from the pivot by the eased proportion. ResetText squeezes every quad onto
 * its pivot line.
 */
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {

    /// <summary>
    /// Enables text animation with horizontal expansion per character.
    /// <para>Attach this script to a text object to apply an animation that expands the text characters horizontally.</para>  
    /// </summary>
    public class TextHorizontalExpandAnimation : BaseTextAnimation {

        /// <summary>
        /// Left edge x, taken from vertex 0, and right edge x, taken from vertex 3, of each
        /// character quad.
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

                // With edges 10 and 30, a charactersPivot.x of 0.5 gives 20, the centre, while 0
                // gives 10, so the character grows from its left edge.
                float horizontalPivot = GetPivotCoordinate(_maxPoints[i], _minPoints[i], this.charactersPivot.x);
                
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
                // so that the next character is reached in this same frame.
                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // Worked example: 0.2 s elapsed with durationPerLetter 0.8 gives proportion 0.25.
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the position of the vertex based on the percentage completed and the animation curve given
                float proportionOnGraph = easePattern.Evaluate(characterData[i].Proportion);
                // With pivot 20, left edge 10 and a curve value of 0.5, the left x is 15; a curve
                // above 1 pushes the edges beyond the laid-out width.
                float minPointX = Mathf.LerpUnclamped(characterData[i].PivotPosition.x, _minPoints[i], proportionOnGraph);
                float maxPointX = Mathf.LerpUnclamped(characterData[i].PivotPosition.x, _maxPoints[i], proportionOnGraph);

                // Vertices 0 and 1 form the left edge and vertices 2 and 3 the right edge, so two
                // x values set the width.
                this.vertices[vertexIndex].x = minPointX;
                this.vertices[vertexIndex + 1].x = minPointX;

                this.vertices[vertexIndex + 2].x = maxPointX;
                this.vertices[vertexIndex + 3].x = maxPointX;

                //Stops the animation from looping forever by checking if all points have reached their final position
                if (characterData[i].Proportion >= 1) {
                    this.characterData[i].IsDone = true;
                }

                // The next character starts once the newest one reaches stepTransition, and one
                // invisible character directly after it is stepped over.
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
                // Advanced after drawing, so a character's first processed frame uses proportion
                // 0.
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Puts all four x values of each quad on the pivot, giving zero width, which is the pose
        /// where the curve is 0.
        /// </summary>
        public override void ResetText() {
            this.text.ForceMeshUpdate();

            int totalCharacters = this.text.textInfo.characterCount;

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                float pivotX = characterData[i].PivotPosition.x;

                this.vertices[vertexIndex].x = pivotX;
                this.vertices[vertexIndex + 1].x = pivotX;

                this.vertices[vertexIndex + 2].x = pivotX;
                this.vertices[vertexIndex + 3].x = pivotX;
            }

            // Uploads the collapsed quads directly, since ResetText can run while the component is
            // disabled.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);
        }
    }
}
