/*
 * Defines what a scene camera exposes: lens settings (aspect ratio, field of view, near and far
 * planes), placement vectors, view and projection matrices, a combined view-projection matrix and
 * a bounding frustum.
 */
using Microsoft.Xna.Framework;

namespace Daybreak.Core.Scene
{
    public interface ICamera
    {
        float AspectRatio { get; set; }
        float FarPlaneDistance { get; set; }
        float FieldOfView { get; set; }
        float NearPlaneDistance { get; set; }
        Vector3 LookAt { get; set; }
        Vector3 Position { get; set; }
        Vector3 Up { get; set; }
        Matrix Projection { get; }
        Matrix View { get; set; }
        Matrix ViewProjection { get; }
        BoundingFrustum Frustum { get; }

        void UpdateFrustum();
        void Update(GameTime gameTime);
    }
}
