/*
 * On each visual reset from the drill controller, it randomly hides or shows the underground
 * decoration renderers. Each shown one gets a random sprite, a scale from 0.7 to 0.9 and a tilt
 * within ±30°. It subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_DrillBabyDrill_UndergroundObjectController : MonoBehaviour
    {
        [SerializeField] RTR_DrillVisualController controller;

        [SerializeField] Sprite[] sprites;
        [SerializeField] SpriteRenderer[] renderers;

        private void Start()
        {
            controller.OnResetVisuals += RandomizeUndergroundObjects;
        }

        private void OnDestroy()
        {
            controller.OnResetVisuals -= RandomizeUndergroundObjects;
        }

        private void RandomizeUndergroundObjects()
        {
            bool isFirstVisible = false;
            int consecutiveInvisibleCount = 0;

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];

                // The integer Random.Range gives 0 to 99, so <= 50 hides on 51 of 100 values. The
                // run check caps hidden renderers at three in a row, forcing the fourth to show.
                if (Random.Range(0, 100) <= 50 && consecutiveInvisibleCount <= 2)
                {
                    renderer.enabled = false;
                    consecutiveInvisibleCount++;
                    continue;
                }
                else
                {
                    // If the first renderer is shown, the second is hidden whenever its roll would
                    // have shown it, and that hide does not add to the run count.
                    if (i == 0)
                        isFirstVisible = true;
                    else if (i == 1 && isFirstVisible)
                    {
                        renderer.enabled = false;
                        continue;
                    }

                    renderer.sprite = sprites[Random.Range(0, sprites.Length)];
                    renderer.transform.localScale = Vector3.one * Random.Range(0.7f, 0.9f);
                    renderer.transform.rotation = Quaternion.Euler(0, 0, Random.Range(-30f, 30f));
                    renderer.enabled = true;
                    consecutiveInvisibleCount = 0;
                }
            }
        }
    }
}
