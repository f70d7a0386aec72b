/*
 * Defines pipeline attributes that carry a texture or object reference for an effect. The two
 * texture attribute types store a 2D or cube texture; assigning Value forwards it to Handler
 * whenever one is attached, except when the new value is the same instance as the non-null current
 * one. ApplyToParameter writes the stored texture into the given EffectParameter. The empty
 * subclasses add no behaviour and differ only by type. ObjectAttribute's subclasses write nothing
 * to parameters and just hold the active material or entity.
 */
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;
using Microsoft.Xna.Framework;

namespace Daybreak.Core.Scene.Pipeline
{
    public class Texture2DAttribute : PipelineAttribute
    {
        private Texture2D texture;
        public Texture2D Value
        {
            get { return texture; }
            set
            {
                // A null current texture always takes the update path, so even assigning null over
                // null still calls Handler.SetValue.
                if (texture == null)
                    texture = value;
                else if (object.ReferenceEquals(texture, value))
                    return; // don't need to update

                texture = value;
                // update if we have a valid handler
                if (Handler != null)
                    Handler.SetValue(texture);
            }
        }

        protected override void ApplyToParameter(EffectParameter param)
        {
            param.SetValue(texture);
        }
    }

    public class DiffuseTexture2DMap : Texture2DAttribute { }
    public class ParticleTexture2DMap : Texture2DAttribute { }

    public class TextureCubeAttribute : PipelineAttribute
    {
        private TextureCube texture;
        public TextureCube Value
        {
            get { return texture; }
            set
            {
                if (texture == null)
                    texture = value;
                else if (object.ReferenceEquals(texture, value))
                    return; // don't need to update

                texture = value;
                // update if we have a valid handler
                if (Handler != null)
                    Handler.SetValue(texture);
            }
        }

        protected override void ApplyToParameter(EffectParameter param)
        {
            param.SetValue(texture);
        }
    }

    public class DiffuseSkyCubeTexture : TextureCubeAttribute { }

    public class ObjectAttribute : PipelineAttribute
    {
        protected override void ApplyToParameter(EffectParameter param) { }
    }

    public class CurrentMaterial : ObjectAttribute
    {
        public ICustomMaterial Material;

        public void Draw(Geometry geometry, Entity owner, ref RenderMessage msg)
        {
            // With no material set, drawing is skipped without any error.
            if (Material == null)
                return;

            Material.Draw(geometry, owner, ref msg);
        }
    }

    public class CurrentEntity : ObjectAttribute
    {
        public Vector3 Position;
        public Entity Entity;
    }
}
