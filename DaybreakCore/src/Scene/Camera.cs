/*
 * A perspective camera whose Position, LookAt and Up setters rebuild View at once, while
 * Projection, ViewProjection and InverseView are computed on every read from the current
 * properties. Frustum is a cached snapshot refreshed only by UpdateFrustum, which the constructor
 * and Update call, so changes made between updates leave it stale until then.
 */
using Microsoft.Xna.Framework;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// A perspective camera. Setting its position, target or up vector recomputes the view, which
    /// can also be set directly.
    /// </summary>
    public class BaseCamera : ICamera
    {
        Vector3 position = new Vector3(0, 0, 100);
        Vector3 lookAt = Vector3.Zero;
        Vector3 up = Vector3.Up;
        BoundingFrustum frustum;

        public BaseCamera(float aspectRatio)
        {
            // The projection properties must be set before UpdateFrustum, which reads them through
            // ViewProjection; by default the camera sits at (0,0,100) looking at the origin.
            AspectRatio = aspectRatio;
            FieldOfView = MathHelper.PiOver4;
            NearPlaneDistance = 1;
            FarPlaneDistance = 10000;
            UpdateView();
            UpdateFrustum();
        }

        public float AspectRatio { get; set; }
        public float FarPlaneDistance { get; set; }
        public float FieldOfView { get; set; }
        public float NearPlaneDistance { get; set; }
        /// <summary>
        /// A View set here is replaced by the next set of Position, LookAt or Up.
        /// </summary>
        public Matrix View { get; set; }

        public Vector3 LookAt
        {
            get { return lookAt; }
            set { lookAt = value; UpdateView(); }
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; UpdateView(); }
        }

        public Vector3 Up
        {
            get { return up; }
            set { up = value; UpdateView(); }
        }

        public Matrix Projection
        {
            get { return Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearPlaneDistance, FarPlaneDistance); }
        }

        public Matrix ViewProjection
        {
            // XNA multiplies row vectors, so View is applied before Projection.
            get { return View * Projection; }
        }

        /// <summary>
        /// The camera's world matrix: from view space back to world space.
        /// </summary>
        public Matrix InverseView
        {
            get { return Matrix.Invert(View); }
        }

        public BoundingFrustum Frustum
        {
            get { return frustum; }
        }

        void UpdateView()
        {
            View = Matrix.CreateLookAt(position, lookAt, up);
        }

        public void UpdateFrustum()
        {
            frustum = new BoundingFrustum(ViewProjection);
        }

        public virtual void Update(GameTime gameTime)
        {
            UpdateFrustum();
        }
    }

    public class Camera : BaseCamera
    {
        public Camera(float aspectRatio) : base(aspectRatio) { }
    }
}
