/*
 * Rotates through teleprompter messages, cross-fading one in every interval seconds. With zero or
 * one message, it shows that single message at full alpha if there is one and deactivates the
 * object. Otherwise Start shows the next message, subscribes to bonus transitions and starts a
 * JTimer that Update advances. Each time the timer finishes, the next message is shown and the
 * timer is restarted. The component is disabled when a bonus transition in ends and re-enabled
 * with a new message when a transition out starts.
 */
using System.Collections.Generic;
using Games.RTR2._Scripts;
using TMPro;
using UnityEngine;

public class RTR_TeleprompterMessage : MonoBehaviour
{
    /// <summary>
    /// {0} takes the formatted amount, which is shown after a smaller, raised dollar sign.
    /// </summary>
    private readonly string cashMessageFormat = "<voffset=.1em><size=70%>$</size></voffset>{0}";
    
    [SerializeField] private float interval = 15f;
    [SerializeField] private float fadeInDuration = 1f;

    [SerializeField] private List<AlphaGroupBase>   messages;
    [SerializeField] private List<TextMeshPro>      messageText;
    
    /// <summary>
    /// Because this starts at 0, the first message shown is index 1.
    /// </summary>
    private int currentMessageIndex = 0;
    private JTimer timer = new JTimer();

    private void Start()
    {
        if(messages.Count <= 1)
        {
            if(messages.Count == 1)
            {
                messages[0].Alpha = 1;
            }
            
            gameObject.SetActive(false);
            return;
        }
        
        RandomizeMessage();

        AbstractGameController gameController = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
        gameController.OnBonusTransitionInEnd       += GameController_OnBonusTransitionInEnd;
        gameController.OnBonusTransitionOutStartEvent  += GameController_OnBonusTransitionOutStartEvent;
        timer.OnFinish += Timer_OnFinish;
        timer.SetTimer(interval);
        timer.Start();
    }

    private void OnDestroy()
    {
        AbstractGameController gameController = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
        gameController.OnBonusTransitionInEnd       -= GameController_OnBonusTransitionInEnd;
        gameController.OnBonusTransitionOutStartEvent  -= GameController_OnBonusTransitionOutStartEvent;
    }

    public void SetMessage(int id, int value)
    {
        // id indexes messageText, which is a separate list from messages.
        messageText[id].text = string.Format(cashMessageFormat, MoneyFormatter.formatWithoutSpaceAndDollar(value, true));
    }

    private void HideAllMessages()
    {
        for(int i = 0; i < messages.Count; i++)
        {
            messages[i].Alpha = 0;
        }
    }

    private void RandomizeMessage()
    {
        StopAllCoroutines();
        HideAllMessages();
        // Despite the method name, this steps to the next index in order. With 3 messages the
        // sequence is 1, 2, 0, 1; from 2, Repeat(3, 3) gives 0.
        currentMessageIndex = Mathf.Clamp((int)Mathf.Repeat(currentMessageIndex + 1, messages.Count), 0, messages.Count - 1);
        
        messages[currentMessageIndex].CrossFadeAlpha(this, 1f, fadeInDuration, QuavoVia.Easing.EaseStyle.Linear);
    }

    private void Timer_OnFinish()
    {
        RandomizeMessage();
        
        // Re-arming after each finish shows one message per interval.
        timer.SetTimer(interval);
        timer.Start();
    }

    private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
    {
        // Disabling stops Update, so the timer is not advanced while the bonus runs.
        this.enabled = false;
    }
    private void GameController_OnBonusTransitionOutStartEvent(BonusBase bonus)
    {
        // The timer is not restarted here; a new message is shown at once and the countdown
        // continues from where it stopped.
        this.enabled = true;
        HideAllMessages();
        RandomizeMessage();
    }

    private void Update()
    {
        timer.Update(Time.deltaTime);
    }
}
