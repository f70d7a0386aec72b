/*
 * xUnit tests that run Game1 through a subclass that calls a hook after every Update and counts
 * frames. The hook drives each run: it resets the device, sends keys or closes the window, and so
 * ends Run. Once Run returns, the tests check the effect parameters, the device's draw record, the
 * window colour and title, and whether content was disposed. Further tests cover a missing content
 * folder and FpsCounter's per-second counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TestShader;
using Xunit;

namespace Tests
{
    public class TestShaderTests
    {
        /// <summary>
        /// Game1 as Program runs it, with a hook after each Update.
        /// </summary>
        class WatchedGame : Game1
        {
            /// <summary>
            /// Update invokes this directly, so it must be set before Run; a null hook throws on
            /// the first frame.
            /// </summary>
            public Action<WatchedGame> AfterUpdate;
            public int Frames;
            public readonly Stopwatch Clock = Stopwatch.StartNew();

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                // Frames is counted before the hook runs, so the first call already sees 1.
                Frames++;
                AfterUpdate(this);
            }

            public void ResetDevice()
            {
                UnloadGraphicsContent(false);
                LoadGraphicsContent(false);
            }

            public void Key(string handler)
            {
                // Invokes the named non-public Control handler on the game's Window with an Escape
                // key, which stands in for a real key press.
                typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Window, new object[] { new KeyEventArgs(Keys.Escape) });
            }
        }

        [Fact]
        public void DrawsTheFireShaderAndShowsTheFrameRateUntilTheWindowCloses()
        {
            using (WatchedGame game = new WatchedGame())
            {
                Texture2D opacity = null;
                game.AfterUpdate = g =>
                {
                    // At the second frame the opacity texture is captured and the device is reset,
                    // so the later Assert.Same shows the reset kept that texture instance.
                    if (g.Frames == 2)
                    {
                        opacity = g._model.Meshes[0].MeshParts[0].Effect.Parameters["fire_opacity_Tex"].GetValueTexture2D();
                        g.ResetDevice();
                    }
                    // Wall-clock limit: the window closes after about 1.2 seconds, which makes Run
                    // return.
                    if (g.Clock.ElapsedMilliseconds > 1200) g.Window.Close();
                };
                game.Run();

                Effect effect = game._model.Meshes[0].MeshParts[0].Effect;
                Assert.Equal("TransformTexture", effect.CurrentTechnique.Name);
                Matrix lookAt = Matrix.CreateLookAt(new Vector3(0, 2, 200), Vector3.Zero, Vector3.Up);
                // Aspect ratio 800/600, with near and far planes at 1 and 1000.
                Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 800f / 600f, 1, 1000);
                Assert.Equal(lookAt * projection, effect.Parameters["WorldViewProj"].GetValueMatrix());
                // The expected time is summed once per frame, not computed as Frames * 0.013f,
                // because the exact float comparison needs the same rounding as repeated addition;
                // after 3 frames it is 0.013f + 0.013f + 0.013f.
                float time = 0;
                for (int i = 0; i < game.Frames; i++)
                    time += 0.013f;
                Assert.Equal(time, effect.Parameters["time_0_X"].GetValueSingle());
                // A device reset keeps the textures.
                Assert.Same(opacity, effect.Parameters["fire_opacity_Tex"].GetValueTexture2D());
                Assert.NotNull(opacity);
                Assert.Equal(new object[] { 2 }, ((IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice.Drawn);
                Assert.Equal(System.Drawing.Color.FromArgb(100, 149, 237), game.Window.BackColor);

                Match title = Regex.Match(game.Window.Title, @"^FPS: (\d+)$");
                // The title has to parse as "FPS: n" with n above 1; the title is passed as the
                // failure message.
                Assert.True(title.Success && int.Parse(title.Groups[1].Value) > 1, game.Window.Title);
                // Leaving unloads the content.
                Assert.True(effect.IsDisposed);
            }
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            using (WatchedGame game = new WatchedGame())
            {
                // Escape goes down at frame 3, and the test expects exactly one more Update before
                // Run returns.
                game.AfterUpdate = g => { if (g.Frames == 3) g.Key("OnKeyDown"); };
                try
                {
                    game.Run();
                }
                finally
                {
                    // Sent in finally so the key is released even when Run throws.
                    game.Key("OnKeyUp");
                }
                Assert.Equal(4, game.Frames);
                Assert.True(game._model.Meshes[0].MeshParts[0].Effect.IsDisposed);
            }
        }

        [Fact]
        public void AMissingContentFileEndsInTheLoadersException()
        {
            // An empty, unique temporary folder becomes the working directory, so the content
            // loader finds none of its files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                using (Game1 game = new Game1())
                {
                    ContentLoadException error = Assert.Throws<ContentLoadException>(() => game.Run());
                    Assert.Contains("\"PLOSCOST\"", error.Message);
                }
            }
            finally
            {
                // The old directory is restored before the folder is deleted.
                Environment.CurrentDirectory = before;
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void FpsCounterCountsUpdatesPerSecondWithMinAndMax()
        {
            FpsCounter counter = new FpsCounter(new Game());
            counter.Initialize();
            // Before any Update the text already reads "FPS: 1".
            Assert.Equal("FPS: 1", counter.ToString());
            for (int i = 0; i < 5; i++)
                counter.Update(null);
            // Sleeping past one second makes the next Update close the window, so the five earlier
            // updates give Fps 5.
            Thread.Sleep(1050);
            counter.Update(null);
            Assert.Equal(5, counter.Fps);

            Thread.Sleep(1050);
            // This second window holds one update, so Fps drops to 1; Min and Max keep the
            // extremes 1 and 5.
            counter.Update(null);
            Assert.Equal(1, counter.Fps);
            Assert.Equal(1, counter.Min);
            Assert.Equal(5, counter.Max);
        }
    }
}
