/*
 * Holds the drawing objects for one device, all made in the constructor: a sprite batch, a 1x1
 * white texture for GUI fills, and a vertex declaration for a static quad. Render states are saved
 * as StateBlocks on a stack, so each PushRenderStates must be matched by one PopRenderStates in
 * reverse order. Setting CommonShader rebinds the pipeline parameters to the new shader, and
 * setting null unbinds them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Resources;
using Daybreak.Core.Scene;
using Daybreak.Core.Scene.Pipeline;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// Draws for the engine on one device: textures, full-screen quads and GUI quads, with a stack
    /// of saved render states, the default camera and the effect pool that the shaders share.
    /// </summary>
    public class RenderAdapter
    {
        /// <summary>
        /// Positions span -1..1 in X and Y. Texture coordinates run from (0,0) at the top-left
        /// corner, position (-1,1), to (1,1) at the bottom-right corner, position (1,-1), so v
        /// grows downward.
        /// </summary>
        static readonly VertexPositionColorTexture[] Quad = new VertexPositionColorTexture[]
        {
            new VertexPositionColorTexture { Position = new Vector3(-1, 1, 0), Color = Color.White, TextureCoordinate = new Vector2(0, 0) },
            new VertexPositionColorTexture { Position = new Vector3(1, 1, 0), Color = Color.White, TextureCoordinate = new Vector2(1, 0) },
            new VertexPositionColorTexture { Position = new Vector3(1, -1, 0), Color = Color.White, TextureCoordinate = new Vector2(1, 1) },
            new VertexPositionColorTexture { Position = new Vector3(-1, -1, 0), Color = Color.White, TextureCoordinate = new Vector2(0, 1) }
        };
        /// <summary>
        /// Two triangles, 0-1-2 and 0-2-3, that share the diagonal from corner 0 to corner 2 and
        /// cover the quad.
        /// </summary>
        static readonly short[] QuadIndices = new short[] { 0, 1, 2, 0, 2, 3 };

        readonly Stack<StateBlock> savedStates = new Stack<StateBlock>();
        readonly SpriteBatch spriteBatch;
        readonly VertexDeclaration quadDeclaration;
        /// <summary>
        /// White texel tinted by the colour given to the sprite batch, so a GUI quad comes out
        /// exactly that colour.
        /// </summary>
        readonly Texture2D white;
        CommonEffect commonShader;

        public RenderAdapter(GraphicsDevice device)
        {
            Device = device;
            DefaultEffectPool = new EffectPool();
            Profiler = new RenderProfiler();
            PresentationParameters pp = device.PresentationParameters;
            // The cast forces float division; for an 800x600 back buffer the aspect is 1.333,
            // where integer division would give 1.
            DefaultCamera = new BaseCamera((float)pp.BackBufferWidth / pp.BackBufferHeight);
            spriteBatch = new SpriteBatch(device);
            quadDeclaration = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
            white = new Texture2D(device, 1, 1, 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
            // The single texel must be white before the texture is drawn, or tinting would not
            // give the requested colour.
            white.SetData(new Color[] { Color.White });
        }

        public GraphicsDevice Device;
        public EffectPool DefaultEffectPool;
        public BaseCamera DefaultCamera;
        public RenderProfiler Profiler;

        /// <summary>
        /// Setting it binds each pipeline attribute to the shader's parameter of the attribute's
        /// name, which lives in the shared effect pool.
        /// </summary>
        public CommonEffect CommonShader
        {
            get { return commonShader; }
            set
            {
                commonShader = value;
                // Each Bind looks up the shader parameter by the attribute class name, for example
                // ViewProjectionMatrix, so the shader must use exactly those names.
                Bind<ViewProjectionMatrix>();
                Bind<ProjectionMatrix>();
                Bind<ViewMatrix>();
                Bind<LightPositionVector3>();
                Bind<LightDirectionVector3>();
                Bind<AmbientLightColorVector4>();
                Bind<DiffuseTexture2DMap>();
                Bind<ParticleTexture2DMap>();
                Bind<DiffuseSkyCubeTexture>();
            }
        }

        void Bind<T>() where T : PipelineAttribute, new()
        {
            // With no common shader, null is bound, which detaches the pipeline attribute from any
            // parameter.
            Pipeline<T>.Parameter.Bind(commonShader == null ? null : commonShader.Parameters[typeof(T).Name]);
        }

        public void PushRenderStates()
        {
            StateBlock block = new StateBlock(Device);
            // Capture records the device states as they are now, so a later Pop restores the
            // states from the moment of this push.
            block.Capture();
            savedStates.Push(block);
        }

        public void PopRenderStates()
        {
            // Stack.Pop throws on an empty stack, so a pop without a matching push fails here. The
            // block is disposed once it has been applied.
            StateBlock block = savedStates.Pop();
            block.Apply();
            block.Dispose();
        }

        public void RenderTexture(Texture2D texture, Vector2 position, SpriteBlendMode blendMode)
        {
            // Begin and End on every call make each texture its own batch, drawn before the method
            // returns.
            spriteBatch.Begin(blendMode);
            spriteBatch.Draw(texture, position, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a quad over the whole target, once for each pass of the effect's technique.
        /// </summary>
        public void RenderFullScreenQuad(Effect effect)
        {
            // The quad's vertex declaration must be set before the draw, because the device reads
            // vertices through the declaration that is current.
            Device.VertexDeclaration = quadDeclaration;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Four vertices and six indices give two triangles.
                Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Quad, 0, 4, QuadIndices, 0, 2);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// A rectangle in screen pixels, filled with the colour and blended by its alpha.
        /// </summary>
        public void RenderGuiQuad(Rectangle rectangle, Color color)
        {
            // With AlphaBlend, the colour's alpha sets how much shows through; Control.ColorAlpha
            // with 0.5 gives A = 127.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            spriteBatch.Draw(white, rectangle, color);
            spriteBatch.End();
        }

        public class RenderProfiler
        {
            /// <summary>
            /// RenderHost.Draw resets this count to zero at the start of each frame.
            /// </summary>
            public int RenderedTextElementsCount;
        }
    }
}
