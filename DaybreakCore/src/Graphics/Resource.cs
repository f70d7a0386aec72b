using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// Presents an interface on creating and unloading graphics resources from memory.
    /// </summary>
    public abstract class Resource
        : IDisposable
    {
        /// <summary>
        /// Guards InitializeResource so the device event handlers are subscribed only once per
        /// instance.
        /// </summary>
        private bool initialized;
        private EventHandler deviceCreatedHandler, deviceResetHandler;
        protected internal GraphicsDeviceManager DeviceManager;

        protected Resource(GraphicsDeviceManager manager)
        {
            // Rejected up front because event subscription needs the manager.
            if (manager == null) { throw new ArgumentNullException("renderer"); }

            this.DeviceManager = manager;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing releases all content, as on device creation, not the partial release used
            // on reset, and stops following the device events.
            this.DeviceManager.DeviceCreated -= deviceCreatedHandler;
            this.DeviceManager.DeviceReset -= deviceResetHandler;
            this.UnloadGraphicsContent(true);
        }

        /// <summary>
        /// Initializes this instance of Resource to take advantage of several
        /// GraphicsDevice-related events, as well as to make its resources flagged
        /// as unmanaged become aware of their ungoing destruction.
        /// </summary>
        protected void InitializeResource()
        {
            if (this.initialized) 
            { 
                throw new InvalidOperationException("This instance of Resource has been already initialized."); 
            }

            // Manually load the content once, but from this instance on,
            // responsiblility for content loading will be determined by
            // various graphics device events (e.g. device creation, reset...)
            this.LoadGraphicsContent(true);

            // The handlers capture this instance, so the manager keeps it reachable while
            // subscribed. A new device replaces everything, so all content is dropped and rebuilt.
            this.DeviceManager.DeviceCreated += deviceCreatedHandler = (sender, e) =>
                {
                    UnloadGraphicsContent(true);
                    LoadGraphicsContent(true);
                };

            // Reset passes false, so subclasses can rebuild only part of their content.
            this.DeviceManager.DeviceReset += deviceResetHandler = (sender, e) =>
                {
                    UnloadGraphicsContent(false);
                    LoadGraphicsContent(false);
                };

            this.initialized = true;

        }

        /// <summary>
        /// Subclasses override these; true means a full load or unload, false the partial one used
        /// around a reset.
        /// </summary>
        internal virtual void LoadGraphicsContent(bool loadAllContent)
        {
        }

        internal virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
        }

        public bool IsInitialized { get { return this.initialized; } }

        #region Convenience methods

        /// <summary>
        /// These helpers accept null or already disposed objects, so unload code can call them
        /// unconditionally.
        /// </summary>
        public static void Dispose(SpriteBatch batch)
        {
            if (batch == null) return;
            if (batch.IsDisposed) return; // Called when the game has shut down for some reason
            batch.Dispose();
        }

        public static void Dispose(VertexDeclaration decl)
        {
            if (decl == null) return;
            decl.Dispose();
        }

        public static void Dispose(GraphicsResource resource)
        {
            if (resource != null && resource.IsDisposed == false) resource.Dispose();
        }

        public static void Dispose(RenderTarget target)
        {
            if (target != null && target.IsDisposed == false) target.Dispose();
        }

        public static void Dispose(DepthStencilBuffer buffer)
        {
            if (buffer != null && buffer.IsDisposed == false) buffer.Dispose();
        }

        public static void Dispose(StateBlock block)
        {
            if (block != null && block.IsDisposed == false) block.Dispose();
        }

        #endregion
    }
}
