using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;
using Daybreak.Core.Scene.Pipeline;
using Daybreak.Core.Scene.Activities;
using Daybreak.Core.Graphics.Gui;
using Daybreak.Core.Graphics.Sprites;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// An association of entities that describes a state in a game.
    /// Also referred to as 'Screen' in traditional game design.
    /// </summary>
    /// <remarks>
    /// Daybreak represents graphical hierarchical units under a single abstract layer called SceneGraph ("Scene Graph").
    /// These SceneGraph instances represents independent units, or rather states, of activity that as a whole compose a fully-functional Game.
    /// 
    /// Distance can be used to determine the order of rendering.
    /// Higher distance value means lower priority when rendering.
    /// </remarks>
    public class SceneGraph
    {
        internal int Distance;

        /// <summary>
        /// Gets or sets the update controller of this instance.
        /// </summary>
        /// <remarks>
        /// Update controller determines how SceneGraph is updated.
        /// </remarks>
        public SceneDrawController Updater;

        internal TimeSpan ElapsedTime;

        /// <summary>
        /// Gets or sets a render target quad (texture) read only
        /// to resolve the specific render target into a texture
        /// for post-processing and future use.
        /// </summary>
        protected internal Texture2D SceneSurface;
        protected internal RenderTarget2D SceneSurfaceTarget;
        protected OutputMerger merger;

        public readonly EntityFactory Factory;
        public string Name;
        public bool IsScreenLayer = true;

        private Entity _rootEntity; /* The backbone of a SceneGraph instance */
        private Vector4? _ambientColor;
        private BaseCamera _camera;

        public List<IDrawable> DeferredList = new List<IDrawable>();

        #region Drawing activities
        protected List<Activity> _activityList = new List<Activity>();
        internal PostMixer mixer;
        StateBlock _activityBlock;

        public List<TextElement> Text = new List<TextElement>();
        public bool Visible = true;
        #endregion

        internal SceneGraph(string name, OutputMerger owner, int distance)
            : this(name, owner)
        {
            // Uses the shared default controller, so redraw decisions follow its rules unless the
            // other overload supplies one.
            this.Updater = SceneDrawController.DefaultControllerInstance;
            this.Distance = distance;
        }

        internal SceneGraph(string name, OutputMerger owner, int distance, SceneDrawController updater)
            : this(name, owner)
        {
            this.Updater = updater;
            this.Distance = distance;
        }

        /// <summary>
        /// The other constructors chain here, so the factory is always bound to this scene.
        /// </summary>
        private SceneGraph(string name, OutputMerger owner)
        {
            this.Name = name;
            this.merger = owner;

            this.Factory = new EntityFactory(this);
        }

        protected internal virtual void LoadGraphicsContent(bool loadAllContent)
        {
            // The old target and surface are disposed first, so repeated loads release them before
            // new ones are made.
            Resource.Dispose(SceneSurfaceTarget);
            Resource.Dispose(this.SceneSurface); // Mainly for post-processing use

            // The state block is rebuilt only on a full load; DrawActivities needs it, so a full
            // load must come before the first draw.
            if (loadAllContent)
            {
                Resource.Dispose(this._activityBlock);
                this._activityBlock = new StateBlock(GraphicsDevice);
            }

            // The mixer and the activities receive the same flag, so their full or partial reload
            // matches the scene's.
            if (mixer != null)
                mixer.LoadGraphicsContent(loadAllContent);

            SceneSurfaceTarget = OutputMerger.CreateRT(GraphicsDevice);

            for (int a = 0; a < this.Activities.Count; a++)
            {
                this.Activities[a].LoadGraphicsContent(loadAllContent);
            }
        }

        protected internal virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
            Resource.Dispose(this.SceneSurfaceTarget);
            Resource.Dispose(this.SceneSurface);

            // Kept on a partial unload because the matching partial load does not recreate it.
            if (unloadAllContent)
            {
                Resource.Dispose(this._activityBlock);
            }

            if (mixer != null)
                mixer.UnloadGraphicsContent(unloadAllContent);

            for (int a = 0; a < this.Activities.Count; a++)
            {
                this.Activities[a].UnloadGraphicsContent(unloadAllContent);
            }
        }

        public void EnableBloom(RenderAdapter render) {
            // Only the first call creates the mixer; later calls are ignored, even with another
            // adapter.
            if (mixer == null)
                // Don't allow to enable more than once
                mixer = new PostBloomatic(render); 
        }

        void DrawActivities(GameTime gameTime, RenderAdapter renderer, DrawOrder order)
        {
            // The frustum is refreshed before activities render, so they see the current camera.
            if(this.Camera != null) this.Camera.UpdateFrustum();

            // Captures device state before the activities and restores it after, so render state
            // they change does not leak into later drawing.
            this._activityBlock.Capture();

            for (int a = 0; a < this.Activities.Count; a++)
            {
                if (this.Activities[a].DrawOrder == order) this.Activities[a].Render(gameTime, renderer);
            }

            this._activityBlock.Apply();
        }

        public virtual void Draw(GameTime gameTime, RenderAdapter renderer)
        {
            // An empty or hidden scene leaves its target and surface as they were after the last
            // draw.
            if (Text.Count == 0 && RootEntity == null && _activityList.Count == 0)
                return;
            if (Visible == false) return;

            // Draws into the scene's own target, cleared to the merger's color; only the color is
            // cleared, not depth or stencil.
            GraphicsDevice.SetRenderTarget(0, this.SceneSurfaceTarget);
            GraphicsDevice.Clear(ClearOptions.Target, merger.ClearColor, 1f, 0);

            // Order matters: pipeline parameters first, then pre-scene activities and sprites, the
            // entity tree, deferred drawables, post-scene layers, and text last on top.
            BindToPipeline(gameTime);
            DrawActivities(gameTime, renderer, DrawOrder.PreScene);
            SpriteHelper.DrawAllSprites(DrawOrder.PreScene);

            if (this.RootEntity != null)
            {
                RenderMessage message = new RenderMessage(this, this.Camera, renderer);
                message.Notify(this.RootEntity, 0);
            }

            // Count is reread on each pass, so drawables queued during this loop are drawn too;
            // the list is emptied every frame.
            if (DeferredList.Count > 0)
            {
                for (int a = 0; a < DeferredList.Count; a++)
                {
                    DeferredList[a].Draw(gameTime);
                }
                DeferredList.Clear();
            }

            DrawActivities(gameTime, renderer, DrawOrder.PostScene);
            SpriteHelper.DrawAllSprites(DrawOrder.PostScene);
            this.merger.DrawTextLines(Text);

            // The resolve must come before GetTexture; the surface is replaced every frame and
            // then passed to the bloom mixer if one is enabled.
            GraphicsDevice.ResolveRenderTarget(0);
            this.SceneSurface = this.SceneSurfaceTarget.GetTexture();

            if (mixer != null)
                mixer.Draw(gameTime, this.SceneSurface, true);
        }

        /// <summary>
        /// Same sequence as Draw, but onto whatever target is current, with no clear, resolve or
        /// bloom.
        /// </summary>
        internal void DrawToBackBuffer(GameTime gameTime, RenderAdapter renderer)
        {
            if (Text.Count == 0 && RootEntity == null && _activityList.Count == 0)
                return;
            if (Visible == false) return;

            BindToPipeline(gameTime);
            DrawActivities(gameTime, renderer, DrawOrder.PreScene);
            SpriteHelper.DrawAllSprites(DrawOrder.PreScene);

            if (this.RootEntity != null)
            {
                RenderMessage message = new RenderMessage(this, this.Camera, renderer);
                message.Notify(this.RootEntity, 0);
            }

            if (DeferredList.Count > 0)
            {
                for (int a = 0; a < DeferredList.Count; a++)
                {
                    DeferredList[a].Draw(gameTime);
                }
                DeferredList.Clear();
            }

            DrawActivities(gameTime, renderer, DrawOrder.PostScene);
            SpriteHelper.DrawAllSprites(DrawOrder.PostScene);
            this.merger.DrawTextLines(Text);
        }

        private void BindToPipeline(GameTime gameTime)
        {
            // Reads the Camera property, so a scene without its own camera binds the renderer's
            // default one.
            Pipeline<ViewProjectionMatrix>.Parameter.Value = this.Camera.ViewProjection;
            Pipeline<ProjectionMatrix>.Parameter.Value = this.Camera.Projection;
            Pipeline<ViewMatrix>.Parameter.Value = this.Camera.View;
            Pipeline<LightPositionVector3>.Parameter.Value = LensFlareActivity.DefaultSunPos;
            // The light direction is the normalized sun position; light entities use the opposite
            // direction.
            Pipeline<LightDirectionVector3>.Parameter.Value = Vector3.Normalize(LensFlareActivity.DefaultSunPos);
            Pipeline<AmbientLightColorVector4>.Parameter.Value = this.AmbientColor;
        }

        internal bool NeedsToBeRedrawn(GameTime gameTime)
        {
            // A missing or disposed surface, as after an unload, forces a redraw regardless of the
            // controller.
            if (SceneSurface == null)
                return true;
            else if (SceneSurface.IsDisposed)
                return true;
            else
                return Updater.NeedsToBeRedrawn(this, gameTime);
        }

        /// <summary>
        /// Updates this SceneGraph instance.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            // The entity tree updates before the activities each frame.
            if (this._rootEntity != null)
            {
                UpdateMessage message = new UpdateMessage(this, gameTime);
                message.Notify(this._rootEntity, 0);
            }

            for (int a = 0; a < this.Activities.Count; a++)
            {
                this.Activities[a].Update(gameTime);
            }
        }

        #region Construction Helpers

        /// <summary>
        /// Create the root entity of this SceneGraph instance.
        /// </summary>
        /// <returns>Entity, the root entity of a scene.</returns>
        public Entity CreateRootEntity()
        {
            // Replaces any existing root; the previous tree is no longer reached by update or
            // draw.
            this.RootEntity = this.Factory.CreateEntity("root");
            return RootEntity;
        }

        public void CreateDefaultLight(Vector4 color)
        {
            // Also replaces the root, but does not return the new light entity.
            this.RootEntity = Factory.CreateLightEntity("light-pos", Vector3.Zero, Light.Type.Directional, color);
        }

        /// <summary>
        /// Create the root entity of this SceneGraph instance as a light entity.
        /// </summary>
        /// <param name="lightType">The type of the light.</param>
        /// <param name="color">The color of the light.</param>
        /// <returns>Entity, the root entity of a scene.</returns>
        public Entity CreateRootLightEntity(Light.Type lightType, Vector4 color)
        {
            this.RootEntity = this.Factory.CreateLightEntity("light", Vector3.Zero, lightType, color);
            return RootEntity;
        }

        public TextElement AddText(SpriteFont font, string text, Vector2 pos, Color col)
        {
            TextElement te = new TextElement(text, font, pos, col);
            this.Text.Add(te);
            return te;
        }

        #endregion

        #region Properties
        internal GraphicsDevice GraphicsDevice { get { return merger.DeviceManager.GraphicsDevice; } }
        public OutputMerger Output { get { return this.merger; } }
        public BaseCamera Camera
        {
            get
            {
                // Falls back to the renderer's default camera when none is set.
                if (this._camera == null) return this.merger.host.Renderer.DefaultCamera;
                else return this._camera;
            }
        }
        public List<Activity> Activities { get { return this._activityList; } }
        public Entity RootEntity
        {
            get { return this._rootEntity; }
            set { this._rootEntity = value; }
        }
        public Vector4 AmbientColor
        {
            get
            {
                // Follows the merger's ambient color until set; once set, this property cannot
                // make it follow the merger again.
                if (this._ambientColor != null) return this._ambientColor.Value;
                else return this.merger.AmbientColor;
            }
            set { this._ambientColor = value; }
        }

        #endregion

        #region Equality and Comparion support

        public override string ToString()
        {
            // For example, a SceneGraph named "main" gives "(SceneGraph)main".
            return string.Format("({0}){1}", this.GetType().Name, this.Name);
        }
        #endregion

        #region Entity Factory

        /// <summary>
        /// Scene graph defined entitiy factory to create entities and entity subclasses of visual and
        /// graphical elements.
        /// </summary>
        public class EntityFactory
        {
            private SceneGraph _scene;

            internal EntityFactory(SceneGraph scene)
            {
                this._scene = scene;
            }

            /// <summary>
            /// Generates a default Entity component with a given name.
            /// </summary>
            /// <param name="name">The name of the Entity instance.</param>
            /// <returns></returns>
            public Entity CreateEntity(string name)
            {
                return new Entity(name);
            }

            /// <summary>
            /// Creates an Entity instance with a 3D Transform component applied to it.
            /// </summary>
            /// <param name="name">The name of this Entity instance.</param>
            /// <param name="position">The position of this Entity instance.</param>
            /// <returns></returns>
            public Entity Create3DEntity(string name, Vector3 position)
            {
                Entity entity = new Entity(name);
                Transform transform = new Transform(position);

                entity.AddAttribute<Transform>(transform);

                return entity;
            }

            /// <summary>
            /// Creates an Entity instance with a 3D Transform and VisualGeometry components applied to it.
            /// </summary>
            /// <param name="name">The name of this Entity instance.</param>
            /// <param name="position">The position of this Entity instance.</param>
            /// <param name="geomData">The raw geometry data which defines the mesh.</param>
            /// <returns></returns>
            public Entity Create3DMeshEntity(string name, Vector3 position, VisualGeometry geomData)
            {
                Entity entity = new Entity(name);
                Transform transform = new Transform(position);

                entity.AddAttribute<Transform>(transform);
                entity.AddAttribute<VisualGeometry>(geomData);

                return entity;
            }

            /// <summary>
            /// Creates an Entity instance with a 3D Transform and Light components applied to it.
            /// </summary>
            /// <param name="name">The name of this Entity instance.</param>
            /// <param name="position">The position of this Entity instance.</param>
            /// <param name="lightType">The type of the light.</param>
            /// <param name="color">The color of the light.</param>
            /// <returns></returns>
            public Entity CreateLightEntity(string name, Vector3 position, Light.Type lightType, Vector4 color)
            {
                Entity entity = new Entity(name);
                Transform transform = new Transform(position);
                // The light points from the sun position toward the origin, whatever position the
                // entity is given.
                Light light = new Light(lightType, color, Vector3.Normalize(-LensFlareActivity.DefaultSunPos));

                entity.AddAttribute<Transform>(transform);
                entity.AddAttribute<Light>(light);

                return entity;
            }
        }
        #endregion
    }
}
