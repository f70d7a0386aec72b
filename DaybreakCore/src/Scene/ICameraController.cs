/*
 * Contract for objects that position, reset and update a concrete Camera each frame.
 */
using Microsoft.Xna.Framework;

namespace Daybreak.Core.Scene
{
    public interface ICameraController
    {
        void UpdateWorldPositions(Camera camera);
        void Reset(Camera camera);
        void Update(Camera camera, GameTime gameTime);
    }
}
