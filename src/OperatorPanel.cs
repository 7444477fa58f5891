using com.telbeno.common.log;
using UnityEngine;
using System;

/// <summary>
/// Base for every operator-menu screen. Overrides of Activate and Disable call the base to toggle
/// the GameObject.
/// </summary>
public class OperatorPanel : MonoBehaviour
{
    public Action<bool> exitAction;
    protected readonly ILog logger = LoggerFactory.getLogger(typeof(OperatorPanel));
    /// <summary>
    /// activeSelf ignores parents, so a panel under an inactive parent still reports active.
    /// </summary>
    public bool IsActive { get { return gameObject.activeSelf; } }

    /// <summary>
    /// Activates the GameObject.
    /// </summary>
    public virtual void Activate()
    {
        // The log is written only on a real state change. SetActive always runs.
        if (!IsActive)
        {
            logger.DEBUG(LogCategory.OPERATORMENU, "Operator panel ENABLED " + this.gameObject.name);
        }
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Activates the GameObject without disabling the panel below.
    /// Used for temporary Overlays that do not require disabling the panel and cleaning it
    /// </summary>
    public void ActivateOverlay()
    {
        if (!IsActive)
        {
            logger.DEBUG(LogCategory.OPERATORMENU, "Operator panel ENABLED " + this.gameObject.name);
        }
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivates the GameObject and it Cleans all states reverting any changes caused by any clicks so that player
    /// does not experience sth weird when returning that was persisted from before.
    /// </summary>
    public virtual void Disable()
    {
        if (IsActive)
        {
            logger.DEBUG(LogCategory.OPERATORMENU, "Operator panel DISABLED " + this.gameObject.name);
        }
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// By default nothing blocks leaving the operator menu. Panels override this to block it.
    /// </summary>
    public virtual bool checkRunningOperationThatBlocksOperatorMenuExit()
    {
        return false;
    }

    public virtual void handleExitFromOperatorMenu()
    {

    }
}
