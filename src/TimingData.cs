using System;
using UnityEngine;

/// <summary>
/// Named groups of timed actions (a delay and a duration each). Superseded by the float groups of
/// SettingsData.
/// </summary>
[CreateAssetMenu(fileName = "TimingData", menuName = "Data/Timing Data")]
public class TimingData : ScriptableObject
{
    [Serializable]
    public class TimingAction
    {
        public string name;
        public float delay;
        public float duration;
    }

    [Serializable]
    public class TimingGroup
    {
        public string name;
        public TimingAction[] actions = new TimingAction[0];

        /// <summary>
        /// Null when the group has no action of that name.
        /// </summary>
        public TimingAction GetTimingAction(string actionName)
        {
            return Array.Find(actions, a => a != null && a.name == actionName);
        }
    }

    [SerializeField] private TimingGroup[] groups = new TimingGroup[0];

    /// <summary>
    /// Null when there is no group of that name.
    /// </summary>
    public TimingGroup GetTimingGroup(string groupName)
    {
        return Array.Find(groups, g => g != null && g.name == groupName);
    }
}
