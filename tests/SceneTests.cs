/*
 * Tests the scene side of the engine: the factory that loads textures and builds geometry from
 * files in the content folder, scene layers composited by the output merger, the per-frame order
 * of updates and draws, entity attributes, materials and pipeline parameters. Probe attaches to an
 * entity and logs the render and update messages it receives. LoggingActivity and LoggingParticles
 * log their own calls into the same list, so each test checks order by comparing that log.
 * WriteTga and WriteDds write bare headers into the temporary content root that Devices.Host
 * creates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Daybreak.Core.Graphics;
using Daybreak.Core.Graphics.Particles;
using Daybreak.Core.Scene;
using Daybreak.Core.Scene.Activities;
using Daybreak.Core.Scene.Pipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    public class SceneTests
    {
        readonly List<string> log = new List<string>();

        /// <summary>
        /// Logs the messages its entity receives.
        /// </summary>
        class Probe : PipelineBehavior
        {
            readonly List<string> log;
            public Probe(List<string> log) { this.log = log; }

            protected internal override void OnAddToEntity(Entity entity)
            {
                // Render messages log the entity's name and update messages the elapsed seconds,
                // so the log shows which entity drew and which frame time reached it.
                entity.ListenFor<RenderMessage>((Entity owner, ref RenderMessage msg, int level) => log.Add("render " + owner.Name));
                entity.ListenFor<UpdateMessage>((Entity owner, ref UpdateMessage msg, int level) => log.Add("update " + msg.Time.ElapsedGameTime.TotalSeconds));
            }
        }

        class LoggingActivity : Activity
        {
            readonly List<string> log;
            readonly string name;

            /// <summary>
            /// DrawOrder puts the activity before the layer's entities (PreScene) or after them
            /// (PostScene), as the update and draw order test checks.
            /// </summary>
            public LoggingActivity(RenderHost host, List<string> log, string name, DrawOrder order) : base(host)
            {
                this.log = log;
                this.name = name;
                DrawOrder = order;
            }

            public override void Update(GameTime gameTime) { log.Add("update " + name); }
            public override void Render(GameTime gameTime, RenderAdapter renderer) { log.Add(name); }
            /// <summary>
            /// All-content calls log load and unload, while partial calls log reload and release,
            /// so the device-reset test can tell them apart.
            /// </summary>
            public override void LoadGraphicsContent(bool loadAllContent) { log.Add((loadAllContent ? "load " : "reload ") + name); }
            public override void UnloadGraphicsContent(bool unloadAllContent) { log.Add((unloadAllContent ? "unload " : "release ") + name); }
        }

        class LoggingParticles : ParticleSystem
        {
            readonly List<string> log;
            public LoggingParticles(List<string> log) { this.log = log; }

            public override void Initialize() { log.Add("init particles"); }
            public override void LoadGraphicsContent(bool loadAllContent) { log.Add("load particles"); }
            public override void Update(GameTime gameTime) { log.Add("update particles"); }
            public override void Draw(GameTime gameTime) { log.Add("particles"); }
        }

        /// <summary>
        /// Built through the layer's own factory, with a Probe so the layer's renders appear in the
        /// log.
        /// </summary>
        Entity Probed(SceneGraph scene, string name)
        {
            Entity entity = scene.Factory.CreateEntity(name);
            entity.AddAttribute(new Probe(log));
            return entity;
        }

        static void WriteTga(string path, int width, int height)
        {
            // Only an 18-byte header is written, and width and height each take one byte, so both
            // must stay below 256.
            byte[] header = new byte[18];
            header[2] = 2;
            header[12] = (byte)width;
            header[14] = (byte)height;
            File.WriteAllBytes(path, header);
        }

        static void WriteDds(string path, int width, int height)
        {
            // A 128-byte header with the "DDS " tag and only height and width set, each in a
            // single byte.
            byte[] header = new byte[128];
            Encoding.ASCII.GetBytes("DDS ").CopyTo(header, 0);
            header[12] = (byte)height;
            header[16] = (byte)width;
            File.WriteAllBytes(path, header);
        }

        [Fact]
        public void FactoryLoadsAndCreatesTextures()
        {
            RenderHost host = Devices.Host();
            string root = host.ContentManager.RootDirectory;
            WriteTga(Path.Combine(root, "wall.tga"), 4, 2);
            WriteDds(Path.Combine(root, "sky.dds"), 8, 4);
            Factory.TextureList textures = host.Factory.Textures;

            // Loading without an extension finds wall.tga, and Tag is the name as requested, with
            // or without an extension.
            Texture2D wall = textures.Load("wall");
            Assert.Equal(new object[] { 4, 2, "wall" }, new object[] { wall.Width, wall.Height, wall.Tag });
            Texture2D sky = textures.Load("sky.dds");
            Assert.Equal(new object[] { 8, 4, "sky.dds" }, new object[] { sky.Width, sky.Height, sky.Tag });
            // The same DDS file also loads as a cube whose Size is the width, 8.
            TextureCube cube = textures.LoadCube("sky.dds");
            Assert.Equal(8, cube.Size);
            TextureMap map = textures.LoadMap("wall");
            Assert.Same(host.Renderer, map.renderer);
            // LoadMap and CreateDiffuseTexture return the very texture loaded above, so loads by
            // the same name share one instance; the map also keeps the host's renderer.
            Assert.Same(wall, map.Texture);
            Assert.Same(wall, textures.CreateDiffuseTexture("wall").Texture);

            Color orange = new Color(255, 128, 0);
            // A 2 by 3 solid texture has six pixels of the given color, and its Tag is that
            // color's string form.
            Texture2D solid = textures.CreateSolidDiffuseTexture(2, 3, orange.ToVector4()).Texture;
            Color[] pixels = new Color[6];
            solid.GetData(pixels);
            Assert.All(pixels, pixel => Assert.Equal(orange, pixel));
            Assert.Equal(orange.ToString(), solid.Tag);
        }

        [Fact]
        public void FactoryBuildsSpheresBoxesAndModelGeometry()
        {
            RenderHost host = Devices.Host();
            Factory.GeometryList geometries = host.Factory.Geometries;

            // With 2, 8 and 16 the test expects (16 + 1) * (8 + 2) = 170 vertices at distance 2
            // from the center, a box reaching (2, 2, 2), and 2 * 7 * 16 + 2 * 16 = 256 triangles
            // whose 768 indices stay within 0 to 169.
            Geometry sphere = geometries.Sphere(2, 8, 16).Geometry;
            Assert.Equal(17 * 10, sphere.vertexCount);
            Assert.Equal(2, sphere.BSphere.Radius);
            Assert.Equal(new Vector3(2, 2, 2), sphere.BBox.Max);
            Assert.All(sphere.Vertices, v => Assert.InRange(v.Position.Length(), 1.999f, 2.001f));
            Assert.Equal(2 * 7 * 16 + 2 * 16, sphere.PrimitiveCount);
            Assert.Equal(sphere.PrimitiveCount * 3, sphere.Indices.Length);
            Assert.All(sphere.Indices, i => Assert.InRange(i, 0, 169));

            // A box has 24 vertices and 12 triangles, and a negative first size still gives a max
            // corner of (1, 2, 3); passing false swaps the winding from 0, 1, 2 and 2, 3, 0 to 0,
            // 2, 1 and 2, 0, 3.
            Geometry ccw = geometries.Box(-1, 2, 3).Geometry, cw = geometries.Box(1, 2, 3, false).Geometry;
            Assert.Equal(24, ccw.vertexCount);
            Assert.Equal(12, ccw.PrimitiveCount);
            Assert.Equal(new Vector3(1, 2, 3), ccw.BBox.Max);
            Assert.Equal(new short[] { 0, 1, 2, 2, 3, 0 }, ccw.Indices.Take(6));
            Assert.Equal(new short[] { 0, 2, 1, 2, 0, 3 }, cw.Indices.Take(6));

            string root = host.ContentManager.RootDirectory;
            // Each v line carries eight numbers, the first three a position, and each f line three
            // vertex indices.
            File.WriteAllText(Path.Combine(root, "quad.mesh"), "v -1 -1 1 0 0 1 0 1\nv 1 -1 1 0 0 1 1 1\nv 1 1 1 0 0 1 1 0\nv -1 1 1 0 0 1 0 0\nf 0 1 2\nf 0 2 3\n");
            // A scale of 2 doubles positions, so vertex 2 at (1, 1, 1) becomes (2, 2, 2); the four
            // corners all lie at z = 2, giving a sphere centered at (0, 0, 2) with radius sqrt(4 +
            // 4) ≈ 2.828.
            Geometry quad = geometries.Load("quad", 2).Geometry;
            Assert.Equal(new Vector3(2, 2, 2), quad.Vertices[2].Position);
            Assert.Equal(new Vector3(0, 0, 2), quad.BSphere.Center);
            Assert.InRange(quad.BSphere.Radius, 2.828f, 2.829f);
            Assert.Equal(new short[] { 0, 1, 2, 0, 2, 3 }, quad.Indices);

            // Past 32768 vertices the model has 32-bit indices, which are narrowed to short.
            StringBuilder big = new StringBuilder();
            // 32770 vertices let the face reference index 32769, above short.MaxValue; narrowing
            // wraps it to -32767, and the face still counts as one triangle.
            for (int i = 0; i < 32770; i++)
                big.Append("v 0 0 0 0 0 1 0 0\n");
            big.Append("f 0 1 32769\n");
            File.WriteAllText(Path.Combine(root, "big.mesh"), big.ToString());
            Geometry large = geometries.Load("big", 1).Geometry;
            File.Delete(Path.Combine(root, "big.mesh"));
            Assert.Equal(new short[] { 0, 1, unchecked((short)32769) }, large.Indices);
            Assert.Equal(1, large.PrimitiveCount);
        }

        [Fact]
        public void LayersCompositeByDescendingDistanceThenThePostSceneThenTheGui()
        {
            RenderHost host = Devices.Host();
            // The second argument orders rendering from largest to smallest: far (10), mid (5),
            // offscreen (4), then near (0); the invisible hidden layer never renders.
            SceneGraph near = host.CreateSceneLayer("near", 0), far = host.CreateSceneLayer("far", 10), mid = host.CreateSceneLayer("mid", 5);
            SceneGraph hidden = host.CreateSceneLayer("hidden", 3), offscreen = host.CreateSceneLayer("offscreen", 4);
            hidden.Visible = false;
            // A layer that is not a screen layer still renders, but its surface is not composited.
            offscreen.IsScreenLayer = false;
            foreach (SceneGraph layer in new[] { near, far, mid, hidden, offscreen })
                layer.RootEntity = Probed(layer, layer.Name);
            host.OutputMerger.CreatePostSceneLayer("post").AddText(null, "post text", Vector2.Zero, Color.White);
            host.OutputMerger.GuiManager.Controls.Add(new Daybreak.Core.Graphics.Gui.Control("box", new Rectangle(700, 500, 10, 10), Color.White));

            host.LoadGraphicsContent(true);
            host.Draw(Devices.Frame(0.02));

            Assert.Equal(new[] { "render far", "render mid", "render offscreen", "render near" }, log);
            List<object> drawn = host.Device.Drawn;
            // The device receives the surfaces of far, mid and near, then the post-scene text, and
            // a fifth entry from the GUI control.
            Assert.Equal(new object[] { far.SceneSurface, mid.SceneSurface, near.SceneSurface, "post text" }, drawn.Take(4));
            Assert.Equal(5, drawn.Count);
            Assert.Equal(1, host.Renderer.Profiler.RenderedTextElementsCount);
        }

        [Fact]
        public void LayersRedrawWhenTheirControllerSaysSoOrTheirSurfaceIsGone()
        {
            RenderHost host = Devices.Host();
            // Over three 0.05-second frames, every renders each time, frozen (third argument 0)
            // only on the first, and ten (third argument -10) on two of the three.
            SceneGraph every = host.CreateSceneLayer("every", 0), frozen = host.CreateSceneLayer("frozen", 1, 0), tenFps = host.CreateSceneLayer("ten", 2, -10);
            foreach (SceneGraph layer in new[] { every, frozen, tenFps })
                layer.RootEntity = Probed(layer, layer.Name);
            frozen.Activities.Add(new LoggingActivity(host, log, "sky", DrawOrder.PreScene));
            host.OutputMerger.CreatePostSceneLayer("post").Activities.Add(new LoggingActivity(host, log, "flare", DrawOrder.PostScene));

            host.LoadGraphicsContent(true);
            for (int frame = 0; frame < 3; frame++)
                host.Draw(Devices.Frame(0.05));
            Assert.Equal(3, log.Count(line => line == "render every"));
            Assert.Equal(1, log.Count(line => line == "render frozen"));
            Assert.Equal(2, log.Count(line => line == "render ten"));

            log.Clear();
            // A partial unload and reload runs the scene layer's activity before the post-scene
            // layer's. On the next frame all three layers render again from far to near, frozen
            // included now that its surface is gone, with sky before frozen's entities and flare
            // last.
            host.UnloadGraphicsContent(false);
            host.LoadGraphicsContent(false);
            host.Draw(Devices.Frame(0.01));
            Assert.Equal(new[] { "release sky", "release flare", "reload sky", "reload flare", "render ten", "sky", "render frozen", "render every", "flare" }, log);
        }

        [Fact]
        public void SceneUpdatesItsRootThenActivitiesAndDrawsInPipelineOrder()
        {
            RenderHost host = Devices.Host();
            SceneGraph scene = host.CreateSceneLayer("scene", 0);
            Entity root = scene.CreateRootEntity();
            root.AddAttribute(new Probe(log));
            root.AddAttribute(new VisualParticles(new LoggingParticles(log)));
            scene.Activities.Add(new LoggingActivity(host, log, "after", DrawOrder.PostScene));
            scene.Activities.Add(new LoggingActivity(host, log, "before", DrawOrder.PreScene));
            scene.AddText(null, "hello", Vector2.Zero, Color.White);

            host.LoadGraphicsContent(true);
            // Clearing after loading keeps load-time entries out of the expected order.
            log.Clear();
            host.Update(Devices.Frame(0.25));
            host.Draw(Devices.Frame(0.25));

            // Update reaches the root with 0.25 s, then the particle system, then activities in
            // the order added; drawing runs PreScene activities, the root, the particles, then
            // PostScene activities.
            Assert.Equal(new[] { "update 0.25", "update particles", "update after", "update before",
                "before", "render root", "particles", "after" }, log);
            Assert.Empty(scene.DeferredList);
            Assert.Contains("hello", host.Device.Drawn);
            Assert.NotNull(scene.SceneSurface);

            BaseCamera camera = host.Renderer.DefaultCamera;
            // Drawing sends the default camera's view-projection to both the Pipeline parameter
            // and the common shader, the normalized default sun position to the light direction,
            // and the merger's ambient color to the shader.
            Assert.Equal(camera.ViewProjection, Pipeline<ViewProjectionMatrix>.Parameter.Value);
            Assert.Equal(camera.ViewProjection, host.Renderer.CommonShader.Parameters["ViewProjectionMatrix"].GetValueMatrix());
            Assert.Equal(Vector3.Normalize(LensFlareActivity.DefaultSunPos), Pipeline<LightDirectionVector3>.Parameter.Value);
            Assert.Equal(host.OutputMerger.AmbientColor, host.Renderer.CommonShader.Parameters["AmbientLightColorVector4"].GetValueVector4());
        }

        [Fact]
        public void EntityFactoryBuildsPlacedMeshAndLightEntities()
        {
            RenderHost host = Devices.Host();
            SceneGraph scene = host.CreateSceneLayer("scene", 0);
            VisualGeometry box = host.Factory.Geometries.Box(1, 1, 1);

            // The mesh entity gets a Transform at the given position and keeps the very geometry
            // passed in, without a light.
            Entity mesh = scene.Factory.Create3DMeshEntity("mesh", new Vector3(1, 2, 3), box);
            Assert.Equal(new Vector3(1, 2, 3), mesh.Get<Transform>().Position);
            Assert.Same(box, mesh.Get<VisualGeometry>());
            Assert.Null(mesh.Get<Light>());

            // Creating a root light entity replaces the scene's root, and the directional light
            // points along the negated, normalized default sun position.
            Entity light = scene.CreateRootLightEntity(Light.Type.Directional, new Vector4(1, 1, 1, 1));
            Assert.Same(light, scene.RootEntity);
            Assert.Equal(Vector3.Normalize(-LensFlareActivity.DefaultSunPos), light.Get<Light>().Direction);
        }

        [Fact]
        public void MaterialsDrawTheGeometryWithTheEntitysTextureAndWorldViewProjection()
        {
            RenderHost host = Devices.Host();
            SceneGraph scene = host.CreateSceneLayer("scene", 0);
            Daybreak.Core.Resources.EnvironmentMapping material = host.Factory.Materials.Environment;
            DiffuseTexture texture = host.Factory.Textures.CreateSolidDiffuseTexture(1, 1, Color.White);
            Entity placed = scene.Factory.Create3DEntity("placed", new Vector3(1, 2, 3));
            placed.AddAttribute(new VisualMaterial(material));
            placed.AddAttribute(texture);
            placed.AddAttribute(host.Factory.Geometries.Box(1, 1, 1));
            scene.RootEntity = placed;

            host.LoadGraphicsContent(true);
            host.Draw(Devices.Frame(0.02));

            // The box's 12 triangles reach the device, drawn with the entity's texture.
            Assert.Contains(12, host.Device.Drawn);
            Assert.Same(texture.Texture, host.Renderer.CommonShader.Parameters["DiffuseTexture2DMap"].GetValueTexture2D());
            // XNA multiplies row vectors, so the world translation comes first and the camera's
            // view-projection second.
            Matrix expected = Matrix.CreateTranslation(new Vector3(1, 2, 3)) * host.Renderer.DefaultCamera.ViewProjection;
            Assert.Equal(expected, material.Parameters["WorldViewProj"].GetValueMatrix());

            // Without a Transform the parameter is left as it is.
            Entity loose = scene.Factory.CreateEntity("loose");
            loose.AddAttribute(new VisualMaterial(material));
            loose.AddAttribute(host.Factory.Geometries.Box(1, 1, 1));
            material.Parameters["WorldViewProj"].SetValue(Matrix.Identity);
            // The message goes straight to the loose entity; because Identity was set first, the
            // assertion shows the material left the parameter untouched.
            new RenderMessage(scene, host.Renderer.DefaultCamera, host.Renderer).Notify(loose, 0);
            Assert.Equal(Matrix.Identity, material.Parameters["WorldViewProj"].GetValueMatrix());
        }

        [Fact]
        public void PipelineAttributesForwardNewValuesAndNoMaterialDrawsNothing()
        {
            RenderHost host = Devices.Host();
            EffectParameter parameter = new Effect(host.Device, new byte[0], CompilerOptions.None, null).Parameters["map"];
            Texture2D first = host.Factory.Textures.CreateSolidDiffuseTexture(1, 1, Color.White).Texture;
            Texture2D second = host.Factory.Textures.CreateSolidDiffuseTexture(1, 1, Color.Black).Texture;
            DiffuseTexture2DMap map = new DiffuseTexture2DMap();
            map.Handler = parameter;

            map.Value = first;
            Assert.Same(first, parameter.GetValueTexture2D());
            parameter.SetValue(second);
            // Value writes to the handler only when it changes: the parameter was set to second
            // directly, so assigning first again, the map's current value, leaves second in place.
            map.Value = first;
            Assert.Same(second, parameter.GetValueTexture2D());

            ViewMatrix view = new ViewMatrix();
            view.Handler = parameter;
            view.Value = Matrix.CreateTranslation(Vector3.Up);
            Assert.Equal(Matrix.CreateTranslation(Vector3.Up), parameter.GetValueMatrix());

            RenderMessage msg = new RenderMessage(null, host.Renderer.DefaultCamera, host.Renderer);
            // With no current material, nothing reaches the device and the message's world matrix
            // stays Identity.
            new CurrentMaterial().Draw(host.Factory.Geometries.Box(1, 1, 1).Geometry, new Entity("e"), ref msg);
            Assert.Empty(host.Device.Drawn);
            Assert.Equal(Matrix.Identity, msg.WorldMatrix);
        }

        [Fact]
        public void SkyCubePublishesItsTextureAndDrawsAFullScreenQuadRestoringState()
        {
            RenderHost host = Devices.Host();
            WriteDds(Path.Combine(host.ContentManager.RootDirectory, "sky.dds"), 4, 4);
            TextureCube cube = host.Factory.Textures.LoadCube("sky.dds");
            // Constructing the activity already publishes the cube to the common shader.
            SkyCubeRenderActivity sky = new SkyCubeRenderActivity(host, cube);
            Assert.Same(cube, host.Renderer.CommonShader.Parameters["DiffuseSkyCubeTexture"].GetValueTextureCube());

            host.Device.RenderState.AlphaBlendEnable = true;
            // Rendering draws 2 triangles; alpha blending switched on beforehand must still be on
            // afterwards, with depth buffering on as well.
            sky.Render(Devices.Frame(0.02), host.Renderer);
            Assert.Equal(new object[] { 2 }, host.Device.Drawn);
            Assert.True(host.Device.RenderState.AlphaBlendEnable && host.Device.RenderState.DepthBufferEnable);
        }

        [Fact]
        public void EachBehaviorTypeHasOneIndexAndEntitiesKeepBehaviorsPastTheLimit()
        {
            // Each behavior type gets its own index.
            Assert.NotEqual(PipelineBehavior.OfType<Transform>.Index, PipelineBehavior.OfType<Light>.Index);

            int limit = PipelineBehavior.Limit;
            // Limit is static, so it is restored in finally; the assembly disables parallel test
            // runs, so no other test sees the 0.
            PipelineBehavior.Limit = 0;
            try
            {
                // With Limit at 0 every behavior type lies past the limit, yet the entity still
                // stores the transform and returns null for a type it lacks.
                Entity entity = new Entity("past the limit");
                Transform transform = new Transform(Vector3.Up);
                entity.AddAttribute(transform);
                Assert.Same(transform, entity.Get<Transform>());
                Assert.Null(entity.Get<Light>());
            }
            finally
            {
                PipelineBehavior.Limit = limit;
            }
        }
    }
}
