using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// An indexed mesh with its bounds, drawn by the materials through the device.
    /// </summary>
    public class Geometry
    {
        public BoundingSphere BSphere;
        public BoundingBox BBox;
        public PrimitiveType primitiveType;
        public int vertexCount;
        public int vertexStride;

        internal VertexPositionNormalTexture[] Vertices;
        internal short[] Indices;
        internal int PrimitiveCount;
        VertexDeclaration declaration;

        public void SetData(VertexPositionNormalTexture[] vertices, short[] indices, int primitiveCount)
        {
            Vertices = vertices;
            Indices = indices;
            PrimitiveCount = primitiveCount;
            vertexCount = vertices.Length;
            vertexStride = VertexPositionNormalTexture.SizeInBytes;
        }

        /// <summary>
        /// Draws the primitives with whatever effect pass is begun on the device.
        /// </summary>
        public void Draw(GraphicsDevice device)
        {
            if (declaration == null || declaration.GraphicsDevice != device)
                declaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
            device.VertexDeclaration = declaration;
            device.DrawUserIndexedPrimitives(primitiveType, Vertices, 0, vertexCount, Indices, 0, PrimitiveCount);
        }

        /// <summary>
        /// Maps each vertex by the direction of its position from the centre: u goes once round
        /// the Y axis, v from the top (0) to the bottom (1).
        /// </summary>
        public static void SetSphericalTexture(VertexPositionNormalTexture[] vertices)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 d = Vector3.Normalize(vertices[i].Position);
                vertices[i].TextureCoordinate = new Vector2(
                    (float)(0.5 + Math.Atan2(d.X, d.Z) / (2 * Math.PI)),
                    (float)(0.5 - Math.Asin(d.Y) / Math.PI));
            }
        }
    }
}
