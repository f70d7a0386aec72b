using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;

namespace Daybreak.Core.Scene.Pipeline
{
    /// <summary>
    /// Places its entity: on render, the message gets the entity's world matrix and, with the
    /// camera, its world-view-projection.
    /// </summary>
    public class Transform : PipelineBehavior
    {
        public Vector3 Position;

        public Transform(Vector3 position)
        {
            Position = position;
        }

        protected internal override void OnAddToEntity(Entity entity)
        {
            entity.ListenFor<RenderMessage>(OnRender);
        }

        private void OnRender(Entity owner, ref RenderMessage msg, int level)
        {
            msg.WorldMatrix = Matrix.CreateTranslation(Position);
            msg.WorldViewProjection = msg.WorldMatrix * msg.Camera.ViewProjection;
        }
    }

    /// <summary>
    /// A light's kind, colour and direction.
    /// </summary>
    public class Light : PipelineBehavior
    {
        public enum Type { Directional }

        public Type LightType;
        public Vector4 Color;
        public Vector3 Direction;

        public Light(Type lightType, Vector4 color, Vector3 direction)
        {
            LightType = lightType;
            Color = color;
            Direction = direction;
        }
    }

    /// <summary>
    /// On render, the pipeline's current material draws the geometry.
    /// </summary>
    public class VisualGeometry : PipelineBehavior
    {
        public Geometry Geometry;

        public VisualGeometry(Geometry geometry)
        {
            Geometry = geometry;
        }

        protected internal override void OnAddToEntity(Entity entity)
        {
            entity.ListenFor<RenderMessage>(OnRender);
        }

        private void OnRender(Entity owner, ref RenderMessage msg, int level)
        {
            Pipeline<CurrentMaterial>.Parameter.Draw(Geometry, owner, ref msg);
        }
    }

    /// <summary>
    /// On render, publishes its texture as the pipeline's diffuse map.
    /// </summary>
    public class DiffuseTexture : PipelineBehavior
    {
        public Texture2D Texture;

        public DiffuseTexture(Texture2D texture)
        {
            Texture = texture;
        }

        protected internal override void OnAddToEntity(Entity entity)
        {
            entity.ListenFor<RenderMessage>(OnRender);
        }

        private void OnRender(Entity owner, ref RenderMessage msg, int level)
        {
            Pipeline<DiffuseTexture2DMap>.Parameter.Value = Texture;
        }
    }
}
