/*
 * Immutable requests for playing an animation. PlayDescriptor names an object and an animation
 * along with speed, loops, direction, easing and index or random selection options.
 * PlaySequenceDescriptor groups several such requests, each paired with a float, under one loop
 * count. All fields are readonly, so changing a request means building a new value.
 */
using QuavoVia.Easing;

public struct PlayDescriptor
{
    public readonly int animationHash;
    public readonly int animationIndex;
    public readonly bool randomAnimation;
    public readonly int objectHash;
    public readonly int objectIndex;
    public readonly bool randomObject;
    public readonly int loops;
    public readonly bool reverse;
    public readonly float speed;
    public readonly EaseStyle ease;
    public readonly string objectName;
    public readonly string animationName;

    /// <summary>
    /// The hashes come from HashableItem.GenerateHash on the given names, so names and hashes are
    /// set from the same strings.
    /// </summary>
    public PlayDescriptor(string objectName, string animationName, float speed = 1, int loops = 0, bool reverse = false, int objectIndex = 0,
    int animationIndex = 0, bool randomObject = false, bool randomAnimation = false, EaseStyle ease = EaseStyle.Linear)
    {
        this.objectHash = HashableItem.GenerateHash(objectName);
        this.animationHash = HashableItem.GenerateHash(animationName);
        this.loops = loops;
        this.speed = speed;
        this.randomAnimation = randomAnimation;
        this.randomObject = randomObject;
        this.reverse = reverse;
        this.ease = ease;
        this.objectIndex = objectIndex;
        this.animationIndex = animationIndex;
        this.objectName = objectName;
        this.animationName = animationName;
    }

    /// <summary>
    /// Takes the hash and the name from each IDDescriptor as they are, without hashing again.
    /// </summary>
    public PlayDescriptor(IDDescriptor objectDescriptor, IDDescriptor animationDescriptor, float speed = 1, int loops = 0,
    bool reverse = false, int objectIndex = 0, int animationIndex = 0, bool randomObject = false, bool randomAnimation = false, EaseStyle ease = EaseStyle.Linear)
    {
        this.objectHash = objectDescriptor.idHash;
        this.animationHash = animationDescriptor.idHash;
        this.objectName = objectDescriptor.idName;
        this.animationName = animationDescriptor.idName;
        this.loops = loops;
        this.speed = speed;
        this.randomAnimation = randomAnimation;
        this.randomObject = randomObject;
        this.reverse = reverse;
        this.ease = ease;
        this.objectIndex = objectIndex;
        this.animationIndex = animationIndex;
    }
};

public struct PlaySequenceDescriptor
{
    /// <summary>
    /// Only the constructor sets this, so a default value of the struct has a null sequence.
    /// </summary>
    public readonly (PlayDescriptor, float)[] sequence;

    public readonly int loops;

    /// <summary>
    /// Because the params array must come last, loops cannot be left out when sequence entries are
    /// given positionally; pass it first or by name.
    /// </summary>
    public PlaySequenceDescriptor(int loops = 0, params (PlayDescriptor, float)[] sequence)
    {
        this.sequence = sequence;
        this.loops = loops;
    }
};
