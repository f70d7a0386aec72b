using System;
using Microsoft.Xna.Framework;
using Daybreak.Core.Scene;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// Decides whether a scene layer draws again this frame; the default says yes every frame.
    /// </summary>
    public class SceneDrawController
    {
        public static readonly SceneDrawController DefaultControllerInstance = new SceneDrawController();

        public virtual bool NeedsToBeRedrawn(SceneGraph scene, GameTime gameTime)
        {
            return true;
        }
    }

    /// <summary>
    /// Never redraws, so the layer keeps the surface it drew while it had none.
    /// </summary>
    public class FrozenSceneDrawController : SceneDrawController
    {
        public static readonly FrozenSceneDrawController Instance = new FrozenSceneDrawController();

        public override bool NeedsToBeRedrawn(SceneGraph scene, GameTime gameTime)
        {
            return false;
        }
    }

    /// <summary>
    /// Redraws once 1/fps of a second has passed since the last redraw, counted in the scene's
    /// ElapsedTime.
    /// </summary>
    public class FixedFpsSceneDrawController : SceneDrawController
    {
        readonly TimeSpan interval;

        public FixedFpsSceneDrawController(int fps)
        {
            interval = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / fps);
        }

        public override bool NeedsToBeRedrawn(SceneGraph scene, GameTime gameTime)
        {
            scene.ElapsedTime += gameTime.ElapsedGameTime;
            if (scene.ElapsedTime < interval)
                return false;
            scene.ElapsedTime = TimeSpan.Zero;
            return true;
        }
    }
}
