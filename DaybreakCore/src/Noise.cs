/*
 * A subclass calls Init with a dimension count and a seed before GetNoise. Init fills the gradient
 * table and shuffles the permutation from that seed, so equal seeds give equal noise. GetNoise
 * splits the point into a cell and an offset and smooths the offsets. For each of the 2^n corners,
 * it adds the corner's blend weight times the dot of the corner's gradient with the vector from
 * that corner to the point.
 */
using System;

namespace Daybreak.Core
{
    /// <summary>
    /// Gradient lattice noise in one to four dimensions. Each lattice point gets a random unit
    /// gradient through a seeded permutation; a point's value blends the gradients of its cell's
    /// corners, so it is 0 on lattice points and stays within -1..1.
    /// </summary>
    public class Noise
    {
        /// <summary>
        /// The tables are indexed through a mask of TableSize - 1, so the size must stay a power of
        /// two; 256 gives mask 255.
        /// </summary>
        const int TableSize = 256;

        protected int m_nDimensions;
        private int[] m_nMap = new int[TableSize];
        /// <summary>
        /// One gradient per table entry, with up to four components, one for each dimension.
        /// </summary>
        private float[,] m_fGradients = new float[TableSize, 4];

        public Noise()
        {
        }

        protected void Init(int nDimensions, int nSeed)
        {
            m_nDimensions = nDimensions;
            Random random = new Random(nSeed);

            for (int i = 0; i < TableSize; i++)
            {
                m_nMap[i] = i;
                float length;
                do
                {
                    length = 0;
                    for (int j = 0; j < m_nDimensions; j++)
                    {
                        m_fGradients[i, j] = (float)(random.NextDouble() * 2 - 1);
                        length += m_fGradients[i, j] * m_fGradients[i, j];
                    }
                } while (length == 0);

                length = (float)Math.Sqrt(length);
                for (int j = 0; j < m_nDimensions; j++)
                    m_fGradients[i, j] /= length;
            }

            // Fisher-Yates shuffle of the lattice hash.
            for (int i = TableSize - 1; i > 0; i--)
            {
                // Next(i + 1) returns 0..i, so an element may stay in place, as the shuffle
                // requires.
                int j = random.Next(i + 1);
                int t = m_nMap[i];
                m_nMap[i] = m_nMap[j];
                m_nMap[j] = t;
            }
        }

        public float GetNoise(float[] f)
        {
            int[] cell = new int[4];
            float[] offset = new float[4];
            float[] weight = new float[4];
            for (int i = 0; i < m_nDimensions; i++)
            {
                // Floor, not a cast, so negative coordinates land in the right cell: -0.25 gives
                // cell -1 and offset 0.75.
                cell[i] = (int)Math.Floor(f[i]);
                offset[i] = f[i] - cell[i];
                // Smoothstep, so the blend has no seams at cell borders.
                weight[i] = offset[i] * offset[i] * (3 - 2 * offset[i]);
            }

            float result = 0;
            // Bit i of the corner picks the lower or upper side along axis i; two dimensions give
            // 4 corners and three give 8.
            for (int corner = 0; corner < (1 << m_nDimensions); corner++)
            {
                float blend = 1, dot = 0;
                int hash = 0;
                for (int i = 0; i < m_nDimensions; i++)
                {
                    int bit = (corner >> i) & 1;
                    blend *= bit == 1 ? weight[i] : 1 - weight[i];
                    // The hash chains through the permutation axis by axis. The mask wraps
                    // negative cells, for example -1 & 255 = 255.
                    hash = m_nMap[(hash + cell[i] + bit) & (TableSize - 1)];
                }
                for (int i = 0; i < m_nDimensions; i++)
                    dot += m_fGradients[hash, i] * (offset[i] - ((corner >> i) & 1));
                result += blend * dot;
            }
            return Clamp(-1, 1, result);
        }

        /// <summary>
        /// Argument order is min, max, then the value.
        /// </summary>
        public static float Clamp(float min, float max, float x)
        {
            return x < min ? min : (x > max ? max : x);
        }

        public static float Square(float x)
        {
            return x * x;
        }

        public static float SquareWithSign(float x)
        {
            // Squares while keeping the sign: -0.5 gives -0.25.
            return x * Math.Abs(x);
        }

        public static float SqrtWithSign(float x)
        {
            // Square root of the magnitude with the sign kept: -4 gives -2.
            return x < 0 ? -(float)Math.Sqrt(-x) : (float)Math.Sqrt(x);
        }
    }
}
