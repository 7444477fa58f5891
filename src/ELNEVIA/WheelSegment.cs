/*
 * Inspector-editable data for one wheel piece. LuckyWheel fills SelectedSegment and Angle when it
 * builds the wheel, and assigns Index and Weight afterwards.
 */
using System;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVIA
{
    [Serializable]
    public class WheelSegment
    {
        [field: SerializeField] public SegmentSetup SelectedSegment { get; set; }
        [field: SerializeField] public WHEEL_SEGMENT_COLOUR SegmentColor { get; set; }

        [field: Tooltip("Reward amount")] [field: SerializeField] public int Amount { get; set; }
        public int Index { get; set; }
        public float Angle { get; set; }
        public double Weight { get; set; }
    }
}
