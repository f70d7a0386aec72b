// Stand-in for XNA's content manager (Microsoft.Xna.Framework.Content): reads plain files in place
// of built content. Load<T> opens RootDirectory/asset plus the extension of T: .mesh (Model: "v" lines
// with position, normal and texture coordinate, "f" lines with three vertex indices), .fx (Effect),
// .tga (Texture2D), .dds (TextureCube), .spritefont (SpriteFont).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        static readonly Dictionary<Type, string> Extensions = new Dictionary<Type, string>
        {
            { typeof(Model), ".mesh" }, { typeof(Effect), ".fx" }, { typeof(Texture2D), ".tga" },
            { typeof(TextureCube), ".dds" }, { typeof(SpriteFont), ".spritefont" }
        };

        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = "";
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>
        /// Loads an asset once; later calls with the same name give the same object.
        /// </summary>
        public T Load<T>(string assetName)
        {
            object asset;
            if (loaded.TryGetValue(assetName, out asset))
                return (T)asset;
            // A type with no extension in the table throws KeyNotFoundException here, while XNA's
            // content manager reports an asset of the wrong type as a ContentLoadException.
            string path = Path.Combine(RootDirectory, assetName + Extensions[typeof(T)]);
            if (!File.Exists(path))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.", new FileNotFoundException(null, path));

            // With no IGraphicsDeviceService in the provider, GetService gives null and reading
            // GraphicsDevice throws NullReferenceException, even for a font, while XNA's content
            // manager reports the missing service with its own exception.
            GraphicsDevice device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            // A SpriteFont comes out as a new empty object whatever its file holds, since the file
            // need only exist, unlike XNA, which reads the font's glyphs from the built asset.
            if (typeof(T) == typeof(Model))
                asset = ReadModel(device, path);
            else if (typeof(T) == typeof(Effect))
                asset = new Effect(device, File.ReadAllBytes(path), CompilerOptions.None, null);
            else if (typeof(T) == typeof(Texture2D))
                asset = Texture2D.FromFile(device, path);
            else if (typeof(T) == typeof(TextureCube))
                asset = TextureCube.FromFile(device, path);
            else
                asset = new SpriteFont();
            loaded.Add(assetName, asset);
            return (T)asset;
        }

        static Model ReadModel(GraphicsDevice device, string path)
        {
            List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
            List<int> indices = new List<int>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || (f[0] != "v" && f[0] != "f"))
                    continue;
                float[] n = new float[f.Length - 1];
                for (int i = 1; i < f.Length; i++)
                    n[i - 1] = float.Parse(f[i], CultureInfo.InvariantCulture);
                if (f[0] == "v")
                    vertices.Add(new VertexPositionNormalTexture
                    {
                        Position = new Vector3(n[0], n[1], n[2]),
                        Normal = new Vector3(n[3], n[4], n[5]),
                        TextureCoordinate = new Vector2(n[6], n[7])
                    });
                else
                    indices.AddRange(new int[] { (int)n[0], (int)n[1], (int)n[2] });
            }

            VertexBuffer vertexBuffer = new VertexBuffer(device, vertices.Count * VertexPositionNormalTexture.SizeInBytes, ResourceUsage.None, ResourceManagementMode.Automatic);
            vertexBuffer.SetData(vertices.ToArray());
            IndexBuffer indexBuffer;
            if (vertices.Count <= short.MaxValue + 1)
            {
                indexBuffer = new IndexBuffer(device, indices.Count * 2, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.SixteenBits);
                indexBuffer.SetData(indices.ConvertAll(i => (short)i).ToArray());
            }
            else
            {
                indexBuffer = new IndexBuffer(device, indices.Count * 4, ResourceUsage.None, ResourceManagementMode.Automatic, IndexElementSize.ThirtyTwoBits);
                indexBuffer.SetData(indices.ToArray());
            }

            // The bounds: the centre of the box around the vertices, out to the farthest one.
            Vector3 min = vertices[0].Position, max = min;
            foreach (VertexPositionNormalTexture v in vertices)
            {
                min = new Vector3(Math.Min(min.X, v.Position.X), Math.Min(min.Y, v.Position.Y), Math.Min(min.Z, v.Position.Z));
                max = new Vector3(Math.Max(max.X, v.Position.X), Math.Max(max.Y, v.Position.Y), Math.Max(max.Z, v.Position.Z));
            }
            Vector3 center = (min + max) * 0.5f;
            float radius = 0;
            foreach (VertexPositionNormalTexture v in vertices)
                radius = Math.Max(radius, Vector3.Distance(center, v.Position));

            ModelMeshPart part = new ModelMeshPart(vertices.Count, VertexPositionNormalTexture.SizeInBytes, indices.Count / 3);
            return new Model(new ModelMesh(new BoundingSphere(center, radius), vertexBuffer, indexBuffer, part));
        }

        /// <summary>
        /// Disposes every loaded asset; the next Load reads the file again.
        /// </summary>
        public void Unload()
        {
            foreach (object asset in loaded.Values)
                if (asset is IDisposable)
                    ((IDisposable)asset).Dispose();
            loaded.Clear();
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
