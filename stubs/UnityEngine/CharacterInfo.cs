// Stand-in for Unity's UnityEngine.CharacterInfo: the metrics of one glyph of a font.
namespace UnityEngine
{
    public struct CharacterInfo
    {
        // The character this glyph draws, and the font size its metrics are for (0: the font's own size).
        public int index;
        public int size;

        public int advance { get; set; }

        public int glyphWidth { get; set; }

        public int glyphHeight { get; set; }
    }
}
