// Stand-in for XNA's game loop (Microsoft.Xna.Framework): the window is a Windows Forms form, and
// Run calls Initialize, then Update and Draw in turn until Exit or the window closes.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public interface IDrawable
    {
        void Draw(GameTime gameTime);
    }

    public interface IGraphicsDeviceManager
    {
        void CreateDevice();
    }

    public class GameTime
    {
        /// <summary>
        /// The real-time arguments are dropped and no TotalRealTime or ElapsedRealTime property
        /// exists, unlike XNA's GameTime, which keeps all four.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) { services.Add(type, provider); }

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class GameComponent
    {
        /// <summary>
        /// The game is ignored and there is no Enabled or UpdateOrder, so Game runs every component
        /// in list order, unlike XNA, which skips disabled ones and sorts by UpdateOrder.
        /// </summary>
        public GameComponent(Game game) { }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class GameComponentCollection : Collection<GameComponent> { }

    public class GameWindow : Form
    {
        internal GameWindow()
        {
            ClientSize = new System.Drawing.Size(800, 600);
            KeyPreview = true;
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            GamePad.KeysDown.Add(e.KeyCode);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            GamePad.KeysDown.Remove(e.KeyCode);
            base.OnKeyUp(e);
        }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        bool exiting;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Window = new GameWindow();
            Window.FormClosed += (sender, e) => exiting = true;
            IsFixedTimeStep = true;
        }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public GameWindow Window { get; private set; }
        public bool IsFixedTimeStep { get; set; }

        public void Run()
        {
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
                manager.CreateDevice();
            Mouse.WindowHandle = Window.Handle;
            Window.Show();
            Initialize();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (!exiting)
            {
                Application.DoEvents();
                TimeSpan now = clock.Elapsed;
                if (IsFixedTimeStep && now - last < TargetElapsedTime)
                {
                    Thread.Sleep(1);
                    continue;
                }
                // Elapsed game time is the real gap since the last frame even with a fixed time
                // step, while XNA's fixed step hands Update exactly its target elapsed time and
                // runs extra updates to catch up.
                GameTime time = new GameTime(now, now - last, now, now - last);
                last = now;
                Update(time);
                if (!exiting)
                    Draw(time);
            }
            UnloadGraphicsContent(true);
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
                component.Initialize();
            IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
            if (service != null && service.GraphicsDevice != null)
                LoadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent) { }

        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            IDisposable graphics = Services.GetService(typeof(IGraphicsDeviceManager)) as IDisposable;
            if (graphics != null)
                graphics.Dispose();
            Window.Dispose();
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService, IGraphicsDeviceManager, IDisposable
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler DeviceCreated;
        public event EventHandler DeviceReset;

        /// <summary>
        /// A new device replaces the old one, which is disposed.
        /// </summary>
        void IGraphicsDeviceManager.CreateDevice()
        {
            if (GraphicsDevice != null)
                GraphicsDevice.Dispose();
            GraphicsDevice = new GraphicsDevice(game.Window);
            if (DeviceCreated != null)
                DeviceCreated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates the device when there is none, else resets it.
        /// </summary>
        public void ApplyChanges()
        {
            // With a device already made, this only raises DeviceReset and resets nothing, while
            // XNA's ApplyChanges resets the device with the manager's changed settings before the
            // event.
            if (GraphicsDevice == null)
                ((IGraphicsDeviceManager)this).CreateDevice();
            else if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (GraphicsDevice != null)
                GraphicsDevice.Dispose();
        }
    }
}
