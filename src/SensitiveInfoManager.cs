/*
 * Keeps one list of sensitive-info behaviours and shows or hides all of them according to the
 * private-mode flag held in the cabinet game model. Behaviours add and remove themselves through
 * RegisterBehaviour and UnregisterBehaviour. The stored flag is applied after each load-screen
 * fade ends and one frame after Start, and TogglePrivateMode flips and stores the flag before
 * applying it.
 */
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;

public sealed class SensitiveInfoManager : Singleton<SensitiveInfoManager>
{
    private enum ESensitiveGroup 
    {
        DEFAULT
    }
    /// <summary>
    /// All behaviours go into the DEFAULT entry, which the first registration creates.
    /// </summary>
    private Dictionary<ESensitiveGroup, List<AbstractSensitiveInfoBehaviour>> sensitiveInfoBehavioursDictionary = new Dictionary<ESensitiveGroup, List<AbstractSensitiveInfoBehaviour>>();

    protected override bool destroyNewInstances {
        get {
            return true;
        }
    }
    protected override bool dontDestroyOnLoad {
        get {
            return true;
        }
    }

    private bool isPrivateMode {
        get {
            return Cabinet.gameModel.privateMode.Value;
        }
        set {
            Cabinet.gameModel.privateMode.Value = value;
        }
    }

    protected override void Awake ()
    {
        base.Awake();
        SceneLoader.OnLoadScreenFadeEndEvent += OnGameReadyToInitialize;
    }

    IEnumerator Start ()
    {
        // Applies the stored mode one frame after Start, so behaviours registered during that
        // frame are included.
        yield return null;
        OnGameReadyToInitialize();
    }

    protected override void OnDestroy ()
    {
        SceneLoader.OnLoadScreenFadeEndEvent -= OnGameReadyToInitialize;
        base.OnDestroy();
    }

    private void OnGameReadyToInitialize ()
    {
        SetPrivateMode(isPrivateMode);
    }

    /// <summary>
    /// The same item may be added more than once; UnregisterBehaviour removes one occurrence per
    /// call.
    /// </summary>
    public void RegisterBehaviour (AbstractSensitiveInfoBehaviour item)
    {
        if (!sensitiveInfoBehavioursDictionary.ContainsKey(ESensitiveGroup.DEFAULT))
        {
            sensitiveInfoBehavioursDictionary.Add(ESensitiveGroup.DEFAULT, new List<AbstractSensitiveInfoBehaviour>() { item });
        }
        else
        {
            sensitiveInfoBehavioursDictionary[ESensitiveGroup.DEFAULT].Add(item);
        }

    }

    public void UnregisterBehaviour (AbstractSensitiveInfoBehaviour item)
    {
        if (sensitiveInfoBehavioursDictionary.ContainsKey(ESensitiveGroup.DEFAULT))
        {
            sensitiveInfoBehavioursDictionary[ESensitiveGroup.DEFAULT].Remove(item);
        }
    }

    public void TogglePrivateMode ()
    {
        isPrivateMode = !isPrivateMode;
        SetPrivateMode(isPrivateMode);
    }

    /// <summary>
    /// Only changes what is shown: it does not write the game model flag, and behaviours registered
    /// later keep their state until the next call. With privateMode true, every registered
    /// behaviour is hidden.
    /// </summary>
    public void SetPrivateMode (bool privateMode)
    {
        if (sensitiveInfoBehavioursDictionary.ContainsKey(ESensitiveGroup.DEFAULT))
        {
            List<AbstractSensitiveInfoBehaviour> sensitiveInfoBehaviours = sensitiveInfoBehavioursDictionary[ESensitiveGroup.DEFAULT];
            
            for (int i = 0; i < sensitiveInfoBehaviours.Count; i++)
            {
                if (privateMode)
                {
                    sensitiveInfoBehaviours[i].Hide();
                }
                else
                {
                    sensitiveInfoBehaviours [i].Show();
                }
            }
        }
    }
}
