/*
 * Copies chosen axes of another transform's position, rotation and scale onto this one every
 * frame, in the editor too. Position and rotation are each read and written in local or world
 * space, and position can be carried between two cameras through screen space. A flag picks Update
 * or LateUpdate to run Calculate, which overwrites only the enabled axes and adds masked offsets.
 */
using UnityEngine;


// NOTE: This class can be used to associate the PSR(position,scale and rotation) properties from a given 
// transform onto this one and beyound! 
// 
// The flexibility this class provide allows the consumer to set the PSR references as local oR globals oR to assect
// the 0 to 3 axis of the vector, making the integration possibility very appealing
//
// IMPORTANT: Use the Editor mode for fine tuning the transformation
[ExecuteInEditMode]
public class PSRRelation : MonoBehaviour
{
    public enum ESpaceCoordinate
    {
        Local = 0, Global = 1,
    }

    /// <summary>
    /// When true, Calculate runs in LateUpdate, after every Update has moved the source this frame.
    /// </summary>
    [SerializeField]
    private bool m_ExecuteInLateUpdate;

    [Header("From")]
    [SerializeField]
    private Transform m_FromTransform;


    [Header("Position")]
    [SerializeField]
    private ESpaceCoordinate m_FromPosition = ESpaceCoordinate.Global;
    [SerializeField]
    private bool m_PositionX;
    [SerializeField]
    private bool m_PositionY;
    [SerializeField]
    private bool m_PositionZ;
    /// <summary>
    /// Masked by the enabled axes and added only when the position is written in world space.
    /// </summary>
    [SerializeField]
    private Vector3 m_PositionOffset = Vector3.zero;
    [SerializeField]
    private ESpaceCoordinate m_ToPosition = ESpaceCoordinate.Global;
    /// <summary>
    /// Treats the read position as a world point seen by fromCamera and re-projects it through
    /// toCamera; needs both cameras set.
    /// </summary>
    [SerializeField]
    private bool useScreenPosition;
    [SerializeField]
    private bool ignoreZPosition;
    [SerializeField]
    private Camera fromCamera;
    [SerializeField]
    private Camera toCamera;


    [Header("Rotation")]
    [SerializeField]
    private ESpaceCoordinate m_FromRotation = ESpaceCoordinate.Global;
    [SerializeField]
    private bool m_RotationX;
    [SerializeField]
    private bool m_RotationY;
    [SerializeField]
    private bool m_RotationZ;
    [SerializeField]
    private Vector3 m_RotationOffset = Vector3.zero;
    [SerializeField]
    private ESpaceCoordinate m_ToRotation = ESpaceCoordinate.Global;


    [Header("Scale")]
    [SerializeField]
    private bool m_ScaleX;
    [SerializeField]
    private bool m_ScaleY;
    [SerializeField]
    private bool m_ScaleZ;
    [SerializeField]
    private Vector3 m_ScaleOffset = Vector3.zero;

    // Update is called once per frame
    void Update()
    {
        if (!m_ExecuteInLateUpdate) Calculate();
    }

    private void LateUpdate()
    {
        if (m_ExecuteInLateUpdate) Calculate();
    }

    private void Calculate()
    {
        // Without a source nothing is written, so this transform keeps its last values.
        if (m_FromTransform == null)
        {
            return;
        }

        Vector3 fromLocalPosition = m_FromPosition == ESpaceCoordinate.Local ? m_FromTransform.localPosition : m_FromTransform.position;
        Vector3 fromLocalEuler = m_FromRotation == ESpaceCoordinate.Local ? m_FromTransform.localEulerAngles : m_FromTransform.eulerAngles;
        Vector3 fromLocalScale = m_FromTransform.localScale;

        fromLocalPosition = ConvertPosition(fromLocalPosition);

        // Starting from this transform's own value leaves disabled axes unchanged.
        Vector3 toLocalPosition = m_ToPosition == ESpaceCoordinate.Local ? transform.localPosition : transform.position;
        if (m_PositionX) toLocalPosition.x = fromLocalPosition.x;
        if (m_PositionY) toLocalPosition.y = fromLocalPosition.y;
        if (m_PositionZ) toLocalPosition.z = fromLocalPosition.z;
        if (m_ToPosition == ESpaceCoordinate.Local)
        {
            transform.localPosition = toLocalPosition;
        }
        else
        {
            // The offset is masked per axis: offset (1,2,3) with only X and Z enabled adds
            // (1,0,3). The local branch above writes no offset.
            transform.position = toLocalPosition + Vector3.Scale(m_PositionOffset, new Vector3(m_PositionX ? 1f : 0f, m_PositionY ? 1f : 0f, m_PositionZ ? 1f : 0f));
        }


        Vector3 toLocalEuler = m_ToRotation == ESpaceCoordinate.Local ? transform.localEulerAngles : transform.eulerAngles;
        if (m_RotationX) toLocalEuler.x = fromLocalEuler.x;
        if (m_RotationY) toLocalEuler.y = fromLocalEuler.y;
        if (m_RotationZ) toLocalEuler.z = fromLocalEuler.z;
        if (m_ToRotation == ESpaceCoordinate.Local)
        {
            transform.localEulerAngles = toLocalEuler;
        }
        else
        {
            // Same masking as position; the offset is added only when writing world rotation.
            transform.eulerAngles = toLocalEuler + Vector3.Scale(m_RotationOffset, new Vector3(m_RotationX ? 1f : 0f, m_RotationY ? 1f : 0f, m_RotationZ ? 1f : 0f));
        }


        Vector3 toLocalScale = transform.localScale;
        if (m_ScaleX) toLocalScale.x = fromLocalScale.x;
        if (m_ScaleY) toLocalScale.y = fromLocalScale.y;
        if (m_ScaleZ) toLocalScale.z = fromLocalScale.z;
        // The offset lands on a value freshly copied from the source each frame, and disabled axes
        // get zero, so it never accumulates.
        transform.localScale = toLocalScale + Vector3.Scale(m_ScaleOffset, new Vector3(m_ScaleX ? 1f : 0f, m_ScaleY ? 1f : 0f, m_ScaleZ ? 1f : 0f));
    }

    private Vector3 ConvertPosition(Vector3 position)
    {
        // Returns the position unchanged unless screen conversion is on and both cameras exist.
        if (!useScreenPosition || fromCamera == null || toCamera == null) return position;

        Vector3 screenPos = fromCamera.WorldToScreenPoint(position);

        // The z of screenPos, the point's depth in front of fromCamera, becomes its distance in
        // front of toCamera.
        Vector3 conv = toCamera.ScreenToWorldPoint(screenPos);

        if (ignoreZPosition) conv.z = 0f;

        return conv;
    }

    /// <summary>
    /// Lets code supply the cameras at runtime; conversion uses them from the next Calculate.
    /// </summary>
    public void SetCamerasReference(Camera from, Camera to)
    {
        fromCamera = from;
        toCamera = to;
    }
}
