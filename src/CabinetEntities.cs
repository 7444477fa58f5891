/*
 * Shared data declarations: Unity-serializable structs that pair material property IDs with color,
 * vector or float values, a catch-all Data_Generic payload with the GenericEvent delegate that
 * passes it along, frame timing and tween result records, small capability interfaces, and enums
 * for symbols, log categories, input modes, lighting and tweening. Nothing here has behavior. The
 * types connect only by composition: Data_Generic embeds a Data_Frame and a SymbolType, and
 * Data_Frame embeds a FrameType.
 */
using System;
using com.telbeno.cabinet;
using JetBrains.Annotations;
using UnityEngine;

#region Entities

[Serializable]
public struct CustomAudioClipSettingsCollection
{
    /// <summary>
    /// A default struct leaves this array null, so readers must check it before iterating.
    /// </summary>
    [SerializeField] [CanBeNull] public CustomAudioClipSettings[] settings;
}

[Serializable]
public struct MaterialColorProperty
{
    public Color color;
    public int propertyID;
}

[Serializable]
public struct MaterialVectorProperty
{
    public Vector4 vector;
    public int propertyID;
}

[Serializable]
public struct MaterialFloatProperty
{
    public float value;
    public int propertyID;
}

public struct Data_Frame
{
    public FrameType frameType;
    public float time;
    public float time_Delta;
    public float time_Delta_Smooth;
    public float time_Delta_Fixed;
}

/// <summary>
/// One payload shape serves every GenericEvent. Handlers read and set just the fields they use, and
/// the rest keep their defaults: null arrays and object references, zeros, false, and
/// SymbolType.p1, because p1 is 0.
/// </summary>
[Serializable]
public struct Data_Generic
{
    public AnimationCurve curve;

    public float float_Value;
    public float[] float_Array;
    public int int_Value;
    public int[] int_Array;

    /// <summary>
    /// Data_Frame lacks [Serializable], so Unity's serializer skips this field even though
    /// Data_Generic itself is serialized; it only carries values at runtime.
    /// </summary>
    public Data_Frame data_Frame;

    public Vector2 vector2;
    public Vector2[] vector2_Array;
    public Vector3 vector3;
    public Vector3[] vector3_Array;
    public Quaternion quaternion;
    public Quaternion quaternion_Array;

    public Transform transform;
    public Transform[] transform_Array;

    public GameObject gameObject;
    public GameObject[] gameObject_Array;

    public bool boolean_Value;

    public SymbolType symbol_Value;
}

public enum ESequenceType
{
    Track,
    TimelineMusic,
    TimelineSFX
}

public enum EAnimTimeType
{
    DURATION = 0,
    SPEED = 1
}

public enum EStripeType
{
    Top,
    Bottom,
    Left,
    Right,
    Belly,
}

public struct UpdateResult<T>
{
    public T value;
    public T velocity;
    public T acceleration;

    public float time;
    public float easeTime;

    public int loop;
}

/// <summary>
/// The values are explicit, and Unity stores serialized enums as integers, so renumbering would
/// change what saved data means.
/// </summary>
[Serializable]
public enum ETweenMode
{
    Transform = 0,
    Value = 1,
    Bezier = 2,
}

/// <summary>
/// Multiply, Average and Override take the implicit values 2, 3 and 4, following Subtrac = 1.
/// </summary>
public enum ETweenMixerDataMode
{
    Add = 0,
    Subtrac = 1,
    Multiply,
    Average,
    Override
}

public struct VideoPlayerDescriptor
{
    public int clipIndex;
    public bool loop;
}

#endregion

#region Delegates

/// <summary>
/// Data_Generic is a struct, so the handler receives a copy. Its changes reach the caller only
/// through the return value, apart from the arrays and Unity objects the copy still references.
/// </summary>
public delegate Data_Generic GenericEvent(Data_Generic inputData);

#endregion

#region Interfaces

internal interface IGameRecall
{
    bool bypassDefaultGameRecall { get; }
    void AddGameRecall(string name, float delay = 0.0f);
}

