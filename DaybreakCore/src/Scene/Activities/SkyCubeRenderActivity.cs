/*
 * Draws a cube-map sky as a full-screen quad. The constructor builds the sky effect, gives it the
 * texture and publishes the same texture as the DiffuseSkyCubeTexture pipeline parameter. Render
 * saves the device state, turns depth and blending off, draws with the camera's inverse view, then
 * restores the saved state.
 */
using Daybreak.Core.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;
using Daybreak.Core.Scene.Pipeline;

namespace Daybreak.Core.Scene.Activities
{
    public class SkyCubeRenderActivity : Activity
    {
        /// <summary>
        /// default sky color is dark bluish
        /// </summary>
        static readonly Color DefaultSkyColor = new Color(5, 5, 20, 0);

        SkyCubeMappingEffect cubeMapEffect;
        TextureCube cubeTexture;
        StateBlock state;

        public SkyCubeRenderActivity(RenderHost host, TextureCube texture)
            : base(host)
        {
            cubeTexture = texture;
            cubeMapEffect = new SkyCubeMappingEffect(host.Device, host.Renderer.DefaultEffectPool);
            state = new StateBlock(host.Device);

            Pipeline<DiffuseSkyCubeTexture>.Parameter.Value = cubeTexture;

            cubeMapEffect.BgIntensity = 1f;
            cubeMapEffect.BgTexture = cubeTexture;
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void Render(GameTime gameTime, RenderAdapter renderer)
        {
            // Captured before any change, so the Apply below puts back the settings that were
            // active before this activity ran.
            state.Capture();

            // With the depth test and depth writes off, the quad is drawn everywhere and leaves
            // the depth buffer as it was for the geometry drawn after it.
            renderer.Device.RenderState.DepthBufferEnable = false;
            renderer.Device.RenderState.DepthBufferWriteEnable = false;
            renderer.Device.RenderState.AlphaBlendEnable = false;

            // Only the inverse view is passed, so the sky follows camera rotation.
            cubeMapEffect.WorldViewIXf = renderer.DefaultCamera.InverseView;

            renderer.RenderFullScreenQuad(cubeMapEffect);

            state.Apply();
        }
    }
}
