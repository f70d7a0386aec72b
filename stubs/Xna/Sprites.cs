// Stand-in for XNA's sprite batch and font (Microsoft.Xna.Framework.Graphics): sprites and text
// are recorded on the device (see GraphicsDevice.Drawn), and nothing is drawn.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteEffects { None }

    public sealed class SpriteFont
    {
        internal SpriteFont() { }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend); }
        /// <summary>
        /// The blend mode is ignored, and Draw works without Begin here, whereas XNA throws.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { GraphicsDevice.Drawn.Add(texture); }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { GraphicsDevice.Drawn.Add(texture); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { GraphicsDevice.Drawn.Add(text); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { GraphicsDevice.Drawn.Add(text); }
        public void End() { }
    }
}
