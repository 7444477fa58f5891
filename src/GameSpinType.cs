/*
 * Asset holding the reveal spin type, Reel by default, which LuckyLeaseReelContainer checks before
 * starting its reels.
 */
using Grid.OldModularGrid;
using UnityEngine;

[CreateAssetMenu(fileName = "GameData", menuName = "Data/Game Spin Type")]
public class GameSpinType : ScriptableObject
{
    public RevealSpinType RevealSpinType = RevealSpinType.Reel;
}
