using System;
using System.IO;

namespace Daybreak.Core
{
    /// <summary>
    /// Provides a way to read, write, and manipulate bit fields.
    /// </summary>
    public struct BitField16
    {
        /// <summary>
        /// Holds the 16 flags in the low 16 bits; both constructors cast through ushort, so higher
        /// bits start clear.
        /// </summary>
        int bits;

        public BitField16(Stream stream)
        {
            bits = (ushort)(stream.ReadByte() | (stream.ReadByte() << 8));
        }

        /// <summary>
        /// Needs at least two bytes, low byte first: {0x08, 0x02} sets flags 3 and 9.
        /// </summary>
        public BitField16(byte[] bytes)
        {
            bits = (ushort)(bytes[0] | (bytes[1] << 8));
        }

        /// <summary>
        /// Little-endian, matching the constructors: flags 3 and 9 set gives {0x08, 0x02}.
        /// </summary>
        public byte[] ToArray()
        {
            return new byte[] { 
                (byte)bits,
                (byte)(bits >> 8)
            };
        }

        /// <summary>
        /// Writes the array of bytes in this bit field to a stream.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            stream.WriteByte((byte)bits);
            stream.WriteByte((byte)(bits >> 8));
        }

        /// <summary>
        /// Sets the index to a specified bool value.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The index is out of the arrary's range.</exception>
        public void Set(int index, bool value)
        {
            // Indexes 0 to 15 map directly to bit positions; anything else throws rather than
            // wrapping.
            if (index < 0 || index >= 16)
            {
                throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
            }

            if (value)
            {
                bits |= (1 << (index % 16));
            }
            else
            {
                bits &= ~(1 << (index % 16));
            }
        }

        /// <summary>
        /// Gets the bool at index.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The index is out of the arrary's range.</exception>
        public bool Get(int index)
        {
            if (index < 0 || index >= 16)
            {
                throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
            }

            return ((bits & (1 << (index % 16))) != 0);
        }

    }
}
