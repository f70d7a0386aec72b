/*
 * Builds and holds the shared rendering resources for one render host. The constructor fills four
 * lists: material effects, shader effects, a texture loader and a geometry builder. The texture
 * loader reads .dds files straight from disk and every other name through the content pipeline.
 * The geometry builder turns a loaded model, a latitude/longitude sphere or a six-face box into a
 * Geometry with vertices, 16-bit indices and bounds. Materials are created before shaders, because
 * the common shader reuses the lighting material object and is then handed to the renderer as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daybreak.Core.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Scene.Pipeline;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// Provides simple-to-use methods for common resources like
    /// materials, shaders, geometry, textures, etc.
    /// </summary>
    public class Factory
    {
        private RenderHost _host;
        public EmbeddedContentManager EmbeddedResources;
        public readonly MaterialList Materials;
        public readonly ShaderList Shaders;
        public readonly TextureList Textures;
        public readonly GeometryList Geometries;

        #region Static Elements

        /// <summary>
        /// Each closed type ShaderStorage&lt;T&gt; has its own static Effect and Instance, so there
        /// is one slot per T; Instance is built with T's parameterless constructor when that closed
        /// type is first initialised.
        /// </summary>
        class ShaderStorage<T> where T : class, new()
        {
            internal static ShaderEffect Effect;
            internal static T Instance = new T();
        }

        #endregion

        /// <summary>
        /// Every list is built from the host's content manager, device and renderer before any
        /// effect is created, so the lists exist by the time the effects are assigned into them.
        /// </summary>
        internal Factory(RenderHost host)
        {
            _host = host;
	        EmbeddedResources = new EmbeddedContentManager(host);
            Materials = new MaterialList();
            Shaders = new ShaderList(host.ContentManager);
            Textures = new TextureList(host);
            Geometries = new GeometryList(host.ContentManager, host.DeviceManager);

            Materials.LightingTexturing = new LightingTextureEffect(host.Renderer);
            Materials.SkyCubeTexturing = new SkyCubeTexturing(host.Renderer);
            Materials.DefaultMaterial = new DefaultMaterialEffect(host.Renderer, host.Renderer.DefaultEffectPool);
            // Receives the factory itself; all four list fields are already assigned at this
            // point, so they are non-null if it reads them while being constructed.
            Materials.Anisotropy = new AnisotropyTexturing(this, host.Renderer);
            Materials.Environment = new EnvironmentMapping(host.Renderer);

            Shaders.DebugShader = new DebugEffect(host.Device, host.Renderer.DefaultEffectPool);
            Shaders.ParticleShader = new StaticParticleEffect(host.Device, host.Renderer.DefaultEffectPool);
            // Not a new effect: the common shader is the same object as the lighting material, so
            // parameter changes made through either field affect both, and the renderer gets that
            // same object below.
            Shaders.CommonShader = Materials.LightingTexturing;
            Shaders.Gui2DShader = new GuiEffect(host.Device);
            Shaders.Gui3DShader = new Gui3DEffect(host.Device);
            // Fixed default lighting for 3D GUI drawing: gray ambient, white diffuse, light along
            // Vector3.Backward, which is (0, 0, 1).
            Shaders.Gui3DShader.AmbientLightColor = Color.Gray.ToVector4();
            Shaders.Gui3DShader.DiffuseLightColor = Color.White.ToVector4();
            Shaders.Gui3DShader.LightDirection = Vector3.Backward;
            host.Renderer.CommonShader = Shaders.CommonShader;
        }

        /// <summary>
        /// Holder of material effect instances; its fields stay null until the Factory constructor
        /// assigns them.
        /// </summary>
        public class MaterialList
        {
            public LightingTextureEffect LightingTexturing;
            public DefaultMaterialEffect DefaultMaterial;
            public SkyCubeTexturing SkyCubeTexturing;
            public AnisotropyTexturing Anisotropy;
            public EnvironmentMapping Environment;
        }

        /// <summary>
        /// Holder of shader effects; the content manager is only stored, and the effect fields are
        /// filled by the Factory constructor.
        /// </summary>
        public class ShaderList
        {
            private ContentManager manager;

            public DebugEffect DebugShader;
            public StaticParticleEffect ParticleShader;
            public CommonEffect CommonShader;
            public GuiEffect Gui2DShader;
            public Gui3DEffect Gui3DShader;

            public ShaderList(ContentManager content)
            {
                manager = content;
            }
        }

        /// <summary>
        /// Loads or creates textures on the host's device and tags each with the asset name or
        /// color it came from.
        /// </summary>
        public class TextureList
        {
            private ContentManager manager;
            private RenderAdapter render;

            internal TextureList(RenderHost host)
            {
                manager = host.ContentManager;
                render = host.Renderer;
            }

            /// <summary>
            /// Joins the content root and the asset name with a backslash: root "Content" and name
            /// "sky.dds" give "Content\sky.dds".
            /// </summary>
            private string DdsFile(string name)
            {
                return manager.RootDirectory + @"\" + name;
            }

            /// <summary>
            /// A name ending in .dds, in any letter case, is read from that file path on the
            /// device, outside the content pipeline; any other name goes to ContentManager.Load.
            /// Either way Tag is set to the name exactly as passed. A null name throws at
            /// ToLowerInvariant.
            /// </summary>
            public Texture2D Load(string assetName)
            {
                Texture2D tx = null;

                if (assetName.ToLowerInvariant().EndsWith(".dds"))
                    tx = Texture2D.FromFile(render.Device, DdsFile(assetName));
                else tx = manager.Load<Texture2D>(assetName);

                tx.Tag = assetName;

                return tx;
            }

            /// <summary>
            /// Same rule as Load, for cube maps: .dds names are read from disk, all others through
            /// the content manager, and Tag gets the name.
            /// </summary>
            public TextureCube LoadCube(string assetName)
            {
                TextureCube tx = null;

                if (assetName.ToLowerInvariant().EndsWith(".dds"))
                    tx = TextureCube.FromFile(render.Device, DdsFile(assetName));
                else tx = manager.Load<TextureCube>(assetName);

                tx.Tag = assetName;

                return tx;
            }

            /// <summary>
            /// Loads through Load, so the .dds rule applies, then sets the map's renderer field to
            /// this list's renderer.
            /// </summary>
            public TextureMap LoadMap(string assetName)
            {
                Texture2D tx = Load(assetName);

                return new TextureMap(tx) { renderer = render };
            }

            public DiffuseTexture CreateDiffuseTexture(string assetName)
            {
                Texture2D tx = Load(assetName);
                return new DiffuseTexture(tx);
            }

            /// <summary>
            /// Converts the Vector4, with components in 0..1, to a Color and defers to the Color
            /// overload.
            /// </summary>
            public DiffuseTexture CreateSolidDiffuseTexture(int w, int h, Vector4 color)
            {
                return CreateSolidDiffuseTexture(w, h, new Color(color));
            }

            /// <summary>
            /// Creates a w by h texture with one level and fills every texel with the same color;
            /// for 4 by 2 that is an 8-element array. Tag holds the color's string form instead of
            /// a file name.
            /// </summary>
            public DiffuseTexture CreateSolidDiffuseTexture(int w, int h, Color color)
            {
                Texture2D tx = new Texture2D(render.Device, w, h, 1, ResourceUsage.AutoGenerateMipMap, SurfaceFormat.Color, ResourceManagementMode.Automatic);
                Color[] data = new Color[w * h];
                
                for (int i = 0; i < data.Length; i++)
                    data[i] = color;

                tx.SetData<Color>(data);
                tx.Tag = color.ToString();
                return new DiffuseTexture(tx);
            }
        }

        /// <summary>
        /// Builds Geometry objects from content models or from procedural sphere and box shapes,
        /// and wraps them as VisualGeometry.
        /// </summary>
        public class GeometryList
        {
            private ContentManager manager;
            private GraphicsDeviceManager DeviceManager;

            internal GeometryList(ContentManager content, GraphicsDeviceManager deviceMan)
            {
                manager = content;
                DeviceManager = deviceMan;
            }

            #region Helpers

            /// <summary>
            /// Reads only the first mesh of the model and the counts of its first mesh part. Every
            /// vertex position and the bounding sphere are scaled by scale, and the bounding box is
            /// derived from the scaled sphere. The vertex buffer's bytes are read as
            /// VertexPositionNormalTexture, so the model must use that 32-byte layout.
            /// </summary>
            public Geometry BuildGeometryFrom(Model model, float scale)
            {
                Geometry geo = new Geometry();
                ModelMesh mesh = model.Meshes[0];
                geo.BSphere = mesh.BoundingSphere;

                // Element count comes from byte size: a 3200-byte buffer gives 3200 / 32 = 100
                // vertices.
                VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[mesh.VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes];
                mesh.VertexBuffer.GetData<VertexPositionNormalTexture>(vertices);
                short[] indices = null;

                // Index width decides the read: 2 bytes per 16-bit index, 4 per 32-bit index. The
                // 32-bit values are cast to short, so both paths end with one short array for
                // SetData.
                if (mesh.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                {
                    indices = new short[mesh.IndexBuffer.SizeInBytes / 2];
                    mesh.IndexBuffer.GetData<short>(indices);
                }
                else
                {
                    int[] temp = new int[mesh.IndexBuffer.SizeInBytes / 4];
                    mesh.IndexBuffer.GetData<int>(temp);
                    indices = new short[temp.Length];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        indices[i] = (short)temp[i];
                    }
                }

                geo.primitiveType = PrimitiveType.TriangleList;
                // Vertex count and stride come from mesh part 0 only, even when the mesh has more
                // parts.
                geo.vertexCount = mesh.MeshParts[0].NumVertices;
                geo.vertexStride = mesh.MeshParts[0].VertexStride;

                for (int i = 0; i < vertices.Length; i++)
                    Vector3.Multiply(ref vertices[i].Position, scale, out vertices[i].Position);

                geo.BSphere.Center *= scale;
                geo.BSphere.Radius *= scale;
                // The box encloses the scaled sphere, so it can be looser than the mesh's own
                // extents.
                geo.BBox = BoundingBox.CreateFromSphere(geo.BSphere);

                // Triangle count is the index count divided by 3, matching the TriangleList set
                // above.
                geo.SetData(vertices, indices, indices.Length / 3);
                return geo;
            }

            /// <summary>
            /// Gets vertices and faces from Build with the poles along Vector3.Backward, the third
            /// axis. It then flattens each face into triangle-list indices: one triangle for a cap
            /// face, two for a quad. Bounds are a sphere of the given radius at the origin and the
            /// cube around it.
            /// </summary>
            public Geometry CreateTexturedSphere(float radius, int nLat, int nLong)
            {
                Geometry geo = new Geometry();

                geo.BSphere = new BoundingSphere(Vector3.Zero, radius);
                geo.BBox = BoundingBox.CreateFromSphere(geo.BSphere);

                SphereGeometry sGeo = Build(radius, nLat, nLong, Vector3.Right, Vector3.Up, Vector3.Backward);

                #region Prepare for Rendering

                geo.primitiveType = PrimitiveType.TriangleList;

                VertexPositionNormalTexture[] vertices = sGeo.vertices;

                // Only an initial capacity; the list grows as faces are added.
                List<short> indexList = new List<short>(2 * nLat * (nLong + 1));

                foreach (SphereFace face in sGeo.faces)
                {
                    // Cap faces come from the three-argument SphereFace constructor and have no
                    // v4; quads carry v4.
                    if (face.VertexCount == 3)
                    {
                        // counter clockwise
                        indexList.Add((short)(face.v3));
                        indexList.Add((short)(face.v2));
                        indexList.Add((short)(face.v1));
                    }
                    else
                    {
                        // counter clockwise
                        indexList.Add((short)(face.v1));
                        indexList.Add((short)(face.v3));
                        indexList.Add((short)(face.v2));

                        // Second half of the quad, sharing the v1-v2 edge with the first triangle.
                        indexList.Add((short)(face.v2));
                        indexList.Add((short)(face.v4.Value));
                        indexList.Add((short)(face.v1));
                    }
                }

                // Indices are 16-bit, so every vertex index must fit in a short; Build makes
                // (nLong + 1) * (nLat + 2) vertices.
                short[] indices = indexList.ToArray();

                int indexCount = indices.Length;

                GraphicsDevice device = DeviceManager.GraphicsDevice;

                VertexBuffer vertexBuffer = new VertexBuffer(device, sGeo.vertices.Length * VertexPositionNormalTexture.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
                IndexBuffer indexBuffer = new IndexBuffer(device, indexCount * 2, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);

                vertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
                indexBuffer.SetData<short>(indices);
                vertexBuffer.Dispose();
                indexBuffer.Dispose();

                // The geometry receives the CPU-side arrays; triangle count is indexCount / 3.
                geo.SetData(vertices, indices, indexCount / 3);
                #endregion
                return geo;
            }

            /// <summary>
            /// Defaults to counter-clockwise winding.
            /// </summary>
            public Geometry CreateTexturedBox(float xx, float yy, float zz)
            {
                return CreateTexturedBox(xx, yy, zz, true);
            }

            /// <summary>
            /// Builds a box centred on the origin with half-extents |xx|, |yy| and |zz|. Arguments
            /// 1, 2, 0.5 give corners (-1, -2, -0.5) and (1, 2, 0.5), and a bounding sphere whose
            /// radius is the length of (1, 2, 0.5). Each of the six faces has its own four
            /// vertices, so normals and texture coordinates stay per face.
            /// </summary>
            public Geometry CreateTexturedBox(float xx, float yy, float zz, bool ccw)
            {
                Geometry geo = new Geometry();

                Vector3 f = new Vector3(Math.Abs(xx), Math.Abs(yy), Math.Abs(zz));
                BoundingBox bbox = new BoundingBox(-f, f);
                BoundingSphere bsph = BoundingSphere.CreateFromBoundingBox(bbox);
                // Every normal below is multiplied by -1, so each face's normal points toward the
                // box centre: the -Z face's (0, 0, -1) becomes (0, 0, 1).
                float normalMul = -1f;

                geo.BBox = bbox;
                geo.BSphere = bsph;

                geo.primitiveType = PrimitiveType.TriangleList;

                // Four vertices per face, in this order: 0-3 at -Z, 4-7 at +Z, 8-11 at -Y, 12-15
                // at +Y, 16-19 at -X, 20-23 at +X.
                VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[24];

                vertices[0].Position = new Vector3(f.X, -f.Y, -f.Z);
                vertices[0].Normal = new Vector3(0.0f, 0.0f, -1.0f) * normalMul;
                vertices[0].TextureCoordinate.X = 1.0f;
                vertices[0].TextureCoordinate.Y = 1.0f;
                vertices[1].Position = new Vector3(f.X, f.Y, -f.Z);
                vertices[1].Normal = new Vector3(0.0f, 0.0f, -1.0f) * normalMul;
                vertices[1].TextureCoordinate.X = 1.0f;
                vertices[1].TextureCoordinate.Y = 0.0f;
                vertices[2].Position = new Vector3(-f.X, f.Y, -f.Z);
                vertices[2].Normal = new Vector3(0.0f, 0.0f, -1.0f) * normalMul;
                vertices[2].TextureCoordinate.X = 0.0f;
                vertices[2].TextureCoordinate.Y = 0.0f;
                vertices[3].Position = new Vector3(-f.X, -f.Y, -f.Z);
                vertices[3].Normal = new Vector3(0.0f, 0.0f, -1.0f) * normalMul;
                vertices[3].TextureCoordinate.X = 0.0f;
                vertices[3].TextureCoordinate.Y = 1.0f;

                vertices[4].Position = new Vector3(-f.X, -f.Y, f.Z);
                vertices[4].Normal = new Vector3(0.0f, 0.0f, 1.0f) * normalMul;
                vertices[4].TextureCoordinate.X = 1.0f;
                vertices[4].TextureCoordinate.Y = 1.0f;
                vertices[5].Position = new Vector3(-f.X, f.Y, f.Z);
                vertices[5].Normal = new Vector3(0.0f, 0.0f, 1.0f) * normalMul;
                vertices[5].TextureCoordinate.X = 1.0f;
                vertices[5].TextureCoordinate.Y = 0.0f;
                vertices[6].Position = new Vector3(f.X, f.Y, f.Z);
                vertices[6].Normal = new Vector3(0.0f, 0.0f, 1.0f) * normalMul;
                vertices[6].TextureCoordinate.X = 0.0f;
                vertices[6].TextureCoordinate.Y = 0.0f;
                vertices[7].Position = new Vector3(f.X, -f.Y, f.Z);
                vertices[7].Normal = new Vector3(0.0f, 0.0f, 1.0f) * normalMul;
                vertices[7].TextureCoordinate.X = 0.0f;
                vertices[7].TextureCoordinate.Y = 1.0f;

                vertices[8].Position = new Vector3(-f.X, -f.Y, -f.Z);
                vertices[8].Normal = new Vector3(0.0f, -1.0f, 0.0f) * normalMul;
                vertices[8].TextureCoordinate.X = 1.0f;
                vertices[8].TextureCoordinate.Y = 0.0f;
                vertices[9].Position = new Vector3(-f.X, -f.Y, f.Z);
                vertices[9].Normal = new Vector3(0.0f, -1.0f, 0.0f) * normalMul;
                vertices[9].TextureCoordinate.X = 1.0f;
                vertices[9].TextureCoordinate.Y = 1.0f;
                vertices[10].Position = new Vector3(f.X, -f.Y, f.Z);
                vertices[10].Normal = new Vector3(0.0f, -1.0f, 0.0f) * normalMul;
                vertices[10].TextureCoordinate.X = 0.0f;
                vertices[10].TextureCoordinate.Y = 1.0f;
                vertices[11].Position = new Vector3(f.X, -f.Y, -f.Z);
                vertices[11].Normal = new Vector3(0.0f, -1.0f, 0.0f) * normalMul;
                vertices[11].TextureCoordinate.X = 0.0f;
                vertices[11].TextureCoordinate.Y = 0.0f;

                vertices[12].Position = new Vector3(f.X, f.Y, -f.Z);
                vertices[12].Normal = new Vector3(0.0f, 1.0f, 0.0f) * normalMul;
                vertices[12].TextureCoordinate.X = 0.0f;
                vertices[12].TextureCoordinate.Y = 0.0f;
                vertices[13].Position = new Vector3(f.X, f.Y, f.Z);
                vertices[13].Normal = new Vector3(0.0f, 1.0f, 0.0f) * normalMul;
                vertices[13].TextureCoordinate.X = 0.0f;
                vertices[13].TextureCoordinate.Y = 1.0f;
                vertices[14].Position = new Vector3(-f.X, f.Y, f.Z);
                vertices[14].Normal = new Vector3(0.0f, 1.0f, 0.0f) * normalMul;
                vertices[14].TextureCoordinate.X = 1.0f;
                vertices[14].TextureCoordinate.Y = 1.0f;
                vertices[15].Position = new Vector3(-f.X, f.Y, -f.Z);
                vertices[15].Normal = new Vector3(0.0f, 1.0f, 0.0f) * normalMul;
                vertices[15].TextureCoordinate.X = 1.0f;
                vertices[15].TextureCoordinate.Y = 0.0f;

                vertices[16].Position = new Vector3(-f.X, f.Y, -f.Z);
                vertices[16].Normal = new Vector3(-1.0f, 0.0f, 0.0f) * normalMul;
                vertices[16].TextureCoordinate.X = 0.0f;
                vertices[16].TextureCoordinate.Y = 0.0f;
                vertices[17].Position = new Vector3(-f.X, f.Y, f.Z);
                vertices[17].Normal = new Vector3(-1.0f, 0.0f, 0.0f) * normalMul;
                vertices[17].TextureCoordinate.X = 0.0f;
                vertices[17].TextureCoordinate.Y = 1.0f;
                vertices[18].Position = new Vector3(-f.X, -f.Y, f.Z);
                vertices[18].Normal = new Vector3(-1.0f, 0.0f, 0.0f) * normalMul;
                vertices[18].TextureCoordinate.X = 1.0f;
                vertices[18].TextureCoordinate.Y = 1.0f;
                vertices[19].Position = new Vector3(-f.X, -f.Y, -f.Z);
                vertices[19].Normal = new Vector3(-1.0f, 0.0f, 0.0f) * normalMul;
                vertices[19].TextureCoordinate.X = 1.0f;
                vertices[19].TextureCoordinate.Y = 0.0f;

                vertices[20].Position = new Vector3(f.X, -f.Y, -f.Z);
                vertices[20].Normal = new Vector3(1.0f, 0.0f, 0.0f) * normalMul;
                vertices[20].TextureCoordinate.X = 0.0f;
                vertices[20].TextureCoordinate.Y = 0.0f;
                vertices[21].Position = new Vector3(f.X, -f.Y, f.Z);
                vertices[21].Normal = new Vector3(1.0f, 0.0f, 0.0f) * normalMul;
                vertices[21].TextureCoordinate.X = 0.0f;
                vertices[21].TextureCoordinate.Y = 1.0f;
                vertices[22].Position = new Vector3(f.X, f.Y, f.Z);
                vertices[22].Normal = new Vector3(1.0f, 0.0f, 0.0f) * normalMul;
                vertices[22].TextureCoordinate.X = 1.0f;
                vertices[22].TextureCoordinate.Y = 1.0f;
                vertices[23].Position = new Vector3(f.X, f.Y, -f.Z);
                vertices[23].Normal = new Vector3(1.0f, 0.0f, 0.0f) * normalMul;
                vertices[23].TextureCoordinate.X = 1.0f;
                vertices[23].TextureCoordinate.Y = 0.0f;

                // Six faces, two triangles each, three indices per triangle.
                short[] indices = new short[36];

                if (ccw)
                {
                    // Face i uses vertices 4i to 4i+3 as triangles (4i, 4i+1, 4i+2) and (4i+2,
                    // 4i+3, 4i); for face 1 that is 4, 5, 6 and 6, 7, 4.
                    for (int i = 0; i < 6; i++)
                    {
                        // counter clockwise
                        indices[i * 6] = (short)(i * 4);
                        indices[i * 6 + 1] = (short)(i * 4 + 1);
                        indices[i * 6 + 2] = (short)(i * 4 + 2);
                        indices[i * 6 + 3] = (short)(i * 4 + 2);
                        indices[i * 6 + 4] = (short)(i * 4 + 3);
                        indices[i * 6 + 5] = (short)(i * 4);
                    }
                }
                else
                {
                    // Same triangles with the second and third index of each swapped, which
                    // reverses the winding: face 0 becomes 0, 2, 1 and 2, 0, 3.
                    for (int i = 0; i < 6; i++)
                    {
                        indices[i * 6] = (short)(i * 4);
                        indices[i * 6 + 2] = (short)(i * 4 + 1);
                        indices[i * 6 + 1] = (short)(i * 4 + 2);
                        indices[i * 6 + 3] = (short)(i * 4 + 2);
                        indices[i * 6 + 5] = (short)(i * 4 + 3);
                        indices[i * 6 + 4] = (short)(i * 4);
                    }
                }

                // The vertices pass through Geometry.SetSphericalTexture after their explicit
                // coordinates are set and before SetData.
                Geometry.SetSphericalTexture(vertices);

                // 12 triangles: two per face.
                geo.SetData(vertices, indices, 12);
                return geo;
            }

            /// <summary>
            /// Loads a Model through the content manager, keeps only its first mesh scaled by
            /// scale, and wraps the result as VisualGeometry.
            /// </summary>
            public VisualGeometry Load(string assetName, float scale)
            {
                Model model = manager.Load<Model>(assetName);
                Geometry geo = BuildGeometryFrom(model, scale);
                return new VisualGeometry(geo);
            }

            /// <summary>
            /// The Sphere and Box methods wrap the matching Create method's Geometry in a
            /// VisualGeometry, with no other change.
            /// </summary>
            public VisualGeometry Sphere(float radius, int nLat, int nLong)
            {
                Geometry geo = CreateTexturedSphere(radius, nLat, nLong);
                return new VisualGeometry(geo);
            }
            public VisualGeometry Box(float xx, float yy, float zz)
            {
                Geometry geo = CreateTexturedBox(xx, yy, zz);
                return new VisualGeometry(geo);
            }

            public VisualGeometry Box(float xx, float yy, float zz, bool ccw)
            {
                Geometry geo = CreateTexturedBox(xx, yy, zz, ccw);
                return new VisualGeometry(geo);
            }
            #endregion

            #region Primitive Building

            /// <summary>
            /// Intermediate result of Build: the vertex grid and a face list that mixes triangles
            /// and quads.
            /// </summary>
            class SphereGeometry
            {
                internal List<SphereFace> faces;
                internal VertexPositionNormalTexture[] vertices;

                /// <summary>
                /// Counts triangles, not faces, since a quad adds two. With 9 columns and 6 rows
                /// after Build's adjustments this is 16 cap triangles plus 24 quads, 64 in all.
                /// </summary>
                public int FacesCount
                {
                    get
                    {
                        int total = 0;
                        foreach (var x in faces)
                        {
                            if (x.VertexCount == 3)
                                total++;
                            else total += 2;
                        }
                        return total;
                    }
                }
            }

            /// <summary>
            /// Holds three or four vertex indices; v4 has a value only for quads.
            /// </summary>
            public class SphereFace
            {
                public int v1, v2, v3;
                public int? v4;

                public int VertexCount
                {
                    get
                    {
                        if (v4.HasValue)
                            return 4;
                        else return 3;
                    }
                }

                /// <summary>
                /// Stores the second argument in v3 and the third in v2, so new SphereFace(a, b, c)
                /// gives v1 = a, v2 = c, v3 = b.
                /// </summary>
                public SphereFace(int p1, int p2, int p3)
                {
                    v1 = p1;
                    v3 = p2;
                    v2 = p3;
                }

                public SphereFace(int p1, int p2, int p3, int p4)
                {
                    v1 = p1;
                    v3 = p2;
                    v2 = p3;
                    v4 = p4;
                }

            }

            /// <summary>
            /// Fills a grid of nLong + 1 columns by nLat + 2 rows. Row 0 collapses to the point at
            /// -radius along axis3 and the last row to +radius along axis3. Quads join the inner
            /// rows and triangles fan into each pole row. Inputs are adjusted first: nLong below 1
            /// becomes 1, nLat below 3 becomes 1, and a negative radius is negated.
            /// </summary>
            private SphereGeometry Build(float radius, int nLat, int nLong, Vector3 axis1, Vector3 axis2, Vector3 axis3)
            {
                if (nLong < 1)
                {
                    nLong = 1;
                }

                if (nLat < 3)
                {
                    nLat = 1;
                }

                if (radius < 0f)
                {
                    radius = -radius;
                }

                // The extra column repeats column 0's position at 2π with u = 0 instead of 1,
                // giving the texture seam its own vertices; the two extra rows are the poles.
                // Example: nLat 4 and nLong 8 become 6 rows and 9 columns, 54 vertices.
                nLong++;
                nLat += 2;
                var nVert = nLong * nLat;
                var vertices = new VertexPositionNormalTexture[nVert];
                List<SphereFace> faces = new List<SphereFace>();

                for (var iLat = 0; iLat < nLat; ++iLat)
                {
                    // Latitude runs from -π/2 at row 0 to π/2 at the last row; sin1 is the offset
                    // along axis3 and cos1 the ring radius. With 3 rows the middle one has a1 = 0
                    // and a ring radius equal to radius.
                    var a1 = (float)(Math.PI * iLat / (nLat - 1) - Math.PI / 2);
                    var sin1 = (float)(radius * Math.Sin(a1));
                    var cos1 = (float)Math.Sqrt(Math.Abs(radius * radius - sin1 * sin1));

                    for (var iLong = 0; iLong < nLong; ++iLong)
                    {
                        // Longitude runs from 0 to 2π across the columns; the ring point is
                        // cos(a2)·axis1 + sin(a2)·axis2, scaled by the ring radius.
                        var a2 = (float)(Math.PI * 2 * iLong) / (nLong - 1);
                        var sin2 = (float)(cos1 * Math.Cos(a2));
                        var cos2 = (float)(cos1 * Math.Sin(a2));
                        var ind = iLong + iLat * nLong;

                        if (ind > nVert)
                        {
                            ind = nVert - 1;
                        }

                        vertices[ind].Position.X = sin2 * axis1.X + cos2 * axis2.X + sin1 * axis3.X;
                        vertices[ind].Position.Y = sin2 * axis1.Y + cos2 * axis2.Y + sin1 * axis3.Y;
                        vertices[ind].Position.Z = sin2 * axis1.Z + cos2 * axis2.Z + sin1 * axis3.Z;

                        // u = 1 - iLong/(nLong - 1) and v = iLat/(nLat - 1), so u falls from 1 to
                        // 0 across the columns and v rises from 0 to 1 across the rows.
                        var mu = (float)iLong / (nLong - 1);
                        var mv = (float)iLat / (nLat - 1);

                        // All vertices of a pole row share one point, so their u is shifted by
                        // half a column. With 9 columns mu moves by 0.5/9 ≈ 0.056, down at row 0
                        // and up at the last row.
                        if (iLat == 0)
                        {
                            mu -= 0.5f / nLong;
                        }
                        else if (iLat == nLat - 1)
                        {
                            mu += 0.5f / nLong;
                        }

                        vertices[ind].TextureCoordinate.X = 1 - mu;
                        vertices[ind].TextureCoordinate.Y = mv;
                        // The normal is the direction of the position from the centre, so it
                        // points outward.
                        var nscale = vertices[ind].Position;
                        nscale.Normalize();
                        vertices[ind].Normal = nscale;
                    }
                }

                // Quads join row iLat to row iLat + 1 for rows 1 to nLat - 3, leaving the pole
                // rows to the cap loops below; 6 rows give quads for the row pairs 1-2, 2-3 and
                // 3-4.
                for (var iLat = 1; iLat < (nLat - 2); ++iLat)
                {
                    for (var iLong = 0; iLong < (nLong - 1); ++iLong)
                    {
                        var v1 = iLong + (iLat * nLong);
                        var v2 = iLong + ((iLat + 1) * nLong);
                        var v3 = ((iLong + 1) % nLong) + (iLat * nLong);
                        var v4 = ((iLong + 1) % nLong) + ((iLat + 1) * nLong);
                        // Through the constructor swap, face.v1 = v2, face.v2 = v3, face.v3 = v4
                        // and face.v4 = v1.
                        var face = new SphereFace(v2, v4, v3, v1);
                        faces.Add(face);
                    }
                }

                // Bottom cap: each triangle joins pole vertex iLong in row 0 with columns iLong
                // and iLong + 1 of row 1.
                for (var iLong = 0; iLong < nLong - 1; ++iLong)
                {
                    var v1 = iLong;
                    var v2 = iLong + 1 + nLong;
                    var v3 = iLong + nLong;
                    var face = new SphereFace(v3, v2, v1);
                    faces.Add(face);
                }

                // Top cap: each triangle joins the pole vertex in the last row with columns iLong
                // and iLong + 1 of the row below it.
                for (var iLong = 0; iLong < nLong - 1; ++iLong)
                {
                    var v1 = iLong + ((nLat - 1) * nLong);
                    var v2 = iLong + ((nLat - 2) * nLong);
                    var v3 = iLong + 1 + ((nLat - 2) * nLong);
                    var face = new SphereFace(v3, v2, v1);
                    faces.Add(face);
                }

                return new SphereGeometry { faces = faces, vertices = vertices };
            }
            #endregion
        }
    }
}
