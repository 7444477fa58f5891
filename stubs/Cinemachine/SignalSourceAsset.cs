// Stand-in for Cinemachine's SignalSourceAsset: an asset giving a signal over time (impulse and noise shapes).
using UnityEngine;

namespace Cinemachine
{
    public abstract class SignalSourceAsset : ScriptableObject
    {
    }
}
