/*
 * Component that only holds serialized references and values; it has no behaviour of its own.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFCustomAudioClipLocator : MonoBehaviour
    {
        [SerializeField] private AudioClip featureMusicSfx;
        public GameObject[] allObjects;
        public int ZalviviaWasHere;
    }
}
