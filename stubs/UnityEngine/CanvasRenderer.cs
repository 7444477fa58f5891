// Stand-in for Unity's UnityEngine.CanvasRenderer: what a UI graphic hands to the canvas; holds its alpha and draws nothing.
namespace UnityEngine
{
    public sealed partial class CanvasRenderer : Component
    {
        internal float alpha = 1f;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }
    }
}
