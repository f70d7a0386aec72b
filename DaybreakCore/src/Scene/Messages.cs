using Microsoft.Xna.Framework;
using Daybreak.Core.Graphics;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// Sent to a scene's root entity when the scene draws. The behaviours write the world matrix
    /// and world-view-projection into it for the ones after them.
    /// </summary>
    public struct RenderMessage : IMessage
    {
        public SceneGraph Scene;
        public BaseCamera Camera;
        public RenderAdapter Renderer;
        public Matrix WorldMatrix;
        public Matrix WorldViewProjection;

        public RenderMessage(SceneGraph scene, BaseCamera camera, RenderAdapter renderer)
        {
            Scene = scene;
            Camera = camera;
            Renderer = renderer;
            WorldMatrix = Matrix.Identity;
            WorldViewProjection = camera.ViewProjection;
        }

        public bool IsGlobal { get { return false; } }

        public void Notify(Entity entity, int level)
        {
            entity.Dispatch(entity, ref this, level);
        }
    }

    /// <summary>
    /// Sent to a scene's root entity when the scene updates.
    /// </summary>
    public struct UpdateMessage : IMessage
    {
        public SceneGraph Scene;
        public GameTime Time;

        public UpdateMessage(SceneGraph scene, GameTime time)
        {
            Scene = scene;
            Time = time;
        }

        public bool IsGlobal { get { return false; } }

        public void Notify(Entity entity, int level)
        {
            entity.Dispatch(entity, ref this, level);
        }
    }

    public struct UpdateBoundsMessage : IMessage
    {
        public bool IsGlobal { get { return false; } }

        public void Notify(Entity entity, int level)
        {
            entity.Dispatch(entity, ref this, level);
        }
    }
}
