/*
 * Slides each character away from its laid-out position by an eased share of a fixed offset. The x
 * and y parts have their own curves, so the two axes can move on different timings.
 * InitializeCharacterData records the four corners of every character quad. Each frame,
 * ProcessCharacterData rebuilds the quads of the characters in the animating window as those
 * corners plus the eased offset. ResetText places every quad at the offset both curves give at
 * time 0.
 */
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {

    /// <summary>
    /// Enables text animation with arbitrary offset per character.
    /// <para>Attach this script to a text object to apply an animation that adds an offset to the text characters on each axis.</para>  
    /// </summary>
    public class TextAsyncOffsetAnimation : BaseTextAnimation {

        [SerializeField]
        private Vector2 _offset;

        [SerializeField]
        private AnimationCurve _easePatternX;

        [SerializeField]
        private AnimationCurve _easePatternY;

        /// <summary>
        /// Laid-out corner positions per character, indexed like characterInfo. Every frame
        /// rebuilds vertices from these rather than adding to the current positions, so offsets
        /// never accumulate.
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
                // A TextMeshPro character quad uses four consecutive vertices starting at
                // vertexIndex. They are ordered bottom-left, top-left, top-right, bottom-right,
                // which is how the assignments below read them.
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

                // Invisible characters such as spaces are skipped. If the window holds only this
                // one, it is widened, and because the loop bound is re-read each pass, the next
                // character is processed in this same frame.
                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // For example, 0.25 s elapsed with durationPerLetter 0.5 gives 0.5. ElapsedTime is
                // advanced only after drawing, so a character's first processed frame evaluates
                // the curves at 0.
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the percentage of the animation curve to evaluate for the x and y axiis
                float proportionX = _easePatternX.Evaluate(characterData[i].Proportion);
                float proportionY = _easePatternY.Evaluate(characterData[i].Proportion);
                // With an offset of (0, 20) and curve values 0.3 for x and 0.5 for y, the result
                // is (0, 10).
                Vector2 finalOffset = new Vector2(_offset.x * proportionX, _offset.y * proportionY);

                //Add offset to the vertex
                this.vertices[vertexIndex] = _botLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 3] = _botRightPoints[i] + finalOffset;
                this.vertices[vertexIndex + 1] = _topLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 2] = _topRightPoints[i] + finalOffset;

                //Stops the animation from looping forever by checking if all points have reached their final position
                if (characterData[i].Proportion >= 1) {
                    this.characterData[i].IsDone = true;
                }

                // Starts the next character once the newest one in the window reaches
                // stepTransition. With 0.15 and durationPerLetter 1, character 1 begins after
                // character 0 has run 0.15 s, and it can be processed later in this same pass.
                if (animatingCharacterCount < this.text.textInfo.characterCount
                    && this.characterData[animatingCharacterCount - 1].Proportion >= stepTransition) {

                    animatingCharacterCount++;

                    int nextCharIndex = animatingCharacterCount - 1;

                    if (nextCharIndex < this.text.textInfo.characterCount) {
                        charInfo = this.text.textInfo.characterInfo[nextCharIndex];

                        // One invisible character directly after the new one is stepped over, so
                        // the window's newest character is the visible one behind it.
                        if (!charInfo.isVisible && animatingCharacterCount < this.text.textInfo.characterCount) {
                            animatingCharacterCount++;
                        }
                    }
                }
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        public override void ResetText() {
            
            this.text.ForceMeshUpdate();
            
            int totalCharacters = this.text.textInfo.characterCount;

            // Both curves are evaluated at 0, the pose the first animated frame starts from, so
            // the text does not jump when playback begins.
            Vector2 finalOffset = new Vector2(_offset.x * _easePatternX.Evaluate(0.0f), 
                _offset.y * _easePatternY.Evaluate(0.0f));
            
            for (int i = 0; i < totalCharacters; i++) {
                int vertexIndex = this.text.textInfo.characterInfo[i].vertexIndex;

                this.vertices[vertexIndex] = _botLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 1] = _topLeftPoints[i] + finalOffset;
                this.vertices[vertexIndex + 2] = _topRightPoints[i] + finalOffset;
                this.vertices[vertexIndex + 3] = _botRightPoints[i] + finalOffset;
            }

            // Uploads the reset pose the same way UpdateTextData does, so it shows without the
            // component being enabled.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);
        }
    }
}
