/*
 * Filter and setting pair for one animation modifier: the ID and animation-name filters and the
 * frame filter decide whether its setting applies. A filter with an empty list lets everything
 * through, and a disabled definition fails both checks.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModifierDefinition<MODIFIERSETTINGS, ID> where MODIFIERSETTINGS : new() where ID : System.IComparable
{
  public enum EIdFilterType
  {
    INCLUDED,
    EXCLUDED
  }
  public enum EFrameFilterType
  {
    INCLUDED,
    EXCLUDED,
    RANGE_INCLUDED,
    RANGE_EXCLUDED
  }

  [SerializeField]
  private bool enabled = true;
  [HeaderAttribute("Filters")]
  [SerializeField]
  public EIdFilterType objectsIdsFilterType;
  [field: SerializeField]
  public List<ID> objectsIdsFilterList { get; private set; } = new List<ID>();
  [field: SerializeField]
  public EIdFilterType animationsNameFilterType { get; private set; }
  [field: SerializeField]
  public List<string> animationsNameFilterList { get; private set; } = new List<string>();
  [field: SerializeField]
  public EFrameFilterType frameFilterType { get; private set; } = EFrameFilterType.RANGE_INCLUDED;
  [field: SerializeField]
  public List<int> frameIndexFilterList { get; private set; } = new List<int>();



  [field: HeaderAttribute("Settings")]
  [field: SerializeField]
  public MODIFIERSETTINGS modifierSetting { get; private set; }

  public bool ValidateIDS(ID objectID, string animationName)
  {
    if (!enabled)
      return false;

    // For each list, INCLUDED passes only listed values and EXCLUDED passes all others; both
    // conditions must hold, and matching uses the list's Contains.
    bool objectCondition = true;
    bool animationCondition = true;
    //Checking object ids
    if (objectsIdsFilterList.Count > 0)
      objectCondition = objectsIdsFilterType == EIdFilterType.INCLUDED ? objectsIdsFilterList.Contains(objectID) : !objectsIdsFilterList.Contains(objectID);
    //Checking animation name
    if (animationsNameFilterList.Count > 0)
      animationCondition = animationsNameFilterType == EIdFilterType.INCLUDED ? animationsNameFilterList.Contains(animationName) : !animationsNameFilterList.Contains(animationName);

    return objectCondition && animationCondition;
  }

  public bool ValidateFrame(int frameIndex)
  {
    if (!enabled)
      return false;

    if (frameIndexFilterList.Count == 0)
      return true;

    switch (frameFilterType)
    {
      case EFrameFilterType.INCLUDED:
        return frameIndexFilterList.Contains(frameIndex);

      case EFrameFilterType.EXCLUDED:
        return !frameIndexFilterList.Contains(frameIndex);

      case EFrameFilterType.RANGE_INCLUDED:
        // Range modes use only the first and last entries as inclusive bounds, so list order
        // matters. For example, [3, 9] passes frames 3 to 9, entries in between are ignored, and
        // [9, 3] passes nothing.
        return frameIndex >= frameIndexFilterList[0] && frameIndex <= frameIndexFilterList[frameIndexFilterList.Count - 1];

      case EFrameFilterType.RANGE_EXCLUDED:
        // The excluded range is the complement: with [3, 9], frames 2 and 10 pass while 3 to 9
        // fail.
        return frameIndex < frameIndexFilterList[0] || frameIndex > frameIndexFilterList[frameIndexFilterList.Count - 1];
    }

    // Reached only for a value outside the four enum members.
    return false;
  }
}
