/*
 * Pairs an unsigned 32-bit sequence number with a command packet held as a string.
 */
using System;

namespace Daybreak.Core.Net
{
    class ReliableEntry
    {
        public UInt32 SequenceNum;
        public String CommandPacket;
    }
}
