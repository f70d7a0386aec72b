using Microsoft.Xna.Framework;
using Daybreak.Core.Graphics;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// Whether an activity renders before the scene's entities or after them.
    /// </summary>
    public enum DrawOrder
    {
        PreScene,
        PostScene
    }
}

namespace Daybreak.Core.Scene.Activities
{
    /// <summary>
    /// Work that a scene does each frame besides its entities, such as drawing a sky.
    /// </summary>
    public abstract class Activity
    {
        protected readonly RenderHost Host;
        public DrawOrder DrawOrder = DrawOrder.PreScene;

        protected Activity(RenderHost host)
        {
            Host = host;
        }

        public abstract void Update(GameTime gameTime);
        public abstract void Render(GameTime gameTime, RenderAdapter renderer);

        public virtual void LoadGraphicsContent(bool loadAllContent)
        {
        }

        public virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
        }
    }

    /// <summary>
    /// The sun of the lens flare, which the scenes light from.
    /// </summary>
    public static class LensFlareActivity
    {
        public static readonly Vector3 DefaultSunPos = new Vector3(-500, 500, -1000);
    }
}
