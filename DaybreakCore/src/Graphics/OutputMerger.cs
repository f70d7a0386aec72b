/*
 * Keeps the scene layers in order, composes them into the back buffer each frame, and owns the
 * SpriteBatch and state block used for text. DrawSceneLayers clears the device and redraws every
 * layer that reports it needs redrawing. It then switches to the back buffer and blends each
 * visible screen layer's surface in sorted order. The post scene is drawn on top of that, and the
 * GUI last. Update, LoadGraphicsContent and UnloadGraphicsContent pass through to every layer and
 * then to the post scene. CommonSemantics holds a shader parameter updater for the
 * world-view-projection matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pipeline = Daybreak.Core.Scene.Pipeline;
using Daybreak.Core.Scene;
using Daybreak.Core.Graphics.Gui;
using Microsoft.Xna.Framework.Input;


namespace Daybreak.Core.Graphics
{
    public class OutputMerger
    {
        Comparison<SceneGraph> _comparer;
        /// <summary>
        /// Re-sorted with _comparer after every AddLayer; RemoveLayer keeps the existing order.
        /// </summary>
        List<SceneGraph> _layers = new List<SceneGraph>(4);
        Color _clearColor = Color.Black;
        bool _showFps;
        /// <summary>
        /// Created lazily in DrawTextLines or recreated on a full content load; it saves and
        /// restores device state around text drawing.
        /// </summary>
        StateBlock block;

        public Vector4 AmbientColor = Color.Gray.ToVector4();

        internal RenderHost host;

        public SceneGraph PostScene;

        public Gui.Manager GuiManager;

        internal SpriteBatch spriteBatch;

        public OutputMerger(RenderHost host)
        {
            this.host = host;
            // Sorts by descending Distance, so farther layers come first and are composited
            // beneath nearer ones. Distances 10, 0, 5 sort to 10, 5, 0.
            _comparer = (s0, s1) =>
            {
                if (s0.Distance < s1.Distance)
                    return 1;
                else if (s0.Distance > s1.Distance)
                    return -1;
                else return 0;
            };
            GuiManager = new Manager(host);
        }

        internal SceneGraph CreateSceneLayer(string name, int distance)
        {
            SceneGraph sceneLayer = new SceneGraph(name, this, distance);
            AddLayer(sceneLayer, true);
            return sceneLayer;
        }

        public SceneGraph CreatePostSceneLayer(string name)
        {
            // The post scene is not put in _layers, so it is never sorted. It is updated, loaded
            // and drawn separately after the sorted layers.
            SceneGraph sceneLayer = new SceneGraph(name, this, 0);
            sceneLayer.RootEntity = new Entity("post root");
            PostScene = sceneLayer;
            return sceneLayer;
        }


        internal SceneGraph CreateSceneLayer(string name, int distance, int fps)
        {   
            // A negative fps counts as its magnitude, so -30 becomes a fixed 30 fps. Zero selects
            // the shared frozen controller instead.
            fps = Math.Abs(fps);
            SceneDrawController ctrl;
            if (fps == 0)
                ctrl = FrozenSceneDrawController.Instance;
            else
                ctrl = new FixedFpsSceneDrawController(fps);
            SceneGraph sceneLayer = new SceneGraph(name, this, distance, ctrl);
            AddLayer(sceneLayer, true);
            return sceneLayer;
        }
        void SortLayers()
        {
            _layers.Sort(_comparer);
        }
        public bool ShowFps
        {
            get { return _showFps; }
            set { _showFps = value; }
        }
        public Color ClearColor
        {
            get { return _clearColor; }
            set
            {
                // The stored color has alpha zeroed; DrawSceneLayers rebuilds a clear color from
                // R, G and B with alpha 1.
                Vector4 color = value.ToVector4();
                color.W = 0;
                _clearColor = new Color(color);
            }
        }
        public void AddLayer(SceneGraph layer, bool loadContent)
        {
            _layers.Add(layer);
            SortLayers();
            // Without a device manager the layer is only listed, and its content waits for a later
            // LoadGraphicsContent call.
            if (loadContent && DeviceManager != null)
                layer.LoadGraphicsContent(true);
        }
        public void RemoveLayer(SceneGraph layer)
        {
            _layers.Remove(layer);
        }
        public void DrawTextLines(List<TextElement> textLines)
        {
            if (textLines == null)
                return;
            if(block==null)
                block = new StateBlock(Device);
            // Capturing before Begin and applying after End restores whatever render states
            // SpriteBatch changed for the drawing that follows.
            block.Capture();
            spriteBatch.Begin();
            for (int a = 0; a < textLines.Count; a++)
            {
                textLines[a].DrawSelf(spriteBatch);
                host.Renderer.Profiler.RenderedTextElementsCount++;
            }
            spriteBatch.End();
            block.Apply();
        }
        public void DrawSceneLayers(GameTime gameTime, RenderAdapter renderer)
        {
            Color origin = ClearColor;
            Color clearColor = new Color(origin.R, origin.G, origin.B, 1);
            Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, clearColor, 1, 0);
            // Only layers whose controller asks for it render into their SceneSurface again.
            // Others keep their last surface, so a frozen layer still composites its old image
            // below.
            RedrawLayers(gameTime, renderer);
            // Switches output back to the back buffer before compositing the layer surfaces.
            Device.SetRenderTarget(0, null);
            // The push and pop around the loop keep compositing states from leaking into the post
            // scene and the GUI.
            renderer.PushRenderStates();
            for (int i = 0; i < _layers.Count; i++)
            {
                SceneGraph layer = _layers[i];
                // Hidden and non-screen layers are skipped here even though RedrawLayers may still
                // have drawn them.
                if (!layer.Visible || !layer.IsScreenLayer)
                    continue;
                // A layer with a mixer composites through it; otherwise its surface is
                // alpha-blended at the top-left corner.
                if (layer.mixer != null)
                    layer.mixer.Draw(gameTime, layer.SceneSurface, false);
                else renderer.RenderTexture(layer.SceneSurface, Vector2.Zero, SpriteBlendMode.AlphaBlend);
            }
            renderer.PopRenderStates();
            if (PostScene != null)
            {
                // The post scene renders straight to the back buffer over the composited layers;
                // its mixer is then run with a null surface.
                PostScene.DrawToBackBuffer(gameTime, renderer);
                if (PostScene.mixer != null)
                    PostScene.mixer.Draw(gameTime, null, false);
            }
            // The GUI is rendered last, so it sits above every scene layer.
            GuiManager.RenderGui(renderer, gameTime);
        }
        void RedrawLayers(GameTime gameTime, RenderAdapter renderer)
        {
            for (int i = 0; i < _layers.Count; i++)
            {
                SceneGraph layer = _layers[i];
                if (!layer.NeedsToBeRedrawn(gameTime))
                    continue;
                layer.Draw(gameTime, renderer);
            }
        }
        internal void Update(GameTime gameTime)
        {
            for (int i = 0; i < _layers.Count; i++)
            {
                SceneGraph layer = _layers[i];
                layer.Update(gameTime);
            }
            if (PostScene != null)
                PostScene.Update(gameTime);
        }
        internal virtual void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                // A full load disposes the previous sprite batch and state block before building
                // new ones on the current device.
                Resource.Dispose(spriteBatch);
                Resource.Dispose(block);
                spriteBatch = new SpriteBatch(Device);
                block = new StateBlock(Device);
            }
            for (int i = 0; i < _layers.Count; i++)
                _layers[i].LoadGraphicsContent(loadAllContent);
            if (PostScene != null)
                PostScene.LoadGraphicsContent(loadAllContent);
        }
        internal virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
            {
                // Only a full unload releases the sprite batch and state block; a partial unload
                // leaves them in place.
                Resource.Dispose(spriteBatch);
                Resource.Dispose(block);
            }
            for (int i = 0; i < _layers.Count; i++)
                _layers[i].UnloadGraphicsContent(unloadAllContent);
            if (PostScene != null)
                PostScene.UnloadGraphicsContent(unloadAllContent);
        }
        /// <summary>
        /// Both helpers size the surface to the current back buffer's width, height and format with
        /// one level. This one makes a manually managed resolve-target texture, CreateRT a render
        /// target.
        /// </summary>
        static internal Texture2D CreateRTT(GraphicsDevice device)
        {
            PresentationParameters pp = device.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            Texture2D rt = new Texture2D(device, width, height, 1,
                ResourceUsage.ResolveTarget, format, ResourceManagementMode.Manual);
            return rt;
        }

        static internal RenderTarget2D CreateRT(GraphicsDevice device)
        {
            PresentationParameters pp = device.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            RenderTarget2D rt = new RenderTarget2D(device, width, height, 1, format);
            return rt;
        }
        /// <summary>
        /// Both read host.DeviceManager on every access, so they reflect whichever device the host
        /// currently holds.
        /// </summary>
        internal GraphicsDeviceManager DeviceManager { get { return host.DeviceManager; } }
        internal GraphicsDevice Device { get { return host.DeviceManager.GraphicsDevice; } }
    }
    public class CommonSemantics
    {
        /// <summary>
        /// Writes the render message's world-view-projection matrix into the parameter, but only
        /// for entities that have a Transform component.
        /// </summary>
        [ShaderSemantic("WorldViewProj")]
        public class WorldViewProjUpdater : IParameterUpdater
        {
            public void Update(ShaderEffect.Parameter parameter, Entity owner, ref RenderMessage msg)
            {
                Pipeline.Transform transf = owner.Get<Pipeline.Transform>();
                // An entity without a Transform leaves the parameter unchanged. The value itself
                // comes from msg.WorldViewProjection, which the Transform wrote.
                if (transf == null)
                    return;
                parameter.Value.SetValue(msg.WorldViewProjection);
            }
        }
    }
}
