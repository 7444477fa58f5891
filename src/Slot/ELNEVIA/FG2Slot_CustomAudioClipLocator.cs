/*
 * Holds an audio clip reference and an array of scene objects. On Start, it walks every component
 * on each listed object and reads the public property list of that component's type and of
 * Component.
 */
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.UI;

namespace Slot.ELNEVIA {
    public class FG2Slot_CustomAudioClipLocator : MonoBehaviour {
        [SerializeField] private AudioClip featureMusicSfx;
        public GameObject[] allObjects;
        public int ZalviviaWasHere;

        void Start() {
            foreach (var aObj in allObjects) {
                // Every component on the object is returned, including its Transform.
                var components = aObj.GetComponents(typeof(Component));

                foreach (var component in components) {
                    var properties = component.GetType().GetProperties();
                    var parentProperties = typeof(Component).GetProperties();
                }
            }
        }
    }
}
