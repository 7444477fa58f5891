// Stand-in for Unity's UnityEngine.Font: a font asset and its glyph table. The player ships no font assets and rasterizes nothing, so a font holds no glyphs.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public int fontSize { get; }

        public bool dynamic { get; }

        public float lineHeight { get; }

        public CharacterInfo[] characterInfo { get; } = new CharacterInfo[0];

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            return GetCharacterInfo(ch, out info, 0);
        }

        // The glyph of the character at the size (0: the font's own size); false when the font has none.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            foreach (CharacterInfo glyph in characterInfo)
            {
                if (glyph.index != ch || (size != 0 && glyph.size != 0 && glyph.size != size)) continue;
                info = glyph;
                return true;
            }
            info = default(CharacterInfo);
            return false;
        }

        // Rasterizing glyphs into the font texture is the renderer's work; there is no renderer here.
        public void RequestCharactersInTexture(string characters)
        {
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
        }
    }
}
