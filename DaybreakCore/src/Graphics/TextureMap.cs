using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// A texture with the renderer that draws it.
    /// </summary>
    public class TextureMap
    {
        public Texture2D Texture;
        public RenderAdapter renderer;

        public TextureMap(Texture2D texture)
        {
            Texture = texture;
        }
    }
}
