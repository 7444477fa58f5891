using UnityEngine;

[System.Serializable]
public class CameraShakeMatrix
{
    public enum EMatrixType
    {
        Projection,
        Transformation
    }

    public EMatrixType targetMatrix;
    public AnimationCurve strengthOverAnimation;

    private Camera itsCamera;

    private float animationLength;

    public float currentAnimationEllapsedTimeNormalized { get; private set; }
    private float currentAnimationEllapsedTime;

    private float shakingStrength;

    public float globalStrength = 1.0f;

    private float currentShakingCurveEvaluation;
    public bool isShaking { get; private set; }

    //just a constant value to set the deviation to correct value
    private const float constantNoiseFactor = 0.001f;


    //Cache matrix to avoid ANY global offset coming from other scripts/effects
    //we cache the matrix each update frame if is not shaking
    private Matrix4x4 cachedWorldToCameraMatrix;
    private Matrix4x4 cachedProjectionMatrix;

    public bool ignoreFinalReset { get; set; }

    public Matrix4x4 UpdateShake()
    {
        //Update per frame when calling this function, see shatter script on how we 
        //use this script using Update Loop.
        if (currentAnimationEllapsedTimeNormalized < 1 && isShaking)
        {
            // Matrices are cached before they are offset, so RestoreMatrix can undo exactly this
            // frame's change.
            cachedWorldToCameraMatrix = itsCamera.worldToCameraMatrix;
            cachedProjectionMatrix = itsCamera.projectionMatrix;

            currentAnimationEllapsedTime += Time.deltaTime;

            currentAnimationEllapsedTimeNormalized = (currentAnimationEllapsedTime / animationLength);

            currentShakingCurveEvaluation = strengthOverAnimation.Evaluate((currentAnimationEllapsedTimeNormalized));

            //Calculate the noise

            Vector2 noise = QuavoVia.Noiser.NoiseGeneretor.GetHardNoise(Vector2.one * shakingStrength, constantNoiseFactor) * globalStrength;

            noise *= currentShakingCurveEvaluation;

            // The final frame applies no offset. StopShake resets the matrix instead.
            if (currentAnimationEllapsedTimeNormalized >= 1)
            {
                StopShake();
                // Identity is returned whenever nothing was applied this call.
                return Matrix4x4.identity;
            }
            else 
            {
                return OffsetCameraMatrix(noise.x, noise.y);
            }
        }
        
        return Matrix4x4.identity;
    }
    public void Shake(Camera camera, float strength = 0.255f, float length = 0.2f, bool ignorePrevious = false)
    {
        // The camera is replaced even when the call is then ignored because a shake is already
        // running.
        if ((itsCamera = camera) == null) { return; }

        if (isShaking && !ignorePrevious) { return; }

        shakingStrength = strength;
        animationLength = length;

        currentAnimationEllapsedTime = 0f;
        currentAnimationEllapsedTimeNormalized = 0f;

        isShaking = true;
    }
    public void StopShake()
    {
        currentAnimationEllapsedTimeNormalized = 0f;
        isShaking = false;

        // With ignoreFinalReset set, the matrices are left for the caller to restore through
        // RestoreMatrix.
        if (ignoreFinalReset) { return; }

        if (targetMatrix == EMatrixType.Transformation)
        {
            // Resetting makes the matrix follow the camera transform and settings again.
            itsCamera.ResetWorldToCameraMatrix();
        }
        else
        {
            itsCamera.ResetProjectionMatrix();
        }
    }
    public void RestoreMatrix() 
    {
        // An assigned matrix stays until reset, so without ignoreFinalReset the camera follows its
        // transform and settings again and the next cache sees it move; with it, the cache is put back.
        if (targetMatrix == EMatrixType.Transformation)
        {
            if (ignoreFinalReset) itsCamera.worldToCameraMatrix = cachedWorldToCameraMatrix;
            else itsCamera.ResetWorldToCameraMatrix();
        }
        else
        {
            if (ignoreFinalReset) itsCamera.projectionMatrix = cachedProjectionMatrix;
            else itsCamera.ResetProjectionMatrix();
        }
    }
    public Matrix4x4 OffsetCameraMatrix(float x, float y)
    {
        if (targetMatrix == EMatrixType.Projection)
        {
            float frustumHeight = 2.0f * itsCamera.nearClipPlane * Mathf.Tan(itsCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float frustumWidth = frustumHeight * itsCamera.aspect;

            Matrix4x4 projection = itsCamera.projectionMatrix;
            projection[0, 2] = (2.0f * x) / frustumWidth;
            projection[1, 2] = (2.0f * y) / frustumHeight;
            itsCamera.projectionMatrix = projection;

            // The view matrix is returned even though only the projection was changed.
            return itsCamera.worldToCameraMatrix;
        }
        else
        {
            // Dividing by constantNoiseFactor cancels its 0.001 scale, so this translation is 1000
            // times the size of the projection offset. It is applied to world points before the
            // view matrix.
            itsCamera.worldToCameraMatrix *= Matrix4x4.Translate(new Vector3(x / constantNoiseFactor, y / constantNoiseFactor));

            return itsCamera.worldToCameraMatrix;
        }
    }
}
