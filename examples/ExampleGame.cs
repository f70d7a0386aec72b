using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Daybreak.Core.Graphics;
using Daybreak.Core.Graphics.Gui;
using Daybreak.Core.Scene;
using Daybreak.Core.Scene.Activities;
using Daybreak.Core.Scene.Pipeline;

namespace Example
{
    /// <summary>
    /// The library's example: a scene layer with a lit box under a sky cube, a line of text and
    /// bloom, a post scene, and a panel to drag. The title tells where the panel is and how many
    /// text lines the last frame drew; Escape or closing the window ends it.
    /// </summary>
    class ExampleGame : Game
    {
        readonly GraphicsDeviceManager graphics;
        readonly ContentManager content;
        RenderHost host;
        Panel panel;

        ExampleGame()
        {
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(Services);
            content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            host = new RenderHost(graphics, content);
            host.OutputMerger.ClearColor = new Color(20, 20, 60);
            SpriteFont font = content.Load<SpriteFont>("Font");

            SceneGraph scene = host.CreateSceneLayer("main", 0);
            Entity box = scene.Factory.Create3DEntity("box", Vector3.Zero);
            box.AddAttribute(new VisualMaterial(host.Factory.Materials.LightingTexturing));
            box.AddAttribute(host.Factory.Textures.CreateSolidDiffuseTexture(4, 4, new Color(255, 128, 0)));
            box.AddAttribute(host.Factory.Geometries.Box(10, 10, 10));
            scene.RootEntity = box;
            scene.Activities.Add(new SkyCubeRenderActivity(host, host.Factory.Textures.LoadCube("Sky.dds")));
            scene.AddText(font, "Daybreak", new Vector2(10, 10), Color.White);
            scene.EnableBloom(host.Renderer);

            SceneGraph post = host.OutputMerger.CreatePostSceneLayer("post");
            post.AddText(font, "post scene", new Vector2(10, 570), Color.White);

            panel = new Panel("panel", new Rectangle(300, 200, 200, 150), Color.Gray);
            panel.Locked = false;
            host.OutputMerger.GuiManager.Controls.Add(panel);

            // Loads the content of the host's layers, the bloom and the post scene.
            base.Initialize();
        }

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            host.LoadGraphicsContent(loadAllContent);
        }

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            host.UnloadGraphicsContent(unloadAllContent);
            if (unloadAllContent)
                content.Unload();
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();
            host.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            host.Draw(gameTime);
            Window.Title = string.Format("panel at {0},{1}; text lines {2}", panel.ScreenRectangle.X, panel.ScreenRectangle.Y,
                host.Renderer.Profiler.RenderedTextElementsCount);
            base.Draw(gameTime);
        }

        static void Main()
        {
            using (ExampleGame game = new ExampleGame())
                game.Run();
        }
    }
}
