// Stand-in for Unity's UnityEngine.Formats.Alembic.Importer.AlembicStreamPlayer: holds the time of the Alembic stream it would show.
namespace UnityEngine.Formats.Alembic.Importer
{
    public class AlembicStreamPlayer : MonoBehaviour
    {
        public float CurrentTime { get; set; }
    }
}
