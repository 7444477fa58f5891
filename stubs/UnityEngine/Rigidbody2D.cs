// Stand-in for Unity's Rigidbody2D: a 2D physics body; it holds its place and the forces given it, and nothing simulates it.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public Vector2 velocity { get; set; }

        public float mass { get; set; } = 1f;

        // An impulse changes the velocity at once; a force is left to the simulation, which does not run.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
        }
    }
}
