// Stand-in for XNA's models (Microsoft.Xna.Framework.Graphics): one vertex and index buffer per
// mesh, drawn through each part's effect.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Model
    {
        internal Model(params ModelMesh[] meshes)
        {
            Meshes = new ReadOnlyCollection<ModelMesh>(meshes);
        }

        public ReadOnlyCollection<ModelMesh> Meshes { get; private set; }
    }

    public class ModelMesh
    {
        internal ModelMesh(BoundingSphere bounds, VertexBuffer vertices, IndexBuffer indices, params ModelMeshPart[] parts)
        {
            BoundingSphere = bounds;
            VertexBuffer = vertices;
            IndexBuffer = indices;
            MeshParts = new ReadOnlyCollection<ModelMeshPart>(parts);
        }

        public BoundingSphere BoundingSphere { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; private set; }

        public void Draw()
        {
            foreach (ModelMeshPart part in MeshParts)
            {
                part.Effect.Begin();
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // Every part draws from start index 0 and base vertex 0 here, whereas XNA's
                    // ModelMeshPart has its own StartIndex and BaseVertex; no buffers are bound
                    // first.
                    VertexBuffer.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, 0, part.PrimitiveCount);
                    pass.End();
                }
                part.Effect.End();
            }
        }
    }

    public class ModelMeshPart
    {
        internal ModelMeshPart(int numVertices, int vertexStride, int primitiveCount)
        {
            NumVertices = numVertices;
            VertexStride = vertexStride;
            PrimitiveCount = primitiveCount;
        }

        public Effect Effect { get; set; }
        public int NumVertices { get; private set; }
        public int VertexStride { get; private set; }
        public int PrimitiveCount { get; private set; }
    }
}
