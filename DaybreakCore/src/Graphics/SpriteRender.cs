/*
 * Batches textured, tinted and optionally rotated screen-space quads into a fixed buffer of 512
 * vertices, then draws them with a SpriteRenderEffect and, if one is set, a second custom effect.
 * Every Draw overload ends up in the full Draw. That method appends four corner vertices and
 * rotates them about a pivot, and a shared index table turns each group of four vertices into two
 * triangles. A change of texture, blend mode or custom effect first calls Flush, so queued sprites
 * are drawn with the old settings. Flush also runs when the buffer fills. Quads queued after the
 * last automatic flush reach the device only when Flush is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Resources;

namespace Daybreak.Core.Graphics
{
    public class SpriteRender
    {
        protected GraphicsDevice _graphicsDevice;
        protected VertexDeclaration _vertexDeclaration;
        protected VertexPositionColorTexture[] _vertices;
        /// <summary>
        /// Fixed index pattern, six entries per quad, built once in the constructor and never
        /// rewritten while batching.
        /// </summary>
        protected short[] _indices;
        /// <summary>
        /// Each Draw adds exactly four vertices and Flush resets the count to zero, so the count
        /// stays a multiple of four and a flush at 512 never splits a quad.
        /// </summary>
        protected int _vertexCount = 0;
        protected Matrix _worldMatrix;
        protected Matrix _viewMatrix;
        protected Matrix _projectionMatrix;
        protected SpriteRenderEffect _renderEffect;
        /// <summary>
        /// Optional second effect whose passes run inside each pass of _renderEffect; when it is
        /// null, _renderEffect draws alone.
        /// </summary>
        protected Effect _customEffect;
        private Color[] _whiteColors;
        /// <summary>
        /// One buffer reused by CustomColors and overwritten on every single-color Draw. This works
        /// because Draw copies the colors into vertices at once.
        /// </summary>
        private Color[] _customColors;
        /// <summary>
        /// Texture of the queued batch; CalculateUV also uses its size.
        /// </summary>
        protected Texture2D _spriteTexture;
        private SpriteBlendMode _blendMode;

        public Effect CustomEffect
        {
            get { return _customEffect; }
            set
            {
                if (_customEffect != value)
                {
                    // Flush before the swap so quads already queued are drawn with the effect they
                    // were queued under.
                    Flush();
                    _customEffect = value;
                }
            }
        }

        public SpriteBlendMode BlendMode
        {
            get { return _blendMode; }
            set 
            {
                if (_blendMode != value)
                {
                    Flush();

                    // Maps the mode to a technique name in the render effect. A value outside
                    // these three is still stored but leaves the technique unchanged.
                    switch (value)
                    {
                        case SpriteBlendMode.AlphaBlend: _renderEffect.CurrentTechnique = _renderEffect.Techniques["AlphaBlend"]; break;
                        case SpriteBlendMode.Additive: _renderEffect.CurrentTechnique = _renderEffect.Techniques["Additive"]; break;
                        case SpriteBlendMode.None:  _renderEffect.CurrentTechnique = _renderEffect.Techniques["NoBlend"]; break;
                    }

                    _blendMode = value;
                }
            }
        }

        public SpriteRender(GraphicsDevice graphicsDevice)
        {
            _graphicsDevice = graphicsDevice;

            _vertices = new VertexPositionColorTexture[512];
            // 512 vertices hold 128 quads, and 512 * 3 / 2 = 768 indices gives each quad six.
            _indices = new short[_vertices.Length * 3 / 2];
            _customColors = new Color[4];
            _whiteColors = new Color[4];
            _whiteColors[0] = Color.White;
            _whiteColors[1] = Color.White;
            _whiteColors[2] = Color.White;
            _whiteColors[3] = Color.White;

            for (int index = 0; index < _vertices.Length; index++) _vertices[index] = new VertexPositionColorTexture();

            // Corners run top-left, top-right, bottom-right, bottom-left and split into triangles
            // 0-1-2 and 0-2-3. For example, the second quad starts at index 6 with vertex 4 and
            // gets 4,5,6,4,6,7. Short indices are enough because the largest vertex is 511.
            for (short index = 0, currentVertice = 0; index < _indices.Length; index += 6, currentVertice += 4)
            {
                _indices[index] = currentVertice;
                _indices[index + 1] = (short)(currentVertice + 1);
                _indices[index + 2] = (short)(currentVertice + 2);
                _indices[index + 3] = currentVertice;
                _indices[index + 4] = (short)(currentVertice + 2);
                _indices[index + 5] = (short)(currentVertice + 3);
            }

            _vertexDeclaration = new VertexDeclaration(_graphicsDevice, VertexPositionColorTexture.VertexElements);
            // The effect must exist before the BlendMode setter runs, since the setter assigns its
            // technique. The setter's Flush returns at once because nothing is queued yet.
            _renderEffect = new SpriteRenderEffect(graphicsDevice);
            BlendMode = SpriteBlendMode.AlphaBlend;

            _worldMatrix = Matrix.Identity;
            // The view matrix negates Y and Z, and the projection spans Y from -height to 0. A
            // screen y of 0 therefore lands on the top edge, and y = height, negated to -height,
            // lands on the bottom edge. A vertex z of 0 lies on the near plane.
            _viewMatrix = new Matrix(1, 0, 0, 0, 0, -1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1);
            _projectionMatrix = Matrix.CreateOrthographicOffCenter(0, graphicsDevice.Viewport.Width, -graphicsDevice.Viewport.Height, 0, 0, 1);
        }

        /// <summary>
        /// Fills all four corners with one color and returns the shared buffer rather than a new
        /// array.
        /// </summary>
        private Color[] CustomColors(Color color)
        {
            _customColors[0] = color;
            _customColors[1] = color;
            _customColors[2] = color;
            _customColors[3] = color;
            return _customColors;
        }

        #region Draw

        /// <summary>
        /// Position overloads without a source rectangle take the whole texture's size, while
        /// rectangle overloads stretch to the destination. Positions are truncated to whole pixels.
        /// </summary>
        public bool Draw(Texture2D texture, Vector2 position) { return Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, _whiteColors, 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Rectangle destination) { return Draw(texture, destination, null, _whiteColors, 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Vector2 position, float rotation, Vector2 origin) { return Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, _whiteColors, rotation, origin); }
        public bool Draw(Texture2D texture, Rectangle destination, float rotation, Vector2 origin) { return Draw(texture, destination, null, _whiteColors, rotation, origin); }

        /// <summary>
        /// Single-color overloads go through CustomColors. Color[] overloads pass the array
        /// straight through, and Draw rejects it unless it holds four corner colors in top-left,
        /// top-right, bottom-right, bottom-left order.
        /// </summary>
        public bool Draw(Texture2D texture, Vector2 position, Color color) { return Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, CustomColors(color), 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Vector2 position, Color[] color) { return Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, color, 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Rectangle destination, Color color) { return Draw(texture, destination, null, CustomColors(color), 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Rectangle destination, Color[] color) { return Draw(texture, destination, null, color, 0, Vector2.Zero); }

        /// <summary>
        /// With a source rectangle, position overloads size the quad to the source region at scale
        /// 1 rather than to the full texture.
        /// </summary>
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color) { return Draw(texture, CalculateDestinationRectangle(position, 1, texture, source), source, CustomColors(color), 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color[] color) { return Draw(texture, CalculateDestinationRectangle(position, 1, texture, source), source, color, 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color) { return Draw(texture, destination, source, CustomColors(color), 0, Vector2.Zero); }
        public bool Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color[] color) { return Draw(texture, destination, source, color, 0, Vector2.Zero); }

        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin) { return Draw(texture, CalculateDestinationRectangle(position, 1, texture, source), source, CustomColors(color), rotation, origin); }
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color[] color, float rotation, Vector2 origin) { return Draw(texture, CalculateDestinationRectangle(position, 1, texture, source), source, color, rotation, origin); }
        public bool Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color, float rotation, Vector2 origin) { return Draw(texture, destination, source, CustomColors(color), rotation, origin); }

        //Scalers
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale) { return Draw(texture, CalculateDestinationRectangle(position, scale, texture, source), source, CustomColors(color), rotation, origin); }
        /// <summary>
        /// Scaled overloads multiply the source or texture size; a float scale applies to both
        /// axes.
        /// </summary>
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color[] color, float rotation, Vector2 origin, float scale) { return Draw(texture, CalculateDestinationRectangle(position, scale, texture, source), source, color, rotation, origin); }
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale) { return Draw(texture, CalculateDestinationRectangle(position, scale, texture, source), source, CustomColors(color), rotation, origin); }
        public bool Draw(Texture2D texture, Vector2 position, Rectangle? source, Color[] color, float rotation, Vector2 origin, Vector2 scale) { return Draw(texture, CalculateDestinationRectangle(position, scale, texture, source), source, color, rotation, origin); }

        //The complete thing that calls Flush.
        public bool Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color[] color, float rotation, Vector2 origin)
        {
            // Returns false and queues nothing unless the color array has exactly four entries.
            if (color.Length != 4) return false;
            // The texture swap must happen before the corners are built, because CalculateUV
            // divides by _spriteTexture's size. Done afterward, the UVs would use the previous
            // texture.
            if (_spriteTexture != texture)
            {
                Flush();
                _spriteTexture = texture;
            }            

            // Each corner moves half a pixel up and left, the Direct3D 9 offset that lines texels
            // up with pixels. Without a source the UVs span 0..1. With one, pixel edges are
            // divided by the texture size: a source left of 32 on a 128-wide texture gives u =
            // 0.25.
            _vertices[_vertexCount].Position = new Vector3(destination.Left - 0.5f,destination.Top - 0.5f, 0);
            _vertices[_vertexCount].TextureCoordinate = (!source.HasValue) ? CalculateUV(0,0) : CalculateUV(source.Value.Left, source.Value.Top);
            _vertices[_vertexCount].Color = color[0]; 
            _vertexCount++;

            _vertices[_vertexCount].Position = new Vector3(destination.Right - 0.5f, destination.Top - 0.5f, 0);
            _vertices[_vertexCount].TextureCoordinate = (!source.HasValue) ? CalculateUV(texture.Width, 0) : CalculateUV(source.Value.Right, source.Value.Top);
            _vertices[_vertexCount].Color = color[1];
            _vertexCount++;

            _vertices[_vertexCount].Position = new Vector3(destination.Right - 0.5f, destination.Bottom - 0.5f, 0);
            _vertices[_vertexCount].TextureCoordinate = (!source.HasValue) ? CalculateUV(texture.Width, texture.Height) : CalculateUV(source.Value.Right, source.Value.Bottom);
            _vertices[_vertexCount].Color = color[2];
            _vertexCount++;

            _vertices[_vertexCount].Position = new Vector3(destination.Left - 0.5f, destination.Bottom - 0.5f, 0);
            _vertices[_vertexCount].TextureCoordinate = (!source.HasValue) ? CalculateUV(0, texture.Height) : CalculateUV(source.Value.Left, source.Value.Bottom);
            _vertices[_vertexCount].Color = color[3];
            _vertexCount++;

            uint currentVertex;
            Vector3 vertexOrigin;
            Matrix rotationMatrix;

            //Rotate it properly
            rotationMatrix = Matrix.CreateRotationZ(rotation);
            // The pivot is origin measured from the quad's top-left corner. Origin (16,16) on a
            // 32x32 quad spins it about its center, and a zero origin pivots at the top-left.
            vertexOrigin.X = origin.X;
            vertexOrigin.Y = origin.Y;
            vertexOrigin.Z = 0;
            vertexOrigin += _vertices[_vertexCount - 4].Position;

            // Rotates only the four corners just added: translate to the pivot, rotate about Z,
            // translate back.
            for (currentVertex = (uint)_vertexCount - 4; currentVertex < _vertexCount; currentVertex++)
            {
                Vector3 tweaked = Vector3.Transform(_vertices[currentVertex].Position - vertexOrigin, rotationMatrix);
                _vertices[currentVertex].Position = tweaked + vertexOrigin;
            }

            // Flushes as soon as the buffer is full, so the next Draw always has room for four
            // more corners.
            if (_vertexCount >= _vertices.Length) Flush();
            return true;
        }

        #endregion

        #region Calculaters

        protected Vector2 CalculateUV(float x, float y)
        {
            // Converts texel coordinates to 0..1 UV space using the current batch texture.
            return new Vector2(x / _spriteTexture.Width , y / _spriteTexture.Height);
        }

        protected Rectangle CalculateDestinationRectangle(Vector2 position, float scale, Texture2D texture, Rectangle? source)
        {
            return CalculateDestinationRectangle(position, new Vector2(scale, scale), texture, source);
        }

        protected Rectangle CalculateDestinationRectangle(Vector2 position, Vector2 scale, Texture2D texture, Rectangle? source)
        {
            // Size is truncated after scaling: a 10x7 source at scale 1.5 gives 15x10, because
            // 10.5 drops to 10.
            return new Rectangle((int)position.X, (int)position.Y, (int)((source == null ? texture.Width : source.Value.Width) * scale.X), (int)((source == null ? texture.Height : source.Value.Height) * scale.Y));
        }

        #endregion

        public void Flush()
        {
             // Draws without saving device state.
             Flush(SaveStateMode.None);
        }

        public void Flush(SaveStateMode mode)
        {
            // With nothing queued, returns before touching the device or the effects.
            if (_vertexCount <= 0) return;

            _graphicsDevice.VertexDeclaration = _vertexDeclaration;
            // Vertices are already in screen pixels, so only view and projection are combined.
            _renderEffect.ViewProj = _viewMatrix * _projectionMatrix;
            _renderEffect.DiffuseMap = _spriteTexture;
            _renderEffect.Begin(mode);
            // Each render-effect pass draws the whole batch once per custom-effect pass, or once
            // if there is no custom effect.
            for (int index = 0; index < _renderEffect.CurrentTechnique.Passes.Count; index++)
            {
                _renderEffect.CurrentTechnique.Passes[index].Begin();

                if (_customEffect != null)
                {
                    _customEffect.Begin();

                    for (int effectIndex = 0; effectIndex < _customEffect.CurrentTechnique.Passes.Count; effectIndex++)
                    {
                        _customEffect.CurrentTechnique.Passes[effectIndex].Begin();
                        // vertexCount / 2 primitives, since each four vertices form two triangles;
                        // for example, 12 vertices draw 6 triangles.
                        _graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, _vertices, 0, _vertexCount, _indices, 0, _vertexCount / 2);
                        _customEffect.CurrentTechnique.Passes[effectIndex].End();
                    }

                    _customEffect.End();
                }
                else _graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, _vertices, 0, _vertexCount, _indices, 0, _vertexCount / 2);                

                _renderEffect.CurrentTechnique.Passes[index].End();
            }
            _renderEffect.End();

            // Reset only after drawing. This starts a new batch that keeps the same texture, blend
            // mode and custom effect.
            _vertexCount = 0;
        }
    }
}
