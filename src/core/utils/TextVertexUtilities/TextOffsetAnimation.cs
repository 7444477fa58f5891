/*
 * Moves each character from its laid-out position by an eased share of a single offset vector, one
 * character after another. InitializeCharacterData records the four corners of every quad. Each
 * frame, ProcessCharacterData sets the quads in the animating window to those corners plus the
 * offset scaled by easePattern. ResetText returns every quad to its recorded corners.
 */
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {

    /// <summary>
    /// Enables text animation with arbitrary offset per character.
    /// <para>Attach this script to a text object to apply an animation that adds an offset to the text characters on each axis.</para>  
    /// </summary>
    public class TextOffsetAnimation : BaseTextAnimation {

        [SerializeField]
        private Vector2 _offset;

        /// <summary>
        /// Laid-out corner positions per character. Each frame rebuilds vertices from these, so the
        /// offset is applied once rather than accumulating.
        /// </summary>
        private Vector2[] _botLeftPoints;
        private Vector2[] _botRightPoints;
        private Vector2[] _topLeftPoints;
        private Vector2[] _topRightPoints;

        protected override void InitializeCharacterData() {

            int totalCharacters = this.text.textInfo.characterCount;
            _botLeftPoints = new Vector2[totalCharacters];
            _botRightPoints = new Vector2[totalCharacters];
            _topLeftPoints = new Vector2[totalCharacters];
            _topRightPoints = new Vector2[totalCharacters];

            for (int i = 0; i < totalCharacters; i++) {
                // A character quad uses four consecutive vertices starting here, ordered
                // bottom-left, top-left, top-right, bottom-right.
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                _botLeftPoints[i] = this.vertices[vertexIndex];
                _topLeftPoints[i] = this.vertices[vertexIndex + 1];
                _topRightPoints[i] = this.vertices[vertexIndex + 2];
                _botRightPoints[i] = this.vertices[vertexIndex + 3];
            }
        }

        protected override void ProcessCharacterData() {
            for (int i = 0; i < animatingCharacterCount; i++) {

                if (this.characterData[i].IsDone) {
                    continue;
                }

                TMP_CharacterInfo charInfo = this.text.textInfo.characterInfo[i];

                // Invisible characters are skipped. If the window holds only this one, it widens
                // so that a leading space cannot hold the sequence.
                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // Worked example: 0.1 s elapsed with durationPerLetter 0.4 gives proportion 0.25.
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the percentage of the animation curve to evaluate for the x and y axiis
                float proportionOnPattern = easePattern.Evaluate(characterData[i].Proportion);
                // A single curve scales both axes together, so an offset of (30, -10) with a curve
                // value of 0.5 gives (15, -5).
                Vector2 finalOffset = _offset * proportionOnPattern;

                //Add offset to the vertex
                this.vertices[vertexIndex] = _botLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 3] = _botRightPoints[i] + finalOffset;
                this.vertices[vertexIndex + 1] = _topLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 2] = _topRightPoints[i] + finalOffset;

                //Stops the animation from looping forever by checking if all points have reached their final position
                if (characterData[i].Proportion >= 1) {
                    this.characterData[i].IsDone = true;
                }

                // The next character starts once the newest one reaches stepTransition; with 0.15
                // and durationPerLetter 1, that happens after 0.15 s.
                if (animatingCharacterCount < this.text.textInfo.characterCount
                    && this.characterData[animatingCharacterCount - 1].Proportion >= stepTransition) {

                    animatingCharacterCount++;

                    int nextCharIndex = animatingCharacterCount - 1;

                    if (nextCharIndex < this.text.textInfo.characterCount) {
                        charInfo = this.text.textInfo.characterInfo[nextCharIndex];

                        // One invisible character directly after the new one is stepped over, so
                        // the newest character in the window is the visible one that follows.
                        if (!charInfo.isVisible && animatingCharacterCount < this.text.textInfo.characterCount) {
                            animatingCharacterCount++;
                        }
                    }
                }
                // Advanced after drawing, so each character's first processed frame uses
                // proportion 0.
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Returns each quad to its recorded corners. This matches the first animated frame only
        /// when easePattern is 0 at 0.
        /// </summary>
        public override void ResetText() {
            this.text.ForceMeshUpdate();

            int totalCharacters = this.text.textInfo.characterCount;

            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                this.vertices[vertexIndex] = _botLeftPoints[i];
                this.vertices[vertexIndex + 1] = _topLeftPoints[i];
                this.vertices[vertexIndex + 2] = _topRightPoints[i];
                this.vertices[vertexIndex + 3] = _botRightPoints[i];
            }

            // Uploads the restored quads directly, since ResetText can run while the component is
            // disabled.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);
        }
    }
}
