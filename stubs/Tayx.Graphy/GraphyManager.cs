// Stand-in for Graphy's Tayx.Graphy.GraphyManager: the stats overlay; shows nothing, ToggleActive turns it on and off.
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        bool active = true;

        public void ToggleActive()
        {
            active = !active;
        }
    }
}
