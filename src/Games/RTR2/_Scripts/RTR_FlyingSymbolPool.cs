/*
 * Builds poolSize inactive flying-symbol instances under this object at Start, then hands them out
 * and takes them back through a FIFO queue. GetFlyableSymbol activates a symbol and resets its
 * scale to half. ReturnFlyableSymbol queues it again and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_FlyingSymbolPool : MonoBehaviour
    {
        [SerializeField]
        GameObject flyingSymbolPrefab;
        [SerializeField]
        int  poolSize;
        Queue<RTR_FlyingSymbol> coinQ = new Queue<RTR_FlyingSymbol>();
        Vector3 initLocalScl = new Vector3(0.5f, 0.5f, 0.5f);

        void Start()
        {
            GeneratePool();
        }

        void GeneratePool()
        {
            for (int i = 0; i < poolSize; i++)
            {
                GameObject symbolObject = Instantiate(flyingSymbolPrefab, transform);
                symbolObject.transform.position = Vector3.zero;
                
                // The prefab must carry an RTR_FlyingSymbol component; otherwise a null is queued.
                coinQ.Enqueue(symbolObject.GetComponent<RTR_FlyingSymbol>());
                symbolObject.SetActive(false);
            }
        }

        public RTR_FlyingSymbol GetFlyableSymbol()
        {
            // Queue.Dequeue throws InvalidOperationException when the queue is empty, so poolSize
            // must cover the most symbols out of the pool at one time.
            RTR_FlyingSymbol flyingSymbol = coinQ.Dequeue();
            flyingSymbol.gameObject.SetActive(true);
            flyingSymbol.transform.localScale = initLocalScl;
            return flyingSymbol;
        }

        public void ReturnFlyableSymbol(RTR_FlyingSymbol coin)
        {
            coinQ.Enqueue(coin);
            coin.gameObject.SetActive(false);
        }
    }
}
