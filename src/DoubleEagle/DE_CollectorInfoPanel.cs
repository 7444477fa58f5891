using UnityEngine;

namespace DoubleEagle
{
    public class DE_CollectorInfoPanel : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
        
        }
    }
}
