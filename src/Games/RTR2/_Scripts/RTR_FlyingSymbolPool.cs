using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// Fixed-size pool built once at Start. It never grows.
    /// </summary>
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
                GameObject temp = Instantiate(flyingSymbolPrefab, transform);
                temp.transform.position = Vector3.zero;
                
                coinQ.Enqueue(temp.GetComponent<RTR_FlyingSymbol>());
                temp.SetActive(false);
            }
        }

        public RTR_FlyingSymbol GetFlyableSymbol()
        {
            // Queue.Dequeue throws when empty, so no more than poolSize symbols can be out at
            // once.
            RTR_FlyingSymbol temp = coinQ.Dequeue();
            temp.gameObject.SetActive(true);
            // Resets the scale on every take. Fly then applies its own start scale.
            temp.transform.localScale = initLocalScl;
            return temp;
        }

        public void ReturnFlyableSymbol(RTR_FlyingSymbol coin)
        {
            // Nothing stops a double return, which would put the same symbol in the queue twice.
            coinQ.Enqueue(coin);
            coin.gameObject.SetActive(false);
        }
    }
}
