/*
 * Operator touch test panel. While active it holds the OPERATOR_TOUCH hardware context, expands
 * its content, hides the side menu, and moves a crosshair to each pointer down, drag and up
 * position. A MEDIALAB IO event toggles between the expanded and shrunk layouts. Closing exits the
 * context, restores the side menu and hides the crosshair.
 */
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchTestPanel : OperatorPanel, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    private bool expanded;

    [SerializeField]
    private Transform crosshair;

    [Header("Animators")]
    [SerializeField]
    private OperatorSideMenu sideMenu;
    [SerializeField]
    private Animator contentAnim;

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(TouchTestPanel));

    private void Awake()
    {
        // The callback is registered in Awake and removed only in OnDestroy, so events also arrive
        // while the panel is inactive; OnIOEvent therefore checks IsActive.
        Cabinet.ioEvents.registerCallback(OnIOEvent);
    }

    private void OnDestroy()
    {
        Cabinet.ioEvents.unregisterCallback(OnIOEvent);
    }

    public override void Activate()
    {
        base.Activate();
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.OPERATOR_TOUCH);

        Expand();
    }

    public override void Disable()
    {
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.OPERATOR_TOUCH);
        Shrink();
        crosshair.gameObject.SetActive(false);

        base.Disable();
    }

    private void Expand()
    {
        sideMenu.Hide();

        // The animator is optional; when it is absent or inactive, only the side menu and the flag
        // change.
        if (contentAnim != null && contentAnim.isActiveAndEnabled)
            contentAnim.SetBool("Expand", true);

        expanded = true;
    }

    private void Shrink()
    {
        sideMenu.Show();

        if (contentAnim != null && contentAnim.isActiveAndEnabled)
            contentAnim.SetBool("Expand", false);

        expanded = false;
    }

    private void OnIOEvent(IOEvent obj)
    {
        if (IsActive && obj.EventType == IOEventType.MEDIALAB)
        {
            if (expanded)
                Shrink();
            else
                Expand();
        }
    }

    private void AdjustCrosshairPos(PointerEventData eventData)
    {
        logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "Touch test Crosshair position", eventData.position);

        crosshair.gameObject.SetActive(true);
        // Uses the pointer's screen position directly as the crosshair's position, with z set to
        // zero.
        crosshair.position = new Vector3(eventData.position.x, eventData.position.y, 0);
    }

    public void OnDrag(PointerEventData eventData)
    {
        AdjustCrosshairPos(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        AdjustCrosshairPos(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        AdjustCrosshairPos(eventData);
    }
}
