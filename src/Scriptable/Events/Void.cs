namespace Scriptable.Events
{
    /// <summary>
    /// The payload of events that carry none; every value is the same.
    /// </summary>
    [System.Serializable]
    public struct Void
    {
    }
}
