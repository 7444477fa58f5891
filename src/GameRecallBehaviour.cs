/*
 * Exposes public methods that ask the game controller singleton to take a game recall, using a
 * screenshot name and delay that are either serialized or passed in.
 */
using UnityEngine;

public sealed class GameRecallBehaviour : MonoBehaviour
{
    [SerializeField] private string screenshotName;
    [SerializeField] private float delay;

    public void AddGameRecallCustomDelay(float delay)
    {
        Singleton<AbstractGameController>.Instance.TakeGameRecall(screenshotName, delay);
    }

    public void AddGameRecallCustomName(string name)
    {
        // Uses the supplied name together with the serialized delay.
        Singleton<AbstractGameController>.Instance.TakeGameRecall(name, delay);
    }

    public void AddGameRecall()
    {
        Singleton<AbstractGameController>.Instance.TakeGameRecall(screenshotName, delay);
    }
}
