/*
 * Plays frame-by-frame animations taken from an asset library and pushes each frame through the
 * subclass's SetFrame to one main renderer and any additional renderers. SetAnimation and
 * SetAnimationByIndex pick the current object and animation, show frame 0 and run the modifiers.
 * The Play and PlaySequence methods then start coroutines that step frames by accumulated,
 * speed-scaled deltaTime. Every frame change stores processModifierFrame and runs Immediate
 * modifiers at once, while LateUpdate later runs the LateUpdate modifiers for that frame and
 * clears it to -1. One coroutine is tracked at a time on a host MonoBehaviour. When
 * externalControlled is set, Play calls return at once and SetNormalizedTime drives the frame
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;
using QuavoVia.Easing;
using Random = UnityEngine.Random;

/// <summary>
/// FRAME is the asset stored per animation frame and LIBRARY maps objects keyed by ID to their
/// animations; a subclass only has to apply a FRAME to its RENDERER in SetFrame.
/// </summary>
public abstract class AnimationController<RENDERER, FRAME, ID, LIBRARY> : AnimationControllerBase where FRAME : UnityEngine.Object where ID : IComparable where LIBRARY : ObjectAnimationAssetLibrary<FRAME, ID>
{
    [SerializeField] protected RENDERER targetRenderer;
    /// <summary>
    /// Every frame and every modifier call made for targetRenderer is repeated for each of these;
    /// the default empty array makes those loops do nothing.
    /// </summary>
    [SerializeField] protected RENDERER[] additionalTargetsRenderers = new RENDERER[] { };
    [SerializeField] protected LIBRARY library;
    
    /// <summary>
    /// Run in list order; each modifier is called for targetRenderer first, then for each
    /// additional renderer.
    /// </summary>
    [SerializeField] protected List<AbstractAnimationControllerModifier<RENDERER, ID>> modifiers =
        new List<AbstractAnimationControllerModifier<RENDERER, ID>>();
    
    /// <summary>
    /// Multiplies every playback speed and divides the waits between loops; at 0 the frame clock in
    /// PlayRoutine never advances.
    /// </summary>
    public float GlobalSpeed = 1.0f;

    /// <summary>
    /// Cached selections; null means they are resolved again from the serialized indices on the
    /// next property access.
    /// </summary>
    private AnimationDefinition<FRAME> currentAnimation;
    private ObjectAnimationsDefinition<FRAME, ID> currentObject;

    public Coroutine playingAnimationRoutine { get; private set; }

    /// <summary>
    /// Frame index still owed a pass of the LateUpdate modifiers; -1 means nothing is pending.
    /// </summary>
    private int processModifierFrame = -1;
    
    protected abstract void SetFrame(FRAME frame);

    public LIBRARY Library => library;
    public RENDERER Renderer => targetRenderer;
    public RENDERER[] AdditionalRenderers => additionalTargetsRenderers;
    
    public event Action OnPlayRoutineStartedEvent;
    public event Action OnPlayRoutineEndedEvent;
    
    /// <summary>
    /// Owner of the running coroutine; Stop calls StopCoroutine on it, so it is assigned before
    /// every StartCoroutine.
    /// </summary>
    protected MonoBehaviour host = null;

    public override ObjectAnimationAssetLibraryBase libraryBase => library;

    public AnimationDefinition<FRAME> CurrentAnimation
    {
        get
        {
            // Resolved lazily from selectedAnimationIndex through CurrentObject; if that index
            // yields no animation, animation 0 is used and the index is rewritten to 0 so the two
            // stay in agreement.
            if (currentAnimation == null)
            {
                currentAnimation = CurrentObject.GetAnimation(selectedAnimationIndex);

                if (currentAnimation == null)
                {
                    currentAnimation = CurrentObject.GetAnimation(0);
                    selectedAnimationIndex = 0;
                }
            }

            return currentAnimation;
        }
    }

    public ObjectAnimationsDefinition<FRAME, ID> CurrentObject
    {
        get
        {
            // Same fallback as CurrentAnimation, on the library: when selectedObjectIndex yields
            // nothing, object 0 is taken and the index reset to 0.
            if (currentObject == null)
            {
                currentObject = library.GetObject(selectedObjectIndex);
                if (currentObject == null)
                {
                    currentObject = library.GetObject(0);
                    selectedObjectIndex = 0;
                }
            }

            return currentObject;
        }
    }

    public override bool IsPlaying => playingAnimationRoutine != null;

    /// <summary>
    /// Looks up every object variant for objectHash and every animation variant for animationHash,
    /// then takes either a random entry or the given index. Nothing changes unless both lookups
    /// succeed; on success the cached definitions and serialized indices are updated together,
    /// frame 0 is shown and Immediate modifiers run with frame 0 left pending for LateUpdate.
    /// </summary>
    public void SetAnimation(int animationHash, int objectHash,
        int objectIndex = 0, bool objectRandomIndex = false,
        int animationIndex = 0, bool animationRandomIndex = false)
    {
        if (library == null)
            return;
        
        List<ObjectAnimationsDefinition<FRAME, ID>> objects = library.GetObjects(objectHash);

        if (objects != null && objects.Count > 0)
        {
            ObjectAnimationsDefinition<FRAME, ID> definition;

            if (objectRandomIndex)
            {
                definition = objects.GetRandom();
            }
            else
            {
                definition = objects[objectIndex];
            }

            if (definition != null)
            {
                AnimationDefinition<FRAME> animDef;
                List<AnimationDefinition<FRAME>> animations = definition.GetAnimations(animationHash);

                if (animations != null && animations.Count > 0)
                {
                    if (animationRandomIndex)
                    {
                        animDef = animations.GetRandom();
                    }
                    else
                    {
                        animDef = animations[animationIndex];
                    }

                    if (animDef != null)
                    {
                        currentAnimation = animDef;
                        currentObject = definition;
                        selectedAnimationIndex = currentAnimation.Index;
                        selectedObjectIndex = currentObject.Index;
                        // CurrentAnimation now returns the just-cached animDef, so no fallback
                        // lookup happens here.
                        SetFrame(CurrentAnimation.GetFrame(0));
                        processModifierFrame = 0;
                        ProcessModifiersImmediate();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Index-based counterpart of SetAnimation with identical side effects when both lookups
    /// succeed, and no change otherwise.
    /// </summary>
    public override void SetAnimationByIndex(int animationIndex, int objectIndex)
    {
        if (library == null)
            return;
        
        var objDef = library.GetObject(objectIndex);

        if (objDef != null)
        {
            var animDef = objDef.GetAnimation(animationIndex);

            if (animDef != null)
            {
                currentAnimation = animDef;
                currentObject = objDef;
                selectedAnimationIndex = currentAnimation.Index;
                selectedObjectIndex = currentObject.Index;
                SetFrame(CurrentAnimation.GetFrame(0));
                processModifierFrame = 0;
                ProcessModifiersImmediate();
            }
        }
    }
    
    public void SetAnimation(PlayDescriptor descriptor)
    {
        SetAnimation(descriptor.animationHash, descriptor.objectHash,
            descriptor.objectIndex, descriptor.randomObject,
            descriptor.animationIndex, descriptor.randomAnimation);
    }

    public override void SetNormalizedTime(float normalizedTime)
    {
        // Only a tween or other external driver may set time this way; internally played
        // controllers ignore it.
        if (!externalControlled || library == null)
        {
            return;
        }

        if (CurrentAnimation.TotalFrames == 0)
        {
            return;
        }
        
        NormalizedTime = normalizedTime;
        Time = NormalizedTime * CurrentAnimation.Duration;
        // Maps 0..1 onto the first to last frame, e.g. 0.5 with 11 frames gives RoundToInt(0.5 *
        // 10) = 5.
        int frameIndex = Mathf.RoundToInt(normalizedTime * (CurrentAnimation.TotalFrames - 1));
        SetFrame(CurrentAnimation.GetFrame(frameIndex));
        processModifierFrame = frameIndex;
        ProcessModifiersImmediate();
        // Runs the LateUpdate modifiers immediately too, and since that call clears
        // processModifierFrame to -1, LateUpdate will not run them a second time.
        ProcessModifiersLateUpdate();
    }

    public void Play(int animationID, int objectID, float speed = 1.0f, bool reverse = false, int loops = 0,
        Interpolator interpolator = null,
        Action onLoop = null, Action onEnd = null,
        MonoBehaviour host = null,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null)
    {
        if (externalControlled)
            return;
        
        // Always selects index 0 of each variant list, with no random choice.
        SetAnimation(animationID, objectID);
        Play(speed, reverse, loops, interpolator, onLoop, onEnd, host, onUpdate);
    }
    
    public void Play(float speed = 1.0f, bool reverse = false, int loops = 0, 
        Interpolator interpolator = null,
        Action onLoop = null, Action onEnd = null,
        MonoBehaviour host = null,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null)
    {
        if (externalControlled)
            return;
        
        // Cancels any running playback first so only one coroutine is tracked in
        // playingAnimationRoutine.
        Stop();
        
        if (interpolator == null)
        {
            interpolator = Interpolator.Get(QuavoVia.Easing.EaseStyle.Linear);
        }
        
        if (host == null)
        {
            this.host = this;
        }
        else
        {
            this.host = host;
        }
        
        playingAnimationRoutine = this.host.StartCoroutine(PlayLoopedRoutine(speed, reverse, loops, interpolator, onLoop, onEnd, onUpdate));
    }

    public void Play(PlayDescriptor descriptor, Action onLoop = null,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null, Action onEnd = null, 
        MonoBehaviour host = null)
    {
        if (externalControlled)
            return;

        if (IsPlaying)
        {
            Stop();
        }
        
        SetAnimation(descriptor);
        if (host == null)
        {
            this.host = this;
        }
        else
        {
            this.host = host;
        }

        // The wrapped onEnd clears playingAnimationRoutine before the caller's callback, so
        // IsPlaying is already false inside it.
        playingAnimationRoutine = this.host.StartCoroutine(PlayRoutine(descriptor.speed, descriptor.reverse, descriptor.loops, 
            Interpolator.Get(descriptor.ease),
            onLoop, onUpdate, () =>
            {
                playingAnimationRoutine = null;
                onEnd?.Invoke();
            }));
    }
    
    public void PlaySequence(PlaySequenceDescriptor sequenceDescriptor, Action<PlayDescriptor> onAnimationStart = null, 
        Action<PlayDescriptor> onAnimationLoop = null, 
        Action<PlayDescriptor> onAnimationEnd = null, 
        Action<int> onSequenceLoop = null, 
        Action onEnd = null, MonoBehaviour host = null)
    {
        
        if (externalControlled)
            return;

        if (IsPlaying)
        {
            Stop();
        }
        
        if (host == null)
        {
            this.host = this;
        }
        else
        {
            this.host = host;
        }
        
        playingAnimationRoutine = this.host.StartCoroutine(PlaySequenceRoutine(sequenceDescriptor,
        onAnimationStart, onAnimationLoop, onAnimationEnd, onSequenceLoop, onEnd));
    }

    /// <summary>
    /// Plays the whole item list once, then repeats it: loops is clamped to at least -1, so any
    /// negative value repeats forever, 0 plays once and n plays n + 1 times. onSequenceLoop
    /// receives a 1-based repeat count before each repeat; e.g. loops 2 calls it with 1 and 2, for
    /// three passes.
    /// </summary>
    public IEnumerator PlaySequenceRoutine(PlaySequenceDescriptor sequenceDescriptor,
        Action<PlayDescriptor> onAnimationStart = null, 
        Action<PlayDescriptor> onAnimationLoop = null, 
        Action<PlayDescriptor> onAnimationEnd = null, 
        Action<int> onSequenceLoop = null,
        Action onSequenceEnd = null,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null
        )
    {
        yield return PlaySequenceItemsRoutine(sequenceDescriptor, onAnimationStart, onAnimationLoop, onAnimationEnd, onUpdate);
        int loops = Mathf.Max(-1, sequenceDescriptor.loops);
        if (loops != 0)
        {
            int currentLoop = 0;
            if (loops == -1)
            {
                while (true)
                {
                    onSequenceLoop?.Invoke(++currentLoop);
                    yield return PlaySequenceItemsRoutine(sequenceDescriptor, onAnimationStart, onAnimationLoop, onAnimationEnd, onUpdate);
                }
            }
            while (currentLoop < loops)
            {
                onSequenceLoop?.Invoke(++currentLoop);
                yield return PlaySequenceItemsRoutine(sequenceDescriptor, onAnimationStart, onAnimationLoop, onAnimationEnd, onUpdate);
            }
        }

        // Reached only for a finite loop count; the endless branch keeps running until Stop ends
        // the coroutine.
        playingAnimationRoutine = null;
        onSequenceEnd?.Invoke();
    }

    /// <summary>
    /// For each (descriptor, wait) pair it waits first when wait is positive, then selects the
    /// animation, fires onAnimationStart and plays that item with its own loops before moving on.
    /// </summary>
    private IEnumerator PlaySequenceItemsRoutine(PlaySequenceDescriptor sequenceDescriptor,
        Action<PlayDescriptor> onAnimationStart,
        Action<PlayDescriptor> onAnimationLoop,
        Action<PlayDescriptor> onAnimationEnd,
        Action<(float normalized, float time, int assetIndex)> onUpdate)
    {
        int currentItem = 0;

        while (currentItem < sequenceDescriptor.sequence.Length)
        {
            var (descriptor, wait) = sequenceDescriptor.sequence[currentItem];

            if (wait > 0)
                yield return YieldInstructionUtility.RequestWaitForSeconds(wait, true, false);

            SetAnimation(descriptor.animationHash, descriptor.objectHash,
                descriptor.objectIndex, descriptor.randomObject,
                descriptor.animationIndex, descriptor.randomAnimation);
                
            onAnimationStart?.Invoke(descriptor);
                
            // Yielding the nested enumerator makes Unity run it to completion before this routine
            // continues to the next item.
            yield return PlayRoutine(descriptor.speed, descriptor.reverse, descriptor.loops,
                Interpolator.Get(descriptor.ease), () => onAnimationLoop?.Invoke(descriptor), onUpdate,
                () => onAnimationEnd?.Invoke(descriptor));

            currentItem++;
        }
    }

    /// <summary>
    /// Used by the parameter-based Play. After the first pass it repeats the animation, holding the
    /// last frame for one scaled frame duration and resetting to frame 0 before each repeat; onLoop
    /// fires after each repeat finishes, so loops 2 gives three passes and two onLoop calls.
    /// </summary>
    private IEnumerator PlayLoopedRoutine(float speed, bool reverse, int loops,
        Interpolator interpolator, Action onLoop, Action onEnd,
        Action<(float normalized, float time, int assetIndex)> onUpdate)
    {
        yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
        loops = Mathf.Max(-1, loops);
        if (loops != 0)
        {
            int currentLoop = 0;
            if (loops == -1)
            {
                while (true)
                {
                    // Holds the final frame for one frame length, e.g. FrameDuration 0.1, speed 2
                    // and GlobalSpeed 1 wait 0.05 seconds.
                    yield return WaitForSecondsCustom.Get(CurrentAnimation.FrameDuration / speed / GlobalSpeed, true);
                    SetFrame(CurrentAnimation.GetFrame(0));
                    processModifierFrame = 0;
                    ProcessModifiersImmediate();
                    yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
                    onLoop?.Invoke();
                }
            }
            // Post-increment: with loops 2 the checks are 0 < 2 and 1 < 2, then 2 < 2 stops,
            // giving exactly two repeats.
            while (currentLoop++ < loops)
            {
                yield return WaitForSecondsCustom.Get(CurrentAnimation.FrameDuration / speed / GlobalSpeed, true);
                SetFrame(CurrentAnimation.GetFrame(0));
                processModifierFrame = 0;
                ProcessModifiersImmediate();
                yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
                onLoop?.Invoke();
            }
        }

        playingAnimationRoutine = null;
        onEnd?.Invoke();
    }

    
    /// <summary>
    /// Loop counting matches PlayLoopedRoutine, but onLoop fires before each repeat's wait rather
    /// than after it, and onEnd does not clear playingAnimationRoutine, which is left to the
    /// caller's onEnd wrapper.
    /// </summary>
    public IEnumerator PlayRoutine(float speed, bool reverse, int loops,
        Interpolator interpolator, Action onLoop,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null, Action onEnd = null)
    {
        yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
        loops = Mathf.Max(-1, loops);
        if (loops != 0)
        {
            int currentLoop = 0;
            if (loops == -1)
            {
                while (true)
                {
                    onLoop?.Invoke();
                    
                    yield return WaitForSecondsCustom.Get(CurrentAnimation.FrameDuration / speed / GlobalSpeed, true);
                    SetFrame(CurrentAnimation.GetFrame(0));
                    processModifierFrame = 0;
                    ProcessModifiersImmediate();
                    yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
                }
            }
            while (currentLoop++ < loops)
            {
                onLoop?.Invoke();

                yield return WaitForSecondsCustom.Get(CurrentAnimation.FrameDuration / speed / GlobalSpeed, true);
                SetFrame(CurrentAnimation.GetFrame(0));
                processModifierFrame = 0;
                ProcessModifiersImmediate();
                yield return PlayRoutine(speed, reverse, interpolator, onUpdate);
            }
        }
        
        onEnd?.Invoke();
    }
    
    /// <summary>
    /// One pass through the current animation. With frameRate 0 only the start and end events fire
    /// and no frame is shown. Otherwise time holds scaled deltaTime since the last frame step and
    /// Time holds the total since the pass began, from which NormalizedTime is taken.
    /// </summary>
    public IEnumerator PlayRoutine(float speed, bool reverse, Interpolator interpolator = null,
        Action<(float normalized, float time, int assetIndex)> onUpdate = null)
    {
        if (externalControlled)
            yield break;
        
        if (CurrentAnimation == null || targetRenderer == null || library == null)
        {
            yield break;
        }
        
        OnPlayRoutineStartedEvent?.Invoke();
        
        if (CurrentAnimation.frameRate != 0)
        {
            float time = 0;
            int frameCount = 0;
            int totalFrames = CurrentAnimation.TotalFrames;
            float frameDuration = CurrentAnimation.FrameDuration;
            float totalDuration = CurrentAnimation.Duration;
            Time = 0;
            // Stops once the frame counter reaches the last index; a one-frame animation skips the
            // loop and only gets the final SetFrame below.
            while (frameCount < totalFrames - 1)
            {
                time += UnityEngine.Time.deltaTime * speed * GlobalSpeed;

                Time += UnityEngine.Time.deltaTime * speed * GlobalSpeed;
                NormalizedTime = Time / totalDuration;

                if (time >= frameDuration)
                {
                    // Advances as many frames as fit in the accumulated time, so a long engine
                    // frame skips animation frames, e.g. 0.25 with a frame length of 0.1 advances
                    // 2.
                    int skip = Mathf.FloorToInt(time / frameDuration);
                    frameCount += skip;
                    // Reverse plays from the last index downward; the clamp keeps an overshooting
                    // skip within 0 to totalFrames - 1.
                    int frame = Mathf.Clamp(reverse ? totalFrames - 1 - frameCount : frameCount, 0, totalFrames - 1);
                    SetFrame(CurrentAnimation.GetFrame(frame));
                    processModifierFrame = frame;
                    ProcessModifiersImmediate();
                    // The remainder is dropped rather than carried, e.g. 0.25 - 0.2 = 0.05 in the
                    // example above is discarded.
                    time = 0f;
                    
                    onUpdate?.Invoke((NormalizedTime, Time, frame));
                }
                 


                // Yields every iteration so time accumulates across engine frames.
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }

            // Lands exactly on the end frame (frame 0 when reversed), whatever the last step
            // showed.
            SetFrame(CurrentAnimation.GetFrame(reverse ? 0 : totalFrames - 1));
            processModifierFrame = reverse ? 0 : totalFrames - 1;
            ProcessModifiersImmediate();

            // Time is zeroed for the next pass while NormalizedTime keeps its last value.
            Time = 0;
            
        }

        OnPlayRoutineEndedEvent?.Invoke();


        yield break;
    }

    /// <summary>
    /// Ends the tracked coroutine on the host that started it; resetToInitialFrame also shows frame
    /// 0 and runs the Immediate modifiers.
    /// </summary>
    public override void Stop(bool resetToInitialFrame = false)
    {
        if (playingAnimationRoutine != null)
        {
            host.StopCoroutine(playingAnimationRoutine);
            playingAnimationRoutine = null;
        }

        if (resetToInitialFrame)
        {
            SetFrame(CurrentAnimation.GetFrame(0));
            processModifierFrame = 0;
            ProcessModifiersImmediate();
        }
    }

    protected virtual void LateUpdate()
    {
        // If several frames were set during one engine frame, only the latest gets the LateUpdate
        // modifiers.
        if (processModifierFrame != -1)
        {
            ProcessModifiersLateUpdate();
        }
    }

    /// <summary>
    /// Reads the currentObject and currentAnimation fields directly, so they must already be
    /// resolved; each caller sets them or reads CurrentAnimation beforehand.
    /// </summary>
    private void ProcessModifiersImmediate()
    {
        ID id = currentObject.Id;
        string anim = currentAnimation.Name;
        for (int i = 0; i < modifiers.Count; i++)
        {
            var modifier = modifiers[i];
            if (modifier.processType == AbstractAnimationControllerModifier<RENDERER, ID>.EProcessType.Immediate)
            {
                modifier.ProcessModifiers(targetRenderer, id, anim, processModifierFrame);
                for (int j = 0; j < additionalTargetsRenderers.Length; j++)
                {
                    modifier.ProcessModifiers(additionalTargetsRenderers[j], id, anim, processModifierFrame);
                }
            }
        }
    }

    private void ProcessModifiersLateUpdate()
    {
        ID id = currentObject.Id;
        string anim = currentAnimation.Name;
        for (int i = 0; i < modifiers.Count; i++)
        {
            var modifier = modifiers[i];
            if (modifier.processType == AbstractAnimationControllerModifier<RENDERER, ID>.EProcessType.LateUpdate)
            {
                modifier.ProcessModifiers(targetRenderer, id, anim, processModifierFrame);
                for (int j = 0; j < additionalTargetsRenderers.Length; j++)
                {
                    modifier.ProcessModifiers(additionalTargetsRenderers[j], id, anim, processModifierFrame);
                }
            }
        }

        // Clears the pending frame so LateUpdate stays idle until a new frame is set.
        processModifierFrame = -1;
    }
}

/// <summary>
/// Non-generic side of the controller that exposes one tweenable member, index 0 named "time",
/// mapped to NormalizedTime. Setting it goes through SetNormalizedTime and so only takes effect on
/// an externally controlled controller.
/// </summary>
public abstract class AnimationControllerBase : TweenableBase<float>
{
    /// <summary>
    /// -1 marks no selection; CurrentObject and CurrentAnimation replace an index that yields
    /// nothing with 0.
    /// </summary>
    [HideInInspector][SerializeField] protected int selectedObjectIndex = -1;
    [HideInInspector][SerializeField] protected int selectedAnimationIndex = -1;

    public int SelectedObjectIndex
    {
        get => selectedObjectIndex;
        set => selectedObjectIndex = value;
    }

    public int SelectedAnimationIndex
    {
        get => selectedAnimationIndex;
        set => selectedAnimationIndex = value;
    }

    public abstract bool IsPlaying { get; }
    public float NormalizedTime { get; protected set; }
    public float Time { get; protected set; }

    public abstract ObjectAnimationAssetLibraryBase libraryBase { get; }
    public abstract void Stop(bool resetToInitialFrame = false);
    public abstract void SetNormalizedTime(float normalizedTime);
    
    /// <summary>
    /// Builds a new dictionary on each read.
    /// </summary>
    public override Dictionary<int, string> TweenableMembers => new Dictionary<int, string>() { { 0, "time" } };

    public override float GetTweenableValue(int index)
    {
        if (index == 0)
        {
            return NormalizedTime;
        }
        // Every index other than 0 reads as 0.
        return 0;
    }

    public override void SetTweenableValue(int index, float value)
    {
        if (index == 0)
        {
            SetNormalizedTime(value);
        }
    }
    
    public abstract void SetAnimationByIndex(int animationIndex, int objectIndex);
}

/// <summary>
/// Pairs an id string with its hash, computed once in the constructor through
/// HashableItem.GenerateHash.
/// </summary>
public struct IDDescriptor
{
    public readonly int idHash;
    public readonly string idName;

    public IDDescriptor(string id)
    {
        idHash = HashableItem.GenerateHash(id);
        idName = id;
    }
}
