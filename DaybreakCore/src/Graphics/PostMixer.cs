using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Resources;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// Post-processing of a drawn image: a scene's surface, or the back buffer when the surface is
    /// null. With resolveToSurface the result goes back into the surface through the render target
    /// that is set; otherwise it goes onto the back buffer.
    /// </summary>
    public abstract class PostMixer
    {
        public abstract void Draw(GameTime gameTime, Texture2D surface, bool resolveToSurface);
        public abstract void LoadGraphicsContent(bool loadAllContent);
        public abstract void UnloadGraphicsContent(bool unloadAllContent);
    }

    /// <summary>
    /// Bloom: adds to the image a blurred copy of its bright parts. The bright parts and their blur
    /// are drawn at half size into two render targets made on load and released on unload.
    /// </summary>
    public class PostBloomatic : PostMixer
    {
        readonly RenderAdapter renderer;
        Effect bloomEffect;
        internal Texture2D backBufferCopy;
        internal RenderTarget2D brightTarget, blurTarget;

        public PostBloomatic(RenderAdapter renderer)
        {
            this.renderer = renderer;
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            GraphicsDevice device = renderer.Device;
            if (loadAllContent)
                bloomEffect = new Effect(device, ShaderCode.Blank, CompilerOptions.None, null);

            PresentationParameters pp = device.PresentationParameters;
            backBufferCopy = OutputMerger.CreateRTT(device);
            brightTarget = new RenderTarget2D(device, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, 1, pp.BackBufferFormat);
            blurTarget = new RenderTarget2D(device, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, 1, pp.BackBufferFormat);
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            Resource.Dispose(backBufferCopy);
            Resource.Dispose(brightTarget);
            Resource.Dispose(blurTarget);
            if (unloadAllContent)
                Resource.Dispose(bloomEffect);
        }

        public override void Draw(GameTime gameTime, Texture2D surface, bool resolveToSurface)
        {
            GraphicsDevice device = renderer.Device;
            RenderTarget2D output = resolveToSurface ? (RenderTarget2D)device.GetRenderTarget(0) : null;
            if (surface == null)
            {
                device.ResolveBackBuffer(backBufferCopy);
                surface = backBufferCopy;
            }

            DrawPass("BloomExtract", surface, brightTarget);
            DrawPass("BlurHorizontal", brightTarget.GetTexture(), blurTarget);
            DrawPass("BlurVertical", blurTarget.GetTexture(), brightTarget);

            device.SetRenderTarget(0, output);
            bloomEffect.Parameters["BloomTexture"].SetValue(brightTarget.GetTexture());
            DrawQuad("BloomCombine", surface);
            if (resolveToSurface)
                device.ResolveRenderTarget(0);
        }

        void DrawPass(string technique, Texture2D source, RenderTarget2D target)
        {
            renderer.Device.SetRenderTarget(0, target);
            DrawQuad(technique, source);
            renderer.Device.ResolveRenderTarget(0);
        }

        void DrawQuad(string technique, Texture2D source)
        {
            bloomEffect.CurrentTechnique = bloomEffect.Techniques[technique];
            bloomEffect.Parameters["SourceTexture"].SetValue(source);
            renderer.RenderFullScreenQuad(bloomEffect);
        }
    }
}
