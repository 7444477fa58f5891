/*
 * Editor-created asset holding one reel's twenty-entry integer strip and its spin time in seconds.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Paritcular Reel Data", menuName = "Data/Game Indiviual Reel Config Data")]
public class IndiviualReel: ScriptableObject
{
    public int[] ReelArray =new int[20];
    [Space] [Header("Reel Spin time in seconds")]  [Range(0,10)] public float ReelSpinTime = 3f;
}
