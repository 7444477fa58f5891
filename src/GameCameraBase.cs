/*
 * Singleton for the main game camera. It drives bonus entry and exit through its Animator, applies
 * screen shakes, field-of-view kicks and punches, and manages the URP overlay camera stack.
 * EnterBonus stores a bonus and prize, and EndTransition, AdvanceBonus and EndBonusScene later act
 * on that stored bonus. The shake methods share shakeRoutine and shakeRestore, so only one shake
 * runs at a time and an interrupted shake puts the camera back first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class GameCameraBase : Singleton<GameCameraBase>
{
    [SerializeField]
    private Animator anim;

    public Animator Animator => anim;

    [SerializeField]
    private Camera mainCamera;

    public Camera Camera => mainCamera;

    [Header("Screen Shake")]
    [SerializeField]
    private Transform screenShakePivot;

    [SerializeField]
    private float shakeDefaultDuration;

    [SerializeField]
    private float shakeDefaultIntensity;

    [SerializeField]
    private AnimationCurve shakeCurve;

    private BonusBase bonus;
    private int bonusPrize;

    private Coroutine shakeRoutine;
    private System.Action shakeRestore;

    public virtual bool bypassDefaultGameRecall { get { return false; } }
    /// <summary>
    /// Cached in Awake only when mainCamera is assigned; the camera stack methods below need it.
    /// </summary>
    UniversalAdditionalCameraData mainCameraData;

    protected override void Awake()
    {
        base.Awake();
        if (mainCamera != null)
            mainCameraData = mainCamera.GetUniversalAdditionalCameraData();

    }

    public void EnterBonus(int ID, BonusBase bonus, int prize)
    {
        this.bonus = bonus;
        this.bonusPrize = prize;

        if (bonus == null)
        {
            Debug.LogError("Bonus is null!");
            return;
        }

        Debug.Log($"Camera entering bonus {bonus} (ID {ID}) with {prize}c prize");

        bonus.Setup();

        Singleton<AbstractGameController>.Instance.InvokeOnBonusTransitionStartEvent();

        // The virtual StartTransition runs before the HasCameraTransition check, so the soundtrack
        // (or an override's work) starts even for bonuses that begin immediately.
        StartTransition(ID, bonus, prize);

        // Bonuses without a camera transition start right away. The others only set the animator
        // parameters and do not call EndTransition here.
        if (!bonus.HasCameraTransition)
        {
            EndTransition();
            return;
        }

        anim.SetBool("Bonus", true);
        anim.SetInteger("BonusID", ID);
    }

    public virtual void StartTransition()
    {
        Debug.Log("Catch legacy function");
    }

    public virtual void StartTransition(int ID, BonusBase bonus, int prize)
    {
        bonus.PlaySoundTrack();
    }

    public void EndTransition()
    {
        Debug.Log("GameCameraBase | EndTransition()");
        Singleton<AbstractGameController>.Instance.InvokeOnBonusTransitionEndEvent();
        // Uses the bonus and prize stored by EnterBonus, so EnterBonus must have run first.
        bonus.StartBonus(this.bonusPrize);
    }

    public void AdvanceBonus()
    {
        bonus.AdvanceBonus();
    }

    public virtual void MoveToMain()
    {
        anim.SetBool("Bonus", false);
    }

    public void EndBonusScene()
    {
        bonus.ResetVisuals();
        Singleton<AbstractGameController>.Instance.EndBonusReturn();
    }

    public virtual void SetBlurActive(bool value, float speedMultiplier = 1)
    {
        // Speed applies to the whole animator, not only the blur; the one-argument overload resets
        // it to 1.
        anim.speed = speedMultiplier;
        anim.SetBool("BlurActive", value);
    }

    public void SetBlurActive(bool value)
    {
        SetBlurActive(value, 1);
    }

    public void ScreenShake(float duration, float intensity, AnimationCurve curve)
    {
        // Stopping the running shake and calling its restore puts the camera back at its rest
        // position before defaultPos is read below. Without this, the new shake would take the
        // displaced position as its rest point.
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRestore?.Invoke();
        }

        anim.enabled = false;

        Transform motionHost = mainCamera.transform;

        Vector3 defaultPos = motionHost.localPosition;
        shakeRestore = () => { motionHost.localPosition = defaultPos; anim.enabled = true; };

        shakeRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(duration, curve, null, (t, v) =>
        {
            // A random point in the unit square is pulled onto the unit circle when it falls
            // outside it, so the offset never exceeds intensity times v. For example, (0.9, 0.9)
            // has magnitude about 1.27 and becomes about (0.71, 0.71).
            Vector2 direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));

            if (direction.magnitude > 1.0f)
            {
                direction = direction.normalized;
            }

            motionHost.transform.localPosition = defaultPos + transform.right * direction.x * intensity * v + transform.up * direction.y * intensity * v;
        }, () =>
        {
            motionHost.localPosition = defaultPos;
            anim.enabled = true;
            shakeRestore = null;
        }));
    }

    public void ScreenShake(float duration, float intensity)
    {
        ScreenShake(duration, intensity, shakeCurve);
    }

    /// <summary>
    /// Unlike ScreenShake, this leaves the animator running and offsets along the camera's own
    /// right and up axes; a null curve falls back to shakeCurve.
    /// </summary>
    public void ScreenShakeLocal(float duration, float intensity, AnimationCurve curve = null)
    {
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRestore?.Invoke();
        }

        if (curve == null) curve = shakeCurve;

        Transform motionHost = mainCamera.transform;

        Vector3 defaultPos = motionHost.localPosition;
        shakeRestore = () => { motionHost.localPosition = defaultPos; };

        shakeRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(duration, curve, null, (t, v) =>
        {
            Vector2 direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));

            if (direction.magnitude > 1.0f)
            {
                direction = direction.normalized;
            }

            motionHost.transform.localPosition = defaultPos + motionHost.right * direction.x * intensity * v + motionHost.up * direction.y * intensity * v;
        }, () =>
        {
            motionHost.localPosition = defaultPos;
            shakeRestore = null;
        }));
    }

    public void ScreenShakeHorizontal(float duration, float intensity, float dirShake)
    {
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRestore?.Invoke();
        }

        anim.enabled = false;

        Transform motionHost = mainCamera.transform;

        Vector3 defaultPos = motionHost.position;
        shakeRestore = () => { motionHost.position = defaultPos; anim.enabled = true; };

        shakeRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(duration, shakeCurve, null, (t, v) =>
        {
            // Horizontal offset lies between 0 and dirShake on dirShake's side (dirShake -0.5
            // gives -0.5..0), and vertical jitter stays within ±0.6. This variant moves the world
            // position rather than the local one.
            Vector2 direction = new Vector2((dirShake >= 0) ? Random.Range(0f, dirShake) : Random.Range(dirShake, 0f), Random.Range(-0.6f, 0.6f));

            if (direction.magnitude > 1.0f)
            {
                direction = direction.normalized;
            }

            motionHost.transform.position = defaultPos + transform.right * direction.x * intensity * v + transform.up * direction.y * intensity * v;
        }, () =>
        {
            motionHost.position = defaultPos;
            anim.enabled = true;
            shakeRestore = null;
        }));
    }

    [ContextMenu("Screen Shake")]
    public void ScreenShake()
    {
        ScreenShake(shakeDefaultDuration, shakeDefaultIntensity);
    }

    public void FOVKick(float duration = 0.4f, float offset = 6f)
    {
        // With the defaults and a 60° field of view, it rises to 66 over 0.1 s, then returns to
        // the value read here over 0.3 s, and only then is the animator re-enabled.
        float defaultFoV = mainCamera.fieldOfView;

        anim.enabled = false;

        Sequence seq = DOTween.Sequence();

        seq.Append(DOVirtual.Float(mainCamera.fieldOfView, mainCamera.fieldOfView + offset, duration * 0.25f, (value) =>
        {
            mainCamera.fieldOfView = value;
        }));

        seq.Append(DOVirtual.Float(defaultFoV + offset, defaultFoV, duration * 0.75f, (value) =>
        {
            mainCamera.fieldOfView = value;
        }));

        seq.AppendCallback(() => { anim.enabled = true; });
    }

    public void PunchCamera(Vector3 punch, float duration)
    {
        // The punch moves screenShakePivot rather than the camera; the animator stays disabled
        // until the sequence's final callback.
        anim.enabled = false;

        Sequence seq = DOTween.Sequence();

        seq.Append(screenShakePivot.DOPunchPosition(punch, duration));

        seq.AppendCallback(() => { anim.enabled = true; });
    }

    public void AddToStack(Camera camera, int index = int.MaxValue)
    {
        // Clamps into 0..Count-1, so an empty stack inserts at 0.
        index = Mathf.Clamp(index, 0, Mathf.Max(mainCameraData.cameraStack.Count - 1, 0));

        // URP stacks take only Overlay cameras; an existing entry is removed first, so the camera
        // is never listed twice.
        camera.GetUniversalAdditionalCameraData().renderType = CameraRenderType.Overlay;

        if (mainCameraData.cameraStack.Contains(camera))
            mainCameraData.cameraStack.Remove(camera);

        mainCameraData.cameraStack.Insert(index, camera);
    }

    public void RemoveFromStack(Camera camera)
    {
        if (mainCameraData.cameraStack.Contains(camera))
        {
            mainCameraData.cameraStack.Remove(camera);
            // Turns the camera back into a standalone Base camera, reversing AddToStack; a camera
            // not in the stack is left unchanged.
            camera.GetUniversalAdditionalCameraData().renderType = CameraRenderType.Base;
        }
    }

    public int GetCameraStackIndex(Camera camera)
    {
        if (mainCameraData.cameraStack.Contains(camera))
        {
            return mainCameraData.cameraStack.IndexOf(camera);
        }

        Debug.LogError("Camera not found");
        return -1;
    }
}
