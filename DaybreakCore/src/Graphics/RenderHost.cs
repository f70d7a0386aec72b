using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Scene;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// The engine's start: a game builds it from its device manager and content manager once the
    /// device exists, and hands it its LoadGraphicsContent, UnloadGraphicsContent, Update and Draw.
    /// </summary>
    public class RenderHost
    {
        public RenderHost(GraphicsDeviceManager deviceManager, ContentManager contentManager)
        {
            DeviceManager = deviceManager;
            ContentManager = contentManager;
            // The factory hands its common shader to the renderer, so it comes last.
            Renderer = new RenderAdapter(deviceManager.GraphicsDevice);
            OutputMerger = new OutputMerger(this);
            Factory = new Factory(this);
        }

        public GraphicsDeviceManager DeviceManager;
        public ContentManager ContentManager;
        public GraphicsDevice Device { get { return DeviceManager.GraphicsDevice; } }
        public RenderAdapter Renderer;
        public OutputMerger OutputMerger;
        public Factory Factory;

        public SceneGraph CreateSceneLayer(string name, int distance)
        {
            return OutputMerger.CreateSceneLayer(name, distance);
        }

        /// <summary>
        /// The layer redraws fps times a second; 0 draws it once.
        /// </summary>
        public SceneGraph CreateSceneLayer(string name, int distance, int fps)
        {
            return OutputMerger.CreateSceneLayer(name, distance, fps);
        }

        public void LoadGraphicsContent(bool loadAllContent)
        {
            OutputMerger.LoadGraphicsContent(loadAllContent);
        }

        public void UnloadGraphicsContent(bool unloadAllContent)
        {
            OutputMerger.UnloadGraphicsContent(unloadAllContent);
        }

        public void Update(GameTime gameTime)
        {
            OutputMerger.Update(gameTime);
        }

        /// <summary>
        /// The profiler counts what one frame draws.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            Renderer.Profiler.RenderedTextElementsCount = 0;
            OutputMerger.DrawSceneLayers(gameTime, Renderer);
        }
    }
}
