/*
 * Shakes a plain Unity camera by skewing its projection matrix, and eases a view offset toward a
 * target. Start takes the camera from GameCameraBase and caches its projection matrix as the rest
 * state. Each Update lerps an offset matrix toward a translation built from offset and applies it
 * in front of the transform's world-to-local matrix as the view matrix. Shake runs a coroutine
 * that sets random off-axis projection terms each frame, then restores the cached projection.
 * FocusOn and ResetFocus tween offset with DOTween.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class CameraShake : Singleton<CameraShake>
{
    public Camera itsCamera;


    [Range(0.01f, 1f)]
    public float shakingStrength = 0.25f;
    public bool isShaking = false;

    /// <summary>
    /// Captured once in Start. Every finished shake writes this back, so projection changes made
    /// elsewhere after Start are replaced.
    /// </summary>
    private Matrix4x4 defaultCameraMatrix;

    public Vector3 offset = new Vector3(0, 1, 0);

    public float animationLength = 0;
    public AnimationCurve strengthOverAnimation;

    private float currentAnimationEllapsedTime = 0;
    [SerializeField]
    private float currentAnimationEllapsedTimeNormalized = 0;

    Matrix4x4 easedOffsetMatrix;
    Coroutine shakeRoutine;

    private float currentXDeviation;
    private float currentYDeviation;
    private float randomNoiseValue;
    private float currentShakingCurveEvaluation;

    //just a constant value to set the deviation to correct value
    private const float constantNoiseFactor = 0.001f;
    private void Start()
    {
        if (GameCameraBase.Instance != null)
        {
            itsCamera = GameCameraBase.Instance.Camera;
            defaultCameraMatrix = itsCamera.projectionMatrix;

            easedOffsetMatrix = Matrix4x4.TRS(new Vector3(-offset.x, -offset.y, offset.z), Quaternion.identity, new Vector3(1.000f, 1.000f, -1.000f));
        }
    }
    private void Update()
    {
        if (itsCamera == null) return;

        // Scale (1,1,-1) gives the z flip of camera space, which looks down -z. The (-x,-y,z)
        // translation then acts like moving the camera by offset along its own axes: x right, y
        // up, z forward. For example, offset (0,1,0) shifts the scene down as if the camera rose 1
        // unit.
        Matrix4x4 target = Matrix4x4.TRS(new Vector3(-offset.x, -offset.y, offset.z), Quaternion.identity, new Vector3(1.000f, 1.000f, -1.000f));
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                // An exponential ease: at 60 fps each frame closes about 10% of the gap (6/60 =
                // 0.1). Below 6 fps t exceeds 1, and Lerp clamps it, so the matrix snaps to the
                // target.
                easedOffsetMatrix[i, j] = Mathf.Lerp(easedOffsetMatrix[i, j], target[i, j], Time.deltaTime * 6f);
            }
        }

        itsCamera.worldToCameraMatrix = easedOffsetMatrix * itsCamera.transform.worldToLocalMatrix;
    }


    public void Shake(float strength = 0.255f, float length = 0.2f, bool ignorePrevious = false)
    {
        if (itsCamera == null){ return; }

        // A running shake blocks new ones unless ignorePrevious is set. In that case the old
        // coroutine is stopped and a new one starts with the new values.
        if (isShaking && !ignorePrevious) { return; }

        shakingStrength = strength;
        animationLength = length;
        
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
        }
        shakeRoutine = StartCoroutine(ShakeProjectionMatrix());
    }
    public void FocusOn(Vector3 point, Vector3 offset, float duration = 1.0f) 
    {
        if (itsCamera == null) { return; }

        DOTween.To(() => this.offset, x => this.offset = x, offset, duration);
    }
    public void ResetFocus(float duration = 1.0f)
    {
        if (itsCamera == null) { return; }

        DOTween.To(() => offset, x => offset = x, Vector3.zero, duration);
    }
    private IEnumerator ShakeProjectionMatrix()
    {
        this.currentAnimationEllapsedTime = 0f;
        currentAnimationEllapsedTimeNormalized = 0f;
        randomNoiseValue = 0;

        // A length of 0 ends after one frame, because elapsed/0 gives infinity when deltaTime is
        // positive.
        while (currentAnimationEllapsedTimeNormalized < 1)
        {
            isShaking = true;
            currentAnimationEllapsedTime += Time.deltaTime;

            currentAnimationEllapsedTimeNormalized = (currentAnimationEllapsedTime / animationLength);

            currentShakingCurveEvaluation = strengthOverAnimation.Evaluate((currentAnimationEllapsedTimeNormalized));

            // Each axis independently picks -strength or +strength, then multiplies it by the
            // curve and 0.001. For example, strength 0.25 with curve value 1 gives ±0.00025 per
            // axis.
            randomNoiseValue = (Random.value > 0.5f) ? -1 : 1;

            randomNoiseValue *= shakingStrength;

            currentXDeviation = constantNoiseFactor * currentShakingCurveEvaluation * randomNoiseValue;

            randomNoiseValue = (Random.value > 0.5f) ? -1 : 1;

            randomNoiseValue *= shakingStrength;

            currentYDeviation = constantNoiseFactor * currentShakingCurveEvaluation * randomNoiseValue;

            OffsetProjectionMatrix(currentXDeviation, currentYDeviation);

            yield return null;
        }

        currentAnimationEllapsedTimeNormalized = 0f;

        itsCamera.projectionMatrix = defaultCameraMatrix;

        isShaking = false;
    }
    private void OffsetProjectionMatrix(float x, float y)
    {
        if (itsCamera == null)
        {
            return;
        }

        // Near-plane size from the vertical FOV, which assumes a perspective camera. With near 0.3
        // and FOV 60 the height is about 0.346, so y = 0.00025 sets [1,2] to about 0.00144,
        // shifting the image off-center.
        float frustumHeight = 2.0f * itsCamera.nearClipPlane * Mathf.Tan(itsCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float frustumWidth = frustumHeight * itsCamera.aspect;

        Matrix4x4 projection = itsCamera.projectionMatrix;
        projection[0, 2] = (2.0f * x) / frustumWidth;
        projection[1, 2] = (2.0f * y) / frustumHeight;
        itsCamera.projectionMatrix = projection;
    }
}
