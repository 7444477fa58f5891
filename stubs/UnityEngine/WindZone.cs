// Stand-in for Unity's WindZone: wind for trees and particles; it holds its strength.
namespace UnityEngine
{
    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
