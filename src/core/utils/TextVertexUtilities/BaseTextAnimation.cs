/*
 * Base for per-character TextMeshPro animations that start characters one after another. Init
 * caches the text's mesh and vertex array and allocates one TextEffectData per character. It then
 * lets the subclass record what it needs and disables the component, so Update stays idle until
 * PlayAnimation enables it. Each frame, UpdateTextData rebuilds the mesh and lets
 * ProcessCharacterData edit the cached vertices before pushing them to the canvas renderer. Once
 * the last visible character is done, it invokes the callback, resets per-character state and
 * disables itself.
 */
using System;
using TMPro;
using UnityEngine;

namespace core.utils.TextVertexUtilities {
    public class BaseTextAnimation : MonoBehaviour {

        [SerializeField]
        protected float durationPerLetter = 1.0f;

        /// <summary>
        /// This is the proportion the newest animating character must reach before the next one
        /// starts. With 0.15 and durationPerLetter 1, each letter starts about 0.15 s after the one
        /// before it.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float stepTransition = 0.15f;

        [SerializeField]
        protected AnimationCurve easePattern;

        [SerializeField]
        protected Vector2 charactersPivot;

        /// <summary>
        /// Number of leading characters the subclasses update each frame. It grows as characters
        /// pass stepTransition and drops back to 1 in ResetEffectData.
        /// </summary>
        protected int animatingCharacterCount = 1;
        private int _characterCount;
        protected TextEffectData[] characterData;

        protected TextMeshProUGUI text;
        protected Mesh mesh;
        protected Vector3[] vertices;

        protected Action onFinished;

        public void Init() {

            this.text = this.GetComponent<TextMeshProUGUI>();
            this.mesh = this.text.mesh;
            vertices = this.mesh.vertices;

            // Every per-character array, here and in the subclasses, takes this count as its
            // length.
            _characterCount = this.text.textInfo.characterCount;
            this.characterData = new TextEffectData[_characterCount];

            InitializeCharacterData();

            this.enabled = false;
        }

        public bool IsFinished {
            get {
                // Only the last visible character is checked; with no visible characters the
                // animation counts as finished.
                int last = _characterCount - 1;
                while (last >= 0 && !this.text.textInfo.characterInfo[last].isVisible) last--;
                return last < 0 || this.characterData[last].IsDone;
            }
        }

        public void SetCallback(Action onFinishedCallback) {
            this.onFinished = onFinishedCallback;
        }

        protected virtual void InitializeCharacterData() { }

        public virtual void UpdateTextData() {
            if (this.text == null) {
                this.enabled = false;
                return;
            }

            this.text.ForceMeshUpdate();

            // Text without a visible character has nothing to animate and finishes at once.
            if (!IsFinished) {
                ProcessCharacterData();
            }

            // The cached array, which ProcessCharacterData edits in place, overwrites the freshly
            // rebuilt mesh. Characters not yet reached therefore keep whatever the array holds,
            // such as the pose ResetText set.
            this.mesh.vertices = this.vertices;
            this.text.canvasRenderer.SetMesh(this.mesh);

            // Checked a second time so that the frame in which the last visible character reaches
            // proportion 1 also fires onFinished.
            if (IsFinished) {
                this.onFinished?.Invoke();
                ResetEffectData();
                this.enabled = false;
            }
        }

        private void Update() {
            UpdateTextData();
        }

        /// <summary>
        /// With min 10, max 30 and pivot 0.25, the result is 10 + 20 * 0.25 = 15.
        /// </summary>
        protected float GetPivotCoordinate(float max, float min, float pivot) {
            return min + (max - min) * pivot;
        }

        protected Vector2 GetPivotPosition(Vector2 maxPoint, Vector2 minPoint, Vector2 pivot) {
            float x = minPoint.x + (maxPoint.x - minPoint.x) * pivot.x;
            float y = minPoint.y + (maxPoint.y - minPoint.y) * pivot.y;
            return new Vector2(x, y);
        }

        protected virtual void ProcessCharacterData() { }

        /// <summary>
        /// Only timing state is cleared here; vertices are not touched, and ResetText is what
        /// returns the text to its starting pose.
        /// </summary>
        protected void ResetEffectData() {

            animatingCharacterCount = 1;

            for (int i = 0; i < _characterCount; i++) {
                this.characterData[i].IsDone = false;
                this.characterData[i].ElapsedTime = 0.0f;
                this.characterData[i].Proportion = 0f;
            }
        }
        public virtual void ResetText() { }

        public virtual void PlayAnimation() {
            this.enabled = true;
        }

        public void SetText(string textString) {
            this.text.text = textString;
            this.text.ForceMeshUpdate();
        }
    }
}
