/*
 * Tracks coroutines started on one host MonoBehaviour so they can be stopped one at a time, by an
 * optional string ID, or all together, without touching host coroutines started by other means.
 * Finished coroutines stay in the list until they are stopped or cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineHandler
{
    private MonoBehaviour host;
    private List<Coroutine> coroutineList = new List<Coroutine>();
    private Dictionary<string, Coroutine> coroutineDictionary = new Dictionary<string, Coroutine>();

    public CoroutineHandler(MonoBehaviour host)
    {
        this.host = host;
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = host.StartCoroutine(routine);
        coroutineList.Add(coroutine);
        return coroutine;
    }

    public Coroutine StartCoroutineWithID(IEnumerator routine, string ID)
    {
        Coroutine coroutine = StartCoroutine(routine);
        // A reused ID refers to the most recently started coroutine.
        coroutineDictionary[ID] = coroutine;
        return coroutine;
    }

    public void StopCoroutine(Coroutine coroutine)
    {
        // Only a tracked coroutine is stopped and removed; one that is untracked or already
        // removed is ignored.
        for (int i = 0; i < coroutineList.Count; i++)
        {
            Coroutine trackedCoroutine = coroutineList[i];
            
            if (trackedCoroutine == null)
                continue;
                
            if (coroutine == trackedCoroutine)
            {
                host.StopCoroutine(trackedCoroutine);
                coroutineList.RemoveAt(i);
                return;
            }
        }
    }
    
    public void StopCoroutineWithID(string ID)
    {
        if (!coroutineDictionary.TryGetValue(ID, out Coroutine coroutine))
            return;

        // The ID is dropped even when its coroutine was already stopped by reference, in which
        // case StopCoroutine finds nothing to stop.
        coroutineDictionary.Remove(ID);
        StopCoroutine(coroutine);
    }

    public void StopAndClearAllCoroutines()
    {
        for (int i = 0; i < coroutineList.Count; i++)
        {
            Coroutine coroutine = coroutineList[i];
            
            if (coroutine != null)
                host.StopCoroutine(coroutine);
        }
        coroutineDictionary.Clear();
        coroutineList.Clear();
    }

    public IEnumerator WaitForAllCoroutines()
    {
        // Waits on the tracked coroutines one after another; Count is read again on every pass, so
        // coroutines added during the wait are also waited on.
        for (int i = 0; i < coroutineList.Count; i++)
        {
            Coroutine trackedCoroutine = coroutineList[i];
            if (trackedCoroutine != null)
                yield return trackedCoroutine;
        }
    }
}
