using UnityEngine;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// One layer the drill passes through: its depth, drilling time, heat and effects are set in
    /// the scene, and the drill state controller gives it its prize and break flag each bonus.
    /// An oil pocket shows its gusher while drilled and hides it again on reset.
    /// </summary>
    public class RTR_DrillBabyDrill_Object : MonoBehaviour
    {
        public enum DrillObjectType
        {
            SOIL,
            ROCK,
            OIL
        }

        public DrillObjectType type;

        /// <summary>
        /// Local depth of the object under the drill's starting point.
        /// </summary>
        public float targetY;
        public float duration = 2f;
        public float maxHeat = 0.5f;
        public float stopDelay;
        /// <summary>
        /// Index of the soil effect played while drilling soil.
        /// </summary>
        public int stage;
        public float vfxIntensity = 1f;

        [HideInInspector] public int prize;
        [HideInInspector] public bool willBreakDrill;

        [SerializeField] private GameObject drillingVisual;
        [SerializeField] private GameObject drilledVisual;

        public void StartDrillingInteraction()
        {
            SetVisuals(true, false);
        }

        public void EndDrillingInteraction()
        {
            SetVisuals(false, true);
        }

        public void ResetObject()
        {
            SetVisuals(false, false);
        }

        private void SetVisuals(bool drilling, bool drilled)
        {
            if (drillingVisual != null)
            {
                drillingVisual.SetActive(drilling);
            }
            if (drilledVisual != null)
            {
                drilledVisual.SetActive(drilled);
            }
        }
    }
}
