// Stand-in for XNA's graphics device and resources (Microsoft.Xna.Framework.Graphics). Nothing is
// rasterised: resources hold what is set on them, and a clear of the back buffer paints the window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum SurfaceFormat { Color, Unknown }
    public enum ResourceUsage { None, AutoGenerateMipMap, ResolveTarget }
    public enum ResourceManagementMode { Automatic, Manual }
    public enum PrimitiveType { TriangleList }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum SaveStateMode { None, SaveState }
    public enum CompilerOptions { None }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public SurfaceFormat BackBufferFormat;
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    public class RenderState
    {
        public bool DepthBufferEnable = true;
        public bool DepthBufferWriteEnable = true;
        public bool AlphaBlendEnable;

        internal void CopyTo(RenderState other)
        {
            other.DepthBufferEnable = DepthBufferEnable;
            other.DepthBufferWriteEnable = DepthBufferWriteEnable;
            other.AlphaBlendEnable = AlphaBlendEnable;
        }
    }

    public class GraphicsDevice : IDisposable
    {
        readonly Control window;
        readonly RenderTarget2D[] targets = new RenderTarget2D[4];

        internal GraphicsDevice(Control window)
        {
            this.window = window;
            PresentationParameters = new PresentationParameters
            {
                BackBufferWidth = window.ClientSize.Width,
                BackBufferHeight = window.ClientSize.Height,
                BackBufferFormat = SurfaceFormat.Color
            };
            RenderState = new RenderState();
            SetRenderTarget(0, null);
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// What the device was asked to draw since the back buffer was last cleared, for the tests
        /// to see: each sprite's texture, each text, and each primitive draw's primitive count.
        /// </summary>
        internal readonly List<object> Drawn = new List<object>();

        public void Clear(Color color)
        {
            Clear(ClearOptions.Target, color, 1, 0);
        }

        /// <summary>
        /// Nothing happens here while a render target is bound or when the Target flag is not set,
        /// and depth and stencil are ignored. XNA instead clears the bound target and the depth and
        /// stencil buffers as asked.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            // Only the back buffer is on screen: its colour becomes the window's background.
            if (targets[0] == null && (options & ClearOptions.Target) != 0)
            {
                Drawn.Clear();
                System.Drawing.Color background = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
                if (window.BackColor != background)
                    window.BackColor = background;
            }
        }

        /// <summary>
        /// The viewport follows the target, or the back buffer when the target is null.
        /// </summary>
        public void SetRenderTarget(int index, RenderTarget2D target)
        {
            targets[index] = target;
            if (index == 0)
                Viewport = target == null
                    ? new Viewport { Width = PresentationParameters.BackBufferWidth, Height = PresentationParameters.BackBufferHeight }
                    : new Viewport { Width = target.Width, Height = target.Height };
        }

        public RenderTarget GetRenderTarget(int index)
        {
            return targets[index];
        }

        /// <summary>
        /// Both resolves do nothing here, so a render target's texture never receives pixels,
        /// unlike XNA, which copies the target or back buffer into it.
        /// </summary>
        public void ResolveRenderTarget(int index) { }

        public void ResolveBackBuffer(Texture2D destination) { }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices,
            int startIndex, int primitiveCount)
        {
            Drawn.Add(primitiveCount);
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
            short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            Drawn.Add(primitiveCount);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public abstract class GraphicsResource : IDisposable
    {
        Array data;

        protected GraphicsResource(GraphicsDevice device)
        {
            GraphicsDevice = device;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Textures and buffers keep a copy of the data set on them and give it back on GetData.
        /// </summary>
        internal void StoreData<T>(T[] source) { data = (T[])source.Clone(); }

        internal void CopyDataTo<T>(T[] destination)
        {
            if (data != null)
                Array.Copy(data, destination, Math.Min(data.Length, destination.Length));
        }
    }

    public class StateBlock : GraphicsResource
    {
        readonly RenderState saved = new RenderState();

        public StateBlock(GraphicsDevice device) : base(device) { }

        /// <summary>
        /// Capture and Apply copy only the three RenderState flags here, while an XNA state block
        /// records the device's whole state.
        /// </summary>
        public void Capture() { GraphicsDevice.RenderState.CopyTo(saved); }

        public void Apply() { saved.CopyTo(GraphicsDevice.RenderState); }
    }

    public class Texture : GraphicsResource
    {
        internal Texture(GraphicsDevice device) : base(device) { }

        public static Texture FromFile(GraphicsDevice device, string filename)
        {
            return Texture2D.FromFile(device, filename);
        }

        /// <summary>
        /// Reads the file and the width and height in its header (TGA or DDS); other files count
        /// as 1 by 1.
        /// </summary>
        internal static int[] ReadSize(string filename)
        {
            byte[] bytes = File.ReadAllBytes(filename);
            // No pixels are read here, and XNA's FromFile also gives the real size of other image
            // formats. DDS stores height at offset 12 before width at 16, which is why the pair is
            // read in this order.
            if (bytes.Length >= 20 && bytes[0] == 'D' && bytes[1] == 'D' && bytes[2] == 'S')
                return new int[] { BitConverter.ToInt32(bytes, 16), BitConverter.ToInt32(bytes, 12) };
            if (bytes.Length >= 18 && filename.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
                return new int[] { BitConverter.ToUInt16(bytes, 12), BitConverter.ToUInt16(bytes, 14) };
            return new int[] { 1, 1 };
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice device, int width, int height, int numberLevels, ResourceUsage usage,
            SurfaceFormat format, ResourceManagementMode resourceManagementMode)
            : base(device)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct { StoreData(data); }
        public void GetData<T>(T[] data) where T : struct { CopyDataTo(data); }

        public static new Texture2D FromFile(GraphicsDevice device, string filename)
        {
            int[] size = ReadSize(filename);
            return new Texture2D(device, size[0], size[1], 1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Automatic);
        }
    }

    public class TextureCube : Texture
    {
        TextureCube(GraphicsDevice device, int size) : base(device)
        {
            Size = size;
        }

        public int Size { get; private set; }

        public static new TextureCube FromFile(GraphicsDevice device, string filename)
        {
            // The size is taken from the file's width, and no faces are loaded.
            return new TextureCube(device, ReadSize(filename)[0]);
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        protected RenderTarget(GraphicsDevice device, int width, int height) : base(device)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class RenderTarget2D : RenderTarget
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice device, int width, int height, int numberLevels, SurfaceFormat format)
            : base(device, width, height) { }

        /// <summary>
        /// The texture that a resolve of this target fills; the same one on every call.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (texture == null)
                texture = new Texture2D(GraphicsDevice, Width, Height, 1, ResourceUsage.ResolveTarget, SurfaceFormat.Color, ResourceManagementMode.Manual);
            return texture;
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        /// <summary>
        /// Only a private constructor exists here, so no depth buffer can be made, while XNA offers
        /// a public one.
        /// </summary>
        DepthStencilBuffer(GraphicsDevice device) : base(device) { }
    }

    public class VertexBuffer : GraphicsResource
    {
        public VertexBuffer(GraphicsDevice device, int sizeInBytes, ResourceUsage usage, ResourceManagementMode mode)
            : base(device)
        {
            SizeInBytes = sizeInBytes;
        }

        public int SizeInBytes { get; private set; }
        public void SetData<T>(T[] data) where T : struct { StoreData(data); }
        public void GetData<T>(T[] data) where T : struct { CopyDataTo(data); }
    }

    public class IndexBuffer : GraphicsResource
    {
        public IndexBuffer(GraphicsDevice device, int sizeInBytes, ResourceUsage usage, ResourceManagementMode mode, IndexElementSize elementSize)
            : base(device)
        {
            SizeInBytes = sizeInBytes;
            IndexElementSize = elementSize;
        }

        public int SizeInBytes { get; private set; }
        public IndexElementSize IndexElementSize { get; private set; }
        public void SetData<T>(T[] data) where T : struct { StoreData(data); }
        public void GetData<T>(T[] data) where T : struct { CopyDataTo(data); }
    }

    public struct VertexElement { }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) : base(device) { }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public const int SizeInBytes = 32;
        /// <summary>
        /// The three elements are empty here, and VertexDeclaration ignores them; XNA's elements
        /// give each field's offset, format and usage.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[3];
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public const int SizeInBytes = 24;
        public static readonly VertexElement[] VertexElements = new VertexElement[3];
    }
}