public interface ISetReference<T>
{
    void SetReference(T value);
}

public interface IAnimRoutine
{
    float speed { get; set; }
    float time { get; set; }
    float duration { get; }
}

public interface IInteractableElement
{
    void Interact();
}

public interface IParallelTask
{
    bool isRunning { get; }
}

public interface IPoolableObject
{
    bool isReleased { get; set; }
    bool isPooled { get; set; }

    void Release();
    void ClearReferences();
}

public interface ISpeedScalable
{
    float speed { get; set; }
}

public interface ITweenMixerData
{
    /// <summary>
    /// Pairs an ETweenMixerDataMode with a weight for one mixer input.
    /// </summary>
    ETweenMixerDataMode mixerMode { get; set; }
    float weight { get; set; }
}


public interface IPaytableVisualClue
{
    void SetEnabled(bool state);
    void SetValue(string textValue);
}

[Serializable]
public struct WinlineEffect
{
    public AudioClip sfx;
    public GameObject prefab;
    public float delay;
    public float animationDuration;
}

public enum WinlineOrientation
{
    Horizontal,
    Vertical,
    Diagonal
}

public enum EJazzBezierType
{
    Linear,
    Cubic,
    Quadratic,
    Through
}

#endregion

#region Jazz

public enum EAudioType
{
    SFX,
    MUSIC,
    GameSession,
    FEATURE
}

public enum ELightChannel
{
    ZERO,
    ONE,
    TWO,
    THREE,
}

public enum ELightMode
{
    Add,
    Multiply,
    Override,
    Screen,
    Average
}

public enum ERGBPattern
{
    RGB = 0,
    RBG,
    GRB,
    GBR,
    BGR,
    BRG,
    /// <summary>
    /// NONE follows the six channel orders and so equals 6.
    /// </summary>
    NONE
}

[Serializable]
public enum FrameType
{
    Update = 0,
    Update_Fixed,
    Update_Late
}

public struct LightColorData
{
    public ELightMode mode;
    public int overridePriority;
    public Color color;
}

#endregion

#region Enums

