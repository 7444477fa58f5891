// Stand-in for Unity's TrailRenderer: draws a trail behind a moving object; here it holds its settings.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        // How long in seconds a point of the trail lasts.
        public float time { get; set; } = 5f;
    }
}
