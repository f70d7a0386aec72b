using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Devices
    {
        /// <summary>
        /// A device on a game's window, as Game.Run makes it.
        /// </summary>
        internal static GraphicsDeviceManager Create()
        {
            GraphicsDeviceManager manager = new GraphicsDeviceManager(new Game());
            ((IGraphicsDeviceManager)manager).CreateDevice();
            return manager;
        }
    }
}
