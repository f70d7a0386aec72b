/*
 * Drives a RenderHost on the stub device to check bloom. One frame with bloom on a scene layer and
 * on a post-scene layer must record the expected texts and quads in order, and must end with the
 * back buffer bound. A second EnableBloom must keep the first mixer, and a full unload and reload
 * must dispose that mixer's targets and make new ones.
 */
using Daybreak.Core.Graphics;
using Daybreak.Core.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    public class BloomTests
    {
        [Fact]
        public void BloomRunsAfterTheSceneAndInPlaceOfPlainCompositingAndAfterThePostScene()
        {
            RenderHost host = Devices.Host();
            SceneGraph scene = host.CreateSceneLayer("scene", 0);
            scene.AddText(null, "scene", Vector2.Zero, Color.White);
            scene.EnableBloom(host.Renderer);
            SceneGraph post = host.OutputMerger.CreatePostSceneLayer("post");
            post.AddText(null, "post", Vector2.Zero, Color.White);
            post.EnableBloom(host.Renderer);

            host.LoadGraphicsContent(true);
            // Drawn is emptied by each clear of the back buffer, so the expected list holds only
            // what follows the last such clear; each 2 is the primitive count of one quad drawn as
            // two triangles.
            host.Draw(Devices.Frame(0.02));

            // Each bloom draws four full-screen quads: bright parts, two blurs, and the sum.
            Assert.Equal(new object[] { "scene", 2, 2, 2, 2, 2, 2, 2, 2, "post", 2, 2, 2, 2 }, host.Device.Drawn);
            // The last bloom must leave the back buffer, not one of its own targets, bound on the
            // device.
            Assert.Null(host.Device.GetRenderTarget(0));
        }

        [Fact]
        public void EnablingTwiceKeepsTheFirstMixerAndAFullReloadRemakesItsTargets()
        {
            RenderHost host = Devices.Host();
            SceneGraph scene = host.CreateSceneLayer("scene", 0);
            scene.EnableBloom(host.Renderer);
            PostMixer first = scene.mixer;
            scene.EnableBloom(host.Renderer);
            Assert.Same(first, scene.mixer);

            host.LoadGraphicsContent(true);
            PostBloomatic bloom = (PostBloomatic)first;
            RenderTarget2D target = bloom.brightTarget;
            Assert.Equal(400, target.Width);
            // Unloading must dispose all three targets the bloom made, and the reload must replace
            // them rather than keep the disposed ones.
            host.UnloadGraphicsContent(true);
            Assert.True(target.IsDisposed && bloom.blurTarget.IsDisposed && bloom.backBufferCopy.IsDisposed);
            host.LoadGraphicsContent(true);
            Assert.NotSame(target, bloom.brightTarget);
            Assert.False(bloom.brightTarget.IsDisposed);
        }
    }
}
