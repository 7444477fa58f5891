/*
 * Shows one child at a time from a reshuffled list and reports the shown child and the full list
 * through onActivate.
 */
using System;
using UnityEngine;
using SlotsGame.SharedResources;

public class ActivateRandomChild : MonoBehaviour
{

    public GameObject[] childs;
    private         int nextChild;
    public          Event_Generic onActivate;
    private         Action OnAnimationFinishedCallback;

    public void SetChildActive()
    {
        SetChildActive(new Data_Generic());
    }

    public void SetChildActive(Data_Generic data)
    {
        int length = childs.Length;
        // Once the index runs past the end, it restarts at zero and the order is reshuffled.
        if (nextChild >= length)
        {
            nextChild = 0;

            childs.Shuffle();
        }

        GameObject randomObj = childs[nextChild];
        for (int i = 0; i < length; i++)
        {
            childs[i].SetActive(childs[i] == randomObj);
        }
        // About two calls in three move on to the next child; otherwise the same child is shown
        // again.
        nextChild = (UnityEngine.Random.value > .333f) ? nextChild + 1 : nextChild;

        data.gameObject = randomObj;
        data.gameObject_Array = childs;
        onActivate.Invoke(data);
    }

    public void SetChildActive(Action onAnimationFinished)
    {
        SetChildActive();
        // Stored after activation, so listeners of onActivate still see the previous callback.
        OnAnimationFinishedCallback = onAnimationFinished;
    }

    public void OnAnimationFinished()
    {
        OnAnimationFinishedCallback?.Invoke();
    }
}
