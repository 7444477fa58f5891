/*
 * Base for components that register with the singleton SensitiveInfoManager in Start and
 * unregister on destroy; subclasses implement Hide and Show.
 */
using UnityEngine;

public abstract class AbstractSensitiveInfoBehaviour : MonoBehaviour
{
    protected SensitiveInfoManager manager;

    protected virtual void Start()
    {
        manager = Singleton<SensitiveInfoManager>.Instance;
        manager.RegisterBehaviour(this);
    }

    private void OnDestroy()
    {
        manager.UnregisterBehaviour(this);
    }

    public abstract void Hide();
    public abstract void Show();
}