/// <summary>
/// Values are explicit up to p24 = 36 and implicit afterwards, so inserting or reordering any later
/// member shifts every member after it. That changes stored integers such as a serialized
/// Data_Generic.symbol_Value.
/// </summary>
public enum SymbolType
{
    p1 = 0,
    p2 = 1,
    p3 = 2,
    p4 = 3,
    p5 = 4,
    p6 = 5,
    p7 = 6,
    p8 = 7,
    bonus = 8,
    wild = 9,
    freeplays = 10,
    bonus1 = 11,
    bonus2 = 12,
    bonus3 = 13,
    collectable1 = 14,
    collectable2 = 15,
    collectable3 = 16,
    collectable4 = 17,
    collectable5 = 18,
    p9 = 19,
    p10 = 20,
    p11 = 21,
    p12 = 22,
    p13 = 23,
    p14 = 24,
    p15 = 25,
    p16 = 26,
    bonus4 = 27,
    wild1 = 28,
    wild2 = 29,
    wild3 = 30,
    wild4 = 31,
    g1 = 32,
    p21 = 33,
    p22 = 34,
    p23 = 35,
    p24 = 36,
    /// <summary>
    /// This is the first implicit value: 37, one past p24.
    /// </summary>
    pot_collector,
    pot_collector_free,
    pot_1,
    pot_2,
    pot_3,
    pot_4,
    ES,
    SW,
    tiki_coin,
    Wheel,
    HERONS,
    GIGANTICA,
    MORPHO,
    URANIIDAE,
    GOLD_BIRD,
    SYMBOL_RECYCLING_110,
    /// <summary>
    /// NONE is 53 here, counted on from pot_collector = 37, not 0, so a default SymbolType is p1
    /// rather than NONE.
    /// </summary>
    NONE,
    M,
    JackpotTrigger,
    COLLECT,
    // Symbols of the WFD game (006)
    apsymbol,
    apsymbol0,
    apsymbol1,
    apsymbol2,
    apsymbol3,
    apsymbol4,
    Scatter,
    SuperWild,
    IdolRed,
    Coin,
    Random5x3,
    B1,
    B2,
    K1,
    K3,
    S1,
    S10,
    D4,
    D10,
    BLANK,
    SEVENLOCK,
    DRAGON_BORN,
    DRAGON_FIRELINK,
    M10000,
    RED,
    GREEN,
    BLUE,
    GOLD,
    MultiplierAlphaAlpha,
    VALUE_MULTIPLIER,
    RED_MULTIPLIER,
    BLUE_MULTIPLIER,
    GOLDEN_MULTIPLIER,
    RED_SILVER_MULTIPLIER,
    RED_EGG,
    WFD_Dragon,
    WFD_Egg,
    RedWild,
    // Symbols of the ELNEVIA slot game (002) that 014's names above do not cover
    S,
    E,
    K,
    T,
    Z,
    Collector,
    SYMBOL_SPECIAL,
    Symbol_Extended_A0,
    // Symbols of the DoubleEagle game (010) with no framework counterpart. Unknown stays the
    // greatest DoubleEagle value: the game's winline sound takes the smallest symbol below it.
    Key,
    Can,
    Basic,
    MegaMoney,
    Babe,
    BunyanWild,
    ASCARUCHA,
    SCATTER1,
    Unknown,
    // Symbols of the RTR game (008)
    p0,
    p25,
    p26,
    Feeder,
    FeederCollectionSymbol,
    Jackpot1_IGT,
    Jackpot2_IGT,
    Jackpot3_IGT,
    Jackpot4_IGT,
    Filler1,
    Filler2,
    Filler3,
    Filler4,
    EMERALD,
    CITRINE,
    AMETHYST,
    RUBY,
    SUPERSYMBOL,
    CHEST,
    MOON,
    BARREL,
    DIAMOND,
    TNT,
    GOLD_BAG,
    TIER_CHEST,
    // Symbols of the BF game (011) with no framework counterpart
    MULT2X,
    FEATURE,
    LARGE_BAG,
    SMALL_BAG,
    RND_1,
    RND_10,
    RND_100,
    PAYER_COIN,
    PAYER_GOLD,
    TWO_CLUB,
    THREE_CLUB,
    FOUR_CLUB,
    FIVE_CLUB,
    LockedWildNineHots,
    SU_BLANK,
}

public enum EButtonState
{
    DEFAULT = 0,
    SELECTED = 1,
    PLAYING = 2
}

public enum EVolumeToogleType
{
    Low,
    Mid,
    High
}

/// <summary>
/// Members count up implicitly from GAME_TERMINAL = 0, so new categories go at the end to keep
/// existing values.
/// </summary>
public enum GameLogCategory
{
    GAME_TERMINAL,
    GAME_STATE,
    AUTOPLAY,
    HACKS,
    GROWINGWIN,
    INFRA,
    ROLLUP,
    LOBBY,
    BALANCE,
    WAGER,
    BUTTON_BAR,
    OPERATOR_SCREEN,
    DEFINITIONS,
    GRID,
    GAME_FEATURE,
    LOADING,
    TIMELINE,
    INGAME,
    VIDEO_DECK,
    DISPLAY,
    GAME_FLOW,
    SERIALIZATION,
    GAME,
    GAME_CONTROLLER,
    BONUS,
    HARDWARE,
    // Categories of the WFD game (006)
    BESPOKE,
    Core,
    EVENT_DATA,
    UI,
    WFD,
    // Categories of the RTR game (008)
    COLLECT,
    SLOT_MACHINE,
    Gameplay,
    Debug
};

/// <summary>
/// Counted from Server = 0, Normal is 6 and FreeSpin is 7.
/// </summary>
public enum InputMode
{
    Server,
    LocalSamples,
    DemoMode,
    TicketDummy,
    Cheat,
    UiTouch,
    // Play modes the WFD game (006) keeps its collector progress under
    Normal,
    FreeSpin
}

#endregion
