/*
 * Fades characters in or out one after another by writing the alpha of each character's four
 * vertex colors instead of moving vertices. It reuses the base class's staggered window and
 * easePattern. It overrides UpdateTextData to re-upload vertex data rather than rebuilding the
 * mesh and assigning the cached vertex array. ResetText sets every character to its starting
 * alpha: transparent for FadeIn, opaque for FadeOut.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace core.utils.TextVertexUtilities {
    /// <summary>
    /// Enables text animation with fade per character.
    /// <para>Attach this script to a text object to apply an animation that fades the text characters in or out.</para>  
    /// </summary>
    public class TextFadeAnimation : BaseTextAnimation {

        [SerializeField] private FadeType _fadeType = FadeType.FadeOut;

        /// <summary>
        /// FadeIn maps a curve value of 0 to alpha 0 and 1 to alpha 255, while FadeOut maps them
        /// the other way round.
        /// </summary>
        public enum FadeType { FadeOut, FadeIn }

        protected override void InitializeCharacterData() {
            //Enabling color tags to allow editing the alpha value of the text.
            this.text.overrideColorTags = true;
        }

        protected override void ProcessCharacterData() {
            for (int i = 0; i < animatingCharacterCount; i++) {

                if (this.characterData[i].IsDone) {
                    continue;
                }

                TMP_CharacterInfo charInfo = this.text.textInfo.characterInfo[i];

                if (!charInfo.isVisible) {
                    if (animatingCharacterCount <= 1) {
                        this.animatingCharacterCount++;
                    }

                    continue;
                }

                int vertexIndex = charInfo.vertexIndex;
                // Each material used by the text has its own mesh data, so this index picks which
                // colors32 array holds the character's four vertices.
                int materialIndex = charInfo.materialReferenceIndex;
                characterData[i].Proportion = characterData[i].ElapsedTime / durationPerLetter;

                //Get the alpha based on the animation curve given
                float proportionOnGraph = easePattern.Evaluate(characterData[i].Proportion);

                //Lerp the alpha between visible and invisible
                byte alpha;
                if (_fadeType == FadeType.FadeIn) {
                    // Mathf.Lerp clamps the curve value to 0..1, so alpha stays within 0..255; for
                    // example, 0.5 gives 127.5, which the cast truncates to 127.
                    alpha = (byte)(255f * Mathf.Lerp(0f, 1f, proportionOnGraph));
                }
                else {
                    // The ends are reversed here: a curve value of 0.25 gives 255 * 0.75 = 191.25,
                    // which becomes 191.
                    alpha = (byte)(255f * Mathf.Lerp(1f, 0f, proportionOnGraph));
                }

                // This array is edited in place, and the new alphas reach the screen only when
                // UpdateVertexData runs in UpdateTextData.
                Color32[] colors = this.text.textInfo.meshInfo[materialIndex].colors32;
                colors[vertexIndex].a = alpha;
                colors[vertexIndex + 1].a = alpha;
                colors[vertexIndex + 2].a = alpha;
                colors[vertexIndex + 3].a = alpha;

                //Stops the animation from looping forever by checking if all points have reached their final position
                if (characterData[i].Proportion >= 1) {
                    this.characterData[i].IsDone = true;
                }

                // Same staggering as the other animations: the next character starts once the
                // newest one reaches stepTransition, and one invisible follower is stepped over.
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
                // Advanced after the alpha is written, so the first processed frame of each
                // character uses proportion 0.
                characterData[i].ElapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// ForceMeshUpdate is not called here, because it rebuilds the mesh data from the text and
        /// would replace the edited colors.
        /// </summary>
        public override void UpdateTextData() {
            if (this.text == null) {
                this.enabled = false;
                return;
            }

            // Text without a visible character has nothing to fade and finishes at once.
            if (!IsFinished) {
                ProcessCharacterData();
            }

            // Uploads the colors of all characters each frame, including the ones already finished
            // or not yet started.
            this.text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
            if (IsFinished) {
                this.onFinished?.Invoke();
                ResetEffectData();
                this.enabled = false;
            }
        }

        public override void ResetText() {
            // Rebuilding first gives fresh color arrays, and the loop then overwrites them with
            // the starting alpha for every character.
            this.text.ForceMeshUpdate();

            int totalCharacters = this.text.textInfo.characterCount;

            for (int i = 0; i < totalCharacters; i++) {
                TMP_CharacterInfo charInfo = this.text.textInfo.characterInfo[i];
                int vertexIndex = charInfo.vertexIndex;
                int materialIndex = charInfo.materialReferenceIndex;

                byte alpha;
                if(_fadeType == FadeType.FadeIn) {
                    alpha = 0;
                }
                else {
                    alpha = 255;
                }
                Color32[] colors = this.text.textInfo.meshInfo[materialIndex].colors32;
                colors[vertexIndex].a = alpha;
                colors[vertexIndex + 1].a = alpha;
                colors[vertexIndex + 2].a = alpha;
                colors[vertexIndex + 3].a = alpha;
            }

            this.text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        }
    }
}
