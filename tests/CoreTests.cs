/*
 * Checks the core library piece by piece: a 16-bit flag field, seeded fractal noise, the UDP
 * factory, an embedded bitmap, the resource lifecycle against graphics device events, batched
 * sprite drawing and text elements. Graphics tests get a device from Devices.Create and assert on
 * its Drawn list, which they compare against primitive counts or drawn strings rather than pixels.
 * Two nested subclasses, CountingResource and WatchedSpriteRender, expose protected engine members
 * to the assertions.
 */
using System;
using System.IO;
using Daybreak.Core;
using Daybreak.Core.Graphics;
using Daybreak.Core.Graphics.Gui;
using Daybreak.Core.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        [Fact]
        public void BitFieldReadsSetsAndWritesFlagsLittleEndian()
        {
            // 0x08 sets bit 3 of the first byte and 0x02 sets bit 1 of the second, which is index
            // 8 + 1 = 9, so bits count upward from the low bit of the first byte.
            BitField16 field = new BitField16(new byte[] { 0x08, 0x02 });
            for (int i = 0; i < 16; i++)
                Assert.Equal(i == 3 || i == 9, field.Get(i));

            // Clearing index 3 leaves the first byte at 0x00, and index 15 is the high bit of the
            // second byte, turning 0x02 into 0x82.
            field.Set(3, false);
            field.Set(15, true);
            Assert.Equal(new byte[] { 0x00, 0x82 }, field.ToArray());

            MemoryStream stream = new MemoryStream();
            field.WriteTo(stream);
            // Rewinding lets the stream constructor read the two bytes just written rather than
            // starting at the end.
            stream.Position = 0;
            Assert.True(new BitField16(stream).Get(15));

            // Valid indices run from 0 to 15.
            Assert.Throws<ArgumentOutOfRangeException>(() => field.Set(16, true));
            Assert.Throws<ArgumentOutOfRangeException>(() => field.Get(-1));
        }

        [Fact]
        public void FractalsRepeatForASeedAndStayInTheirRanges()
        {
            // fractal and same share every argument and must agree exactly; other changes only the
            // second argument and must give a different value on at least one of the twenty
            // points.
            Fractal fractal = new Fractal(3, 7, 0.5f, 2f), same = new Fractal(3, 7, 0.5f, 2f), other = new Fractal(3, 8, 0.5f, 2f);
            // Each variant is wrapped as a lambda so all nine pass the same checks; their order
            // matters, because k below 6 selects the tighter range.
            Func<Fractal, float[], float>[] kinds =
            {
                (f, p) => f.fBm(p, 4.5f), (f, p) => f.Turbulence(p, 4.5f), (f, p) => f.Multifractal(p, 4.5f, 0.7f),
                (f, p) => f.Heterofractal(p, 4.5f, 0f), (f, p) => f.HybridMultifractal(p, 4.5f, 0.7f, 1f),
                (f, p) => f.RidgedMultifractal(p, 4.5f, 0.7f, 1f), (f, p) => f.fBmTest(p, 4.5f, 0f),
                (f, p) => f.fBmTest2(p, 4.5f, 1f, 0f), (f, p) => f.fBmTest3(p, 4.5f, 1f, 0f)
            };
            for (int k = 0; k < kinds.Length; k++)
            {
                Func<Fractal, float[], float> kind = kinds[k];
                // The first six clamp to +-0.99999; the test variants fold into -1..1 and add less
                // than a third to it.
                bool differs = false;
                for (int i = 0; i < 20; i++)
                {
                    // For i = 0 the point is (0.1, -2.3, 5.2).
                    float[] point = { i * 0.37f + 0.1f, i * 0.61f - 2.3f, i * 0.13f + 5.2f };
                    float value = kind(fractal, point);
                    Assert.Equal(value, kind(same, point));
                    // differs accumulates over all twenty points, so one differing value is enough
                    // for the assertion after the loop.
                    differs |= value != kind(other, point);
                    if (k < 6)
                        Assert.InRange(value, -0.99999f, 0.99999f);
                    else
                        Assert.InRange(value, -1.34f, 1.34f);
                }
                Assert.True(differs);
            }

            // These points start at the origin for i = 0, and turbulence is expected never to go
            // below zero.
            for (int i = 0; i < 20; i++)
                Assert.True(fractal.Turbulence(new float[] { i * 0.37f, i * 0.61f, i * 0.13f }, 4.5f) >= 0);
        }

        [Fact]
        public void NoiseIsZeroOnLatticePointsAndVariesBetween()
        {
            foreach (int dimensions in new[] { 1, 2, 3, 4 })
            {
                Fractal noise = new Fractal(dimensions, 3, 1f, 2f);
                // All-integer coordinates are expected to give exactly 0 for every dimension count
                // from 1 to 4.
                Assert.Equal(0f, noise.GetNoise(new float[] { 1, -2, 3, 4 }));
                float a = noise.GetNoise(new float[] { 0.3f, 0.6f, 0.2f, 0.9f });
                float b = noise.GetNoise(new float[] { 1.7f, 0.1f, 0.8f, 0.4f });
                Assert.NotEqual(a, b);
                Assert.InRange(a, -1f, 1f);
            }
        }

        [Fact]
        public void InterfaceFactoryGivesAUdpServer()
        {
            // IsType requires exactly UDPServer, not a subtype.
            UDPServer server = Assert.IsType<UDPServer>(InterfaceFactory.CreateUDP("game"));
            Assert.Equal("game", server.Name);
        }

        [Fact]
        public void RadiationResourceIsABitmap()
        {
            Assert.IsType<System.Drawing.Bitmap>(Daybreak.Core.Properties.Resources.radiation);
        }

        /// <summary>
        /// Records each load or unload call as one letter, upper case when the flag asks for all
        /// content and lower case otherwise.
        /// </summary>
        class CountingResource : Resource
        {
            public string Calls = "";

            public CountingResource(GraphicsDeviceManager manager) : base(manager) { }
            public void Initialize() { InitializeResource(); }
            internal override void LoadGraphicsContent(bool loadAllContent) { Calls += loadAllContent ? "L" : "l"; }
            internal override void UnloadGraphicsContent(bool unloadAllContent) { Calls += unloadAllContent ? "U" : "u"; }
        }

        [Fact]
        public void ResourceLoadsOnceThenFollowsTheDeviceEvents()
        {
            GraphicsDeviceManager manager = Devices.Create();
            CountingResource resource = new CountingResource(manager);
            resource.Initialize();
            Assert.True(resource.IsInitialized);
            manager.ApplyChanges();
            ((IGraphicsDeviceManager)manager).CreateDevice();
            resource.Dispose();
            manager.ApplyChanges();
            // Initialize loads all (L); ApplyChanges unloads and reloads partially (u, l);
            // CreateDevice unloads and loads all (U, L); Dispose unloads all (U); the last
            // ApplyChanges adds nothing, so a disposed resource stops following device events.
            Assert.Equal("LulULU", resource.Calls);
            Assert.Throws<InvalidOperationException>(() => resource.Initialize());
            Assert.Throws<ArgumentNullException>(() => new CountingResource(null));

            SpriteBatch batch = new SpriteBatch(manager.GraphicsDevice);
            batch.Dispose();
            // The static Dispose is expected to accept an already disposed object and a null
            // without throwing.
            Resource.Dispose(batch);
            Resource.Dispose((StateBlock)null);
        }

        /// <summary>
        /// Each queued sprite takes four vertices, so Queued divides the vertex count by 4.
        /// </summary>
        class WatchedSpriteRender : SpriteRender
        {
            public WatchedSpriteRender(GraphicsDevice device) : base(device) { }
            public int Queued { get { return _vertexCount / 4; } }
            public string Technique { get { return _renderEffect.CurrentTechnique.Name; } }
            public Vector3 Corner(int index) { return _vertices[index].Position; }
        }

        [Fact]
        public void SpriteRenderDrawsEachRunOfOneTextureBlendAndEffectInOneCall()
        {
            GraphicsDevice device = Devices.Create().GraphicsDevice;
            Texture2D a = new Texture2D(device, 32, 16, 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
            Texture2D b = new Texture2D(device, 8, 8, 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
            WatchedSpriteRender sprites = new WatchedSpriteRender(device);

            Assert.True(sprites.Draw(a, new Vector2(1, 2)));
            sprites.Draw(a, new Rectangle(0, 0, 4, 4), new Color(255, 0, 0));
            // Switching to texture b ends the run of two sprites on a, which reaches the device as
            // 4 primitives.
            sprites.Draw(b, Vector2.Zero);
            // The blend mode change ends b's one-sprite run as 2 primitives; the effect change
            // then finds nothing queued.
            sprites.BlendMode = SpriteBlendMode.Additive;
            sprites.CustomEffect = new Effect(device, new byte[0], CompilerOptions.None, null);
            Assert.Equal(new object[] { 4, 2 }, device.Drawn);
            Assert.Equal("Additive", sprites.Technique);

            // A three-color array is refused: Draw returns false and queues nothing.
            Assert.False(sprites.Draw(b, Vector2.Zero, new Color[3]));
            Assert.Equal(0, sprites.Queued);
            device.Drawn.Clear();
            // 128 sprites fill the batch: one call of 256 primitives, two per sprite, and an empty
            // queue afterwards.
            for (int i = 0; i < 128; i++)
                sprites.Draw(b, Vector2.Zero);
            Assert.Equal(new object[] { 256 }, device.Drawn);
            Assert.Equal(0, sprites.Queued);

            // Vertices sit half a pixel back: position (5, 6) with a 4 by 6 source gives corner 0
            // at (4.5, 5.5) and corner 2 at (5 + 4 - 0.5, 6 + 6 - 0.5) = (8.5, 11.5).
            sprites.Draw(a, new Vector2(5, 6), new Rectangle(2, 2, 4, 6), Color.White);
            Assert.Equal(new Vector3(4.5f, 5.5f, 0), sprites.Corner(0));
            Assert.Equal(new Vector3(8.5f, 11.5f, 0), sprites.Corner(2));
        }

        [Fact]
        public void TextElementDrawsItsTextWithAndWithoutScale()
        {
            GraphicsDevice device = Devices.Create().GraphicsDevice;
            SpriteBatch batch = new SpriteBatch(device);
            TextElement text = new TextElement("score", null, Vector2.Zero, Color.White);
            batch.Begin();
            // Both overloads must put the string on the device, once each.
            text.DrawSelf(batch);
            text.DrawSelf(batch, 2f);
            batch.End();
            Assert.Equal(new object[] { "score", "score" }, device.Drawn);
        }
    }
}
