/*
 * Behavior that, on each RenderMessage its entity receives, sets the ParticleTexture2DMap pipeline
 * parameter to its texture and logs the call.
 */
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Scene;

namespace Daybreak.Core.Scene.Pipeline
{
    public class ParticleTexture : PipelineBehavior
    {
        public Texture2D Texture;

        public ParticleTexture(Texture2D texture)
        {
            Texture = texture;
        }

        protected internal override void OnAddToEntity(Entity entity)
        {
            entity.ListenFor<RenderMessage>(OnRender);
        }

        private void OnRender(Entity owner, ref RenderMessage msg, int level)
        {
            // A static slot per parameter type, so the value holds whichever entity rendered last.
            Pipeline<ParticleTexture2DMap>.Parameter.Value = Texture;
            HtmlLog.LogCurrentMethod(owner);
        }
    }
}
