// Stand-in for Unity's UnityEngine.MonoBehaviour: a script component whose messages (Awake, Start, Update ...) the player loop calls.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void OnAwake()
        {
            PlayerLoopDriver.Register(this);
            PlayerLoopDriver.SendMessage(this, "Awake");
        }

        internal override void OnEnabling()
        {
            PlayerLoopDriver.SendMessage(this, "OnEnable");
        }

        internal override void OnDisabling()
        {
            PlayerLoopDriver.SendMessage(this, "OnDisable");
        }

        internal override void OnDestroying()
        {
            base.OnDestroying();
            StopAllCoroutines();
            CancelInvoke();
            if (awoken) PlayerLoopDriver.SendMessage(this, "OnDestroy");
            PlayerLoopDriver.Unregister(this);
        }

        internal override Component CloneFor(GameObject newOwner)
        {
            var copy = (MonoBehaviour)base.CloneFor(newOwner);
            copy.started = false;
            return copy;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoopDriver.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoopDriver.StopCoroutines(this, c => c.routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoopDriver.StopCoroutines(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            PlayerLoopDriver.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            PlayerLoopDriver.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoopDriver.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            PlayerLoopDriver.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoopDriver.CancelInvokes(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
