/*
 * Serves random teleprompter lines from three inspector-edited lists: press-play, win-line reveal
 * and generic messages. Each public getter passes its list to one shared picker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    [CreateAssetMenu(fileName = "TeleprompterConfig", menuName = "Data/Teleprompter config", order = 0)]
    public class WFD_TeleprompterConfigScriptableObject : ScriptableObject
    {
        [SerializeField] 
        private List<string> pressPlayMessages;
        
        [SerializeField]
        private List<string> winLineRevealMessages;

        [SerializeField] 
        private List<string> genericMessages;
        
        public string GetRandomPlayMessage()
        {
            return GetRandomMessage(pressPlayMessages);
        }
        
        public string GetRandomWinLineMessage()
        {
            return GetRandomMessage(winLineRevealMessages);
        }
        
        public string GetRandomGenericMessage()
        {
            return GetRandomMessage(genericMessages);
        }
        
        private string GetRandomMessage(List<string> targetList)
        {
            // A null or empty list yields an empty string, so the teleprompter then shows blank
            // text.
            if (targetList == null || targetList.Count == 0)
            {
                return string.Empty;
            }

            // With integers, Random.Range excludes the maximum. For a list of 3, the index is 0, 1
            // or 2, each equally likely.
            return targetList[Random.Range(0, targetList.Count)];
        }
    }
}
