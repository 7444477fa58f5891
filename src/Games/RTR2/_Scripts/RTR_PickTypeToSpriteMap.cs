/*
 * Asset that maps each RTR_PickType to a face sprite and a turning PlayableAsset by using the
 * enum's integer value as the array index, so both arrays must follow the enum's order.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts
{
    [CreateAssetMenu(menuName = "Games/RTR/PickTypeToSpriteMap", fileName = "PickTypeToSpriteMap")]
    public class RTR_PickTypeToSpriteMap : ScriptableObject
    {
        [SerializeField]
        private Sprite[] faceSprites;

        [SerializeField] 
        private PlayableAsset[] turningAnimations;
        
        public Sprite GetSprite(RTR_PickType type)
        {
            return faceSprites[(int)type];
        }

        public PlayableAsset GetAnimation(RTR_PickType type)
        {
            return turningAnimations[(int)type];
        }
    }
}
