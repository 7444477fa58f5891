// Stand-in for Unity's SpriteRenderer: draws a sprite; here it holds its sprite, colour and settings.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        Vector2 drawSize;

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public SpriteMaskInteraction maskInteraction { get; set; }

        // The drawn size in local units: the sprite's own size until set.
        public Vector2 size
        {
            get { return drawSize == Vector2.zero && sprite != null ? (Vector2)sprite.bounds.size : drawSize; }
            set { drawSize = value; }
        }
    }
}
