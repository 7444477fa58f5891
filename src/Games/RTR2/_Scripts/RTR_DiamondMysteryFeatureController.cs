/*
 * Plays a short miner-cart arrival: cartWithMiner is shown at a tenth of its size, grown by
 * DOTween to full size over animDuration (2 s), and then hidden again.
 */
using DG.Tweening;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_DiamondMysteryFeatureController : MonoBehaviour
    {
        [SerializeField] Transform emptyCart;
        [SerializeField] Transform cartWithMiner;

        Vector3 initScale = new Vector3(0.1f, 0.1f, 0.1f);
        float animDuration = 2;
        public void ShowMinerComingAnim()
        {
            cartWithMiner.gameObject.SetActive(true);

            cartWithMiner.localScale = initScale;

            cartWithMiner.DOScale(1, animDuration).OnComplete(() =>
            {
                cartWithMiner.gameObject.SetActive(false);
            });
        }
    }
}
