using Daybreak.Core.Scene;

namespace Daybreak.Core.Graphics.Sprites
{
    /// <summary>
    /// Draws the sprites queued for a scene's draw order. The library queues none, so there is
    /// nothing to draw.
    /// </summary>
    public static class SpriteHelper
    {
        public static void DrawAllSprites(DrawOrder order)
        {
        }
    }
}
