/*
 * Defines the engine's effect types, each built from the same compiled code. The ShaderEffect
 * subclasses get their semantic parameters filled before each draw. The plain Effect subclasses
 * expose write-only properties that look up their parameter by name on every set. Effects created
 * on the renderer's DefaultEffectPool share pooled parameters with one another. GuiEffect,
 * Gui3DEffect and SpriteRenderEffect pass a null pool, so their parameters stay their own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;

namespace Daybreak.Core.Resources
{
    /// <summary>
    /// The compiled code of the library's shaders. The shaders are art that this source does not
    /// hold: a blank placeholder.
    /// </summary>
    static class ShaderCode
    {
        /// <summary>
        /// Every effect constructor in this file passes this same array to the Effect base.
        /// </summary>
        internal static readonly byte[] Blank = new byte[0];
    }

    /// <summary>
    /// Base of the materials that share the pipeline's parameters; the renderer binds the pipeline
    /// through it.
    /// </summary>
    public class CommonEffect : ShaderEffect, ICustomMaterial
    {
        /// <summary>
        /// Built on the renderer's default pool, so parameters bound when this effect is set as
        /// RenderAdapter.CommonShader are shared with other effects on that pool.
        /// </summary>
        public CommonEffect(RenderAdapter renderer) : base(renderer.Device, renderer.DefaultEffectPool) { }
    }

    public class LightingTextureEffect : CommonEffect
    {
        public LightingTextureEffect(RenderAdapter renderer) : base(renderer) { }
    }

    public class SkyCubeTexturing : ShaderEffect, ICustomMaterial
    {
        public SkyCubeTexturing(RenderAdapter renderer) : base(renderer.Device, renderer.DefaultEffectPool) { }
    }

    public class DefaultMaterialEffect : ShaderEffect, ICustomMaterial
    {
        /// <summary>
        /// Unlike its siblings, it takes its pool from the caller, which need not be the renderer's
        /// default pool.
        /// </summary>
        public DefaultMaterialEffect(RenderAdapter renderer, EffectPool pool) : base(renderer.Device, pool) { }
    }

    public class AnisotropyTexturing : ShaderEffect, ICustomMaterial
    {
        public AnisotropyTexturing(Factory factory, RenderAdapter renderer) : base(renderer.Device, renderer.DefaultEffectPool) { }
    }

    public class EnvironmentMapping : ShaderEffect, ICustomMaterial
    {
        public EnvironmentMapping(RenderAdapter renderer) : base(renderer.Device, renderer.DefaultEffectPool) { }
    }

    public class DebugEffect : Effect
    {
        public DebugEffect(GraphicsDevice device, EffectPool pool) : base(device, ShaderCode.Blank, CompilerOptions.None, pool) { }
    }

    public class StaticParticleEffect : Effect
    {
        public StaticParticleEffect(GraphicsDevice device, EffectPool pool) : base(device, ShaderCode.Blank, CompilerOptions.None, pool) { }
    }

    public class GuiEffect : Effect
    {
        /// <summary>
        /// A null pool keeps every parameter private to this effect.
        /// </summary>
        public GuiEffect(GraphicsDevice device) : base(device, ShaderCode.Blank, CompilerOptions.None, null) { }
    }

    public class Gui3DEffect : Effect
    {
        public Gui3DEffect(GraphicsDevice device) : base(device, ShaderCode.Blank, CompilerOptions.None, null) { }

        /// <summary>
        /// Each setter looks up its parameter by the same name as the property, and a value set
        /// here stays on the effect until it is set again.
        /// </summary>
        public Vector4 AmbientLightColor { set { Parameters["AmbientLightColor"].SetValue(value); } }
        public Vector4 DiffuseLightColor { set { Parameters["DiffuseLightColor"].SetValue(value); } }
        public Vector3 LightDirection { set { Parameters["LightDirection"].SetValue(value); } }
    }

    public class SkyCubeMappingEffect : Effect
    {
        public SkyCubeMappingEffect(GraphicsDevice device, EffectPool pool) : base(device, ShaderCode.Blank, CompilerOptions.None, pool) { }

        public float BgIntensity { set { Parameters["BgIntensity"].SetValue(value); } }
        public TextureCube BgTexture { set { Parameters["BgTexture"].SetValue(value); } }
        public Matrix WorldViewIXf { set { Parameters["WorldViewIXf"].SetValue(value); } }
    }

    /// <summary>
    /// Draws SpriteRender's quads: techniques AlphaBlend, Additive and NoBlend.
    /// </summary>
    public class SpriteRenderEffect : Effect
    {
        public SpriteRenderEffect(GraphicsDevice device) : base(device, ShaderCode.Blank, CompilerOptions.None, null) { }

        public Matrix ViewProj { set { Parameters["ViewProj"].SetValue(value); } }
        /// <summary>
        /// The texture the quads sample, set before the chosen technique is drawn.
        /// </summary>
        public Texture2D DiffuseMap { set { Parameters["DiffuseMap"].SetValue(value); } }
    }

    /// <summary>
    /// A content manager of the engine's own, beside the game's, with the game's services.
    /// </summary>
    public class EmbeddedContentManager : ContentManager
    {
        /// <summary>
        /// Reads host.ContentManager when it is built, so the host's ContentManager must already be
        /// set; the game's service provider lets it find the same services as the game's manager.
        /// </summary>
        public EmbeddedContentManager(RenderHost host) : base(host.ContentManager.ServiceProvider) { }
    }
}
