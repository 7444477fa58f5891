/*
 * Holds a set of text animations configured in the inspector. Init initializes the TextAnimation
 * of every entry and disables this component; PlayAnimation only re-enables it, and its Update
 * does nothing.
 */
using UnityEngine;

namespace core.utils.TextVertexUtilities {
    /// <summary>
    /// Controls a stack of text animations.
    /// </summary>
    public class TextAnimationStack : MonoBehaviour {

        [SerializeField] private TextStackData[] _stackData;

        public void Init() {

            foreach (var item in _stackData) {
                item.TextAnimation.Init();
            }

            this.enabled = false;
        }

        void Update() {
            
        }

        public void PlayAnimation() {
            this.enabled = true;
        }
    }
}
