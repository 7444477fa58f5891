/*
 * Global enumerations and a serializable pairing of slot symbol with sprite. SlotSymbols uses -1
 * for NONE, then p1 is 1 and each later member is one higher.
 */
using System;
using Games.RTR2._Scripts;
using UnityEngine;

public enum GameStateMy
{
    IDLE,
    START,
    RUNNING,
    STOP,
    WIN
}

[Serializable]
public struct SymbolsData
{
    public SlotSymbols SlotSymbols;
    public Sprite SymbolSprite;
}

public enum SlotSymbols
{
    NONE = -1,
    p1 = 1,
    p2,
    p3,
    p4,
    p5,
    p6,
    p7,
    p8,
    bonus1,
    p10,
    p11,
    p12,
    p13,
    bonus2,
    bonus3,
    wild1,
    wild2,
    wild3,
    wild4,
    p20,
    p21,
    p22,
    p23
}

public enum BounceEasing
{
    EaseInBack,
    EaseInBounce,
    EaseInOutBack,
    EaseOutBack,
    EaseOutBounce,
}
