// Stand-in for Unity's UnityEngine.CanvasGroup: the alpha and input switches of a UI subtree; holds its values.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
