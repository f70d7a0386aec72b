using Microsoft.Xna.Framework;

namespace Daybreak.Core.Graphics.Particles
{
    /// <summary>
    /// Particles that an entity carries through VisualParticles: updated with the scene and drawn
    /// after the entities, with the world-view-projection of their entity.
    /// </summary>
    public abstract class ParticleSystem : IDrawable
    {
        public Matrix WVPMatrix;

        public abstract void Initialize();
        public abstract void LoadGraphicsContent(bool loadAllContent);
        public abstract void Update(GameTime gameTime);
        public abstract void Draw(GameTime gameTime);
    }
}
