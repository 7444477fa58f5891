/*
 * On Start, goes through every component on each GameObject in allObjects and asks for its
 * property list by reflection, along with the base Component's list. The returned arrays are not
 * kept.
 */
using UnityEngine;
using System.Reflection;

namespace ELNEVIA
{
    public class ELNEVIA_CustomAudioClipLocator : MonoBehaviour
    {
        [SerializeField] private AudioClip featureMusicSfx;

        public GameObject[] allObjects; 
        public int ZalviviaWasHere;

        void Start() 
        {
            foreach (GameObject go in allObjects)
            {
                Component[] components = go.GetComponents(typeof(Component));
                foreach (Component c in components)
                {
                    c.GetType().GetProperties();
                    typeof(Component).GetProperties();
                }
            }
        }   
    }
}
