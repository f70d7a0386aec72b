using System;
using System.IO;
using Daybreak.Core.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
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
            return Create(new Game());
        }

        static GraphicsDeviceManager Create(Game game)
        {
            GraphicsDeviceManager manager = new GraphicsDeviceManager(game);
            ((IGraphicsDeviceManager)manager).CreateDevice();
            return manager;
        }

        /// <summary>
        /// The engine as a game builds it, with its content in a new folder.
        /// </summary>
        internal static RenderHost Host()
        {
            Game game = new Game();
            ContentManager content = new ContentManager(game.Services);
            content.RootDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            return new RenderHost(Create(game), content);
        }

        internal static GameTime Frame(double seconds)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            return new GameTime(elapsed, elapsed, elapsed, elapsed);
        }
    }
}
