/*
 * Holds a string with its font, screen position and colour, and draws it into a SpriteBatch the
 * caller has already begun. The fields are public and read at each draw, so changes show on the
 * next draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Graphics.Gui
{
    public class TextElement
    {
        public string Text;
        public SpriteFont SpriteFont;
        public Vector2 Position;
        public Color Color;
        public TextElement(string text, SpriteFont spriteFont, Vector2 position, Color color)
        {
            this.Text = text;
            this.SpriteFont = spriteFont;
            this.Position = position;
            this.Color = color;
        }

        public void DrawSelf(SpriteBatch batch)
        {
            batch.DrawString(this.SpriteFont, this.Text, this.Position, this.Color);
        }

        public void DrawSelf(SpriteBatch batch, float scale)
        {
            // Scales about the top-left corner (origin Vector2.Zero) with no rotation; layer depth
            // 1 only matters when the batch sorts by depth.
            batch.DrawString(this.SpriteFont, this.Text, this.Position, this.Color, 0, Vector2.Zero, scale, SpriteEffects.None, 1f);
        }
    }
}
