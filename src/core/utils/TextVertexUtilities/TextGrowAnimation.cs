/*
 * Grows each character's quad out of a pivot point to its laid-out size, one character after
 * another. InitializeCharacterData records each quad's bottom-left and top-right corners and
 * places a pivot inside that box using charactersPivot. ProcessCharacterData moves both corners
 * from the pivot toward their recorded positions by the eased proportion and rebuilds the quad as
 * an axis-aligned rectangle. ResetText collapses every quad to a point at its pivot.
 */
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {

    /// <summary>
    /// Enables text animation with grow per character.
    /// <para>Attach this script to a text object to apply an animation that grows the text characters in or out.</para>  
    /// </summary>
    public class TextGrowAnimation : BaseTextAnimation {

        /// <summary>
        /// These hold vertex 0 (bottom-left) and vertex 2 (top-right) for each character. The other
        /// two corners are rebuilt from the coordinates of these two.
        /// </summary>
        private Vector2[] _minPoints;
        private Vector2[] _maxPoints;

        protected override void InitializeCharacterData() {

            int totalCharacters = this.text.textInfo.characterCount;
            _minPoints = new Vector2[totalCharacters];
            _maxPoints = new Vector2[totalCharacters];

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;
                
                _minPoints[i] = this.vertices[vertexIndex];
                _maxPoints[i] = this.vertices[vertexIndex + 2];

                //Calculate pivot in reference to the larger one, so it doesn't matter where we start.
                this.characterData[i].PivotPosition = GetPivotPosition(_maxPoints[i], _minPoints[i], this.charactersPivot);
            }
        }

        protected override void ProcessCharacterData() {
            for (int i = 0; i < animatingCharacterCount; i++) {

                if (this.characterData[i].IsDone) {
                    continue;
                }

                TMP_CharacterInfo charInfo = this.text.textInfo.characterInfo[i];

                // Invisible characters are skipped. If the window holds only this one, it widens
                // so that a leading space cannot hold the sequence at its start.
                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // Worked example: 0.3 s elapsed with durationPerLetter 0.6 gives proportion 0.5,
                // which is then fed through easePattern.
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the position of the vertex based on the percentage completed and the animation curve given
                float proportionOnGraph = easePattern.Evaluate(characterData[i].Proportion);
                // LerpUnclamped lets the curve overshoot. With pivot x 5, min x 0 and a curve
                // value of 1.2, min x becomes 5 + (0 - 5) * 1.2 = -1, so the character briefly
                // grows past its size.
                float minPointX = Mathf.LerpUnclamped(characterData[i].PivotPosition.x, _minPoints[i].x, proportionOnGraph);
                float minPointY = Mathf.LerpUnclamped(characterData[i].PivotPosition.y, _minPoints[i].y, proportionOnGraph);
                float maxPointX = Mathf.LerpUnclamped(characterData[i].PivotPosition.x, _maxPoints[i].x, proportionOnGraph);
                float maxPointY = Mathf.LerpUnclamped(characterData[i].PivotPosition.y, _maxPoints[i].y, proportionOnGraph);

                // Each corner takes its x from one interpolated corner and its y from the other,
                // following the bottom-left, top-left, top-right, bottom-right vertex order.
                this.vertices[vertexIndex].x = minPointX;
                this.vertices[vertexIndex].y = minPointY;

                this.vertices[vertexIndex + 1].x = minPointX;
                this.vertices[vertexIndex + 1].y = maxPointY;

                this.vertices[vertexIndex + 2].x = maxPointX;
                this.vertices[vertexIndex + 2].y = maxPointY;

                this.vertices[vertexIndex + 3].x = maxPointX;
                this.vertices[vertexIndex + 3].y = minPointY;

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
                // Advanced after drawing, so each character's first processed frame sits exactly
                // on the pivot whenever the curve is 0 at 0.
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Every vertex goes onto its character's pivot, which was computed in Init, giving the
        /// zero-size pose that playback grows from.
        /// </summary>
        public override void ResetText() {
            this.text.ForceMeshUpdate();

            int totalCharacters = this.text.textInfo.characterCount;

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                this.vertices[vertexIndex].x = characterData[i].PivotPosition.x;
                this.vertices[vertexIndex].y = characterData[i].PivotPosition.y;

                this.vertices[vertexIndex + 1].x = characterData[i].PivotPosition.x;
                this.vertices[vertexIndex + 1].y = characterData[i].PivotPosition.y;

                this.vertices[vertexIndex + 2].x = characterData[i].PivotPosition.x;
                this.vertices[vertexIndex + 2].y = characterData[i].PivotPosition.y;

                this.vertices[vertexIndex + 3].x = characterData[i].PivotPosition.x;
                this.vertices[vertexIndex + 3].y = characterData[i].PivotPosition.y;
            }

            // Uploads the collapsed quads directly, since ResetText can be called while the
            // component is disabled.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);
        }
    }
}
