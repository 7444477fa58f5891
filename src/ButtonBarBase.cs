/*
 * Base for on-screen button bars. Subclasses fill the shared buttons list, and this base sets the
 * Disabled and Interactable flags of every button in it. Start subscribes to the autoplay terminal
 * so that every listed button becomes non-interactable while autoplay is active. OnDestroy removes
 * that handler.
 */
using System.Collections.Generic;
using UnityEngine;
using com.telbeno.common.log;
using com.telbeno.cabinet;

public abstract class ButtonBarBase : MonoBehaviour
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(ButtonBarBase));

    /// <summary>
    /// Filled by subclasses, usually in Awake; entries may be null, and both loops skip them.
    /// </summary>
    protected List<GenericButton> buttons = new List<GenericButton>();

    protected virtual void Start()
    {
        if (AutoplayTerminal.Instance != null)
        {
            AutoplayTerminal.Instance.OnActiveChanged += SetUserIteraction;
        }
    }

    protected virtual void OnDestroy()
    {
        if (AutoplayTerminal.Instance != null)
        {
            AutoplayTerminal.Instance.OnActiveChanged -= SetUserIteraction;
        }
    }

    public virtual void SetButtonsEnabled(bool value)
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            var button = buttons[i];
            if (button == null) { continue; }

            button.Disabled = !value;
        }
    }

    protected virtual void SetButtonsIteractable(bool value)
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            var button = buttons[i];
            if (button)
            {
                button.Interactable = value;
            }
        }
    }

    /// <summary>
    /// Inverted: an active autoplay terminal (true) makes the buttons non-interactable.
    /// </summary>
    void SetUserIteraction(bool value)
    {
        SetButtonsIteractable(!value);
    }
}
