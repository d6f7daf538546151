/*
 * Decompresses a stream made of stored and Huffman-coded blocks and writes the result to another
 * stream. Decompress pulls 4096-byte chunks from an Inflater until its Read returns zero. The
 * Inflater reads block headers and codes through a BitReader that takes bits least-significant
 * first. It copies every byte it produces into a circular OutputWindow so later back-references
 * can copy from it. A match that does not fit in the caller's buffer is kept in pendingLength and
 * distance and finished on the next Read.
 */
using System;
using SIO = System.IO;

internal sealed class InflateHelper
{
    /// <summary>
    /// Read returns fewer bytes than asked only after the last block is done, so a zero result here
    /// means the input is fully decoded.
    /// </summary>
    public static void Decompress(SIO.Stream input, SIO.Stream output)
    {
        byte[] buffer = new byte[4096];
        InflateHelper.Inflater inflater = new InflateHelper.Inflater(input);
        int read;
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    public sealed class Inflater
    {
        /// <summary>
        /// Back-references can reach at most this many bytes back, because only that much earlier
        /// output is kept.
        /// </summary>
        private InflateHelper.OutputWindow window = new InflateHelper.OutputWindow(32769);
        private InflateHelper.BitReader reader;
        private BlockTables tables;
        /// <summary>
        /// A value of -1 means no block is active, which makes Read fetch the next header.
        /// </summary>
        private int blockType = -1;
        private int distance = -1;
        private bool lastBlock;
        private int storedRemaining;
        private bool finished;
        /// <summary>
        /// Bytes of the current match still to be copied because the caller's buffer filled first.
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// Set when symbol 256 is decoded; stored blocks set it at the header so the Huffman branch
        /// of InflateBlock never runs for them.
        /// </summary>
        private bool endOfBlock;

        public Inflater(SIO.Stream input)
        {
            reader = new InflateHelper.BitReader(input);
        }

        /// <summary>
        /// Fills up to count bytes across block boundaries. When InflateBlock returns zero the
        /// current block is exhausted, so blockType is reset and the loop reads the next header.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                // ReadBlockHeader returns false once the block flagged as last has been consumed,
                // which ends decoding.
                while (blockType < 0 && !finished)
                {
                    finished = !ReadBlockHeader();
                }
                if (finished)
                {
                    break;
                }
                int read = InflateBlock(buffer, offset + total, count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    blockType = -1;
                }
            }
            return total;
        }

        private bool ReadBlockHeader()
        {
            if (lastBlock)
            {
                return false;
            }
            // One bit flags the last block and three bits give the type: 4 is stored, 2 uses fixed
            // tables and 6 carries its own code lengths.
            lastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(3);
            if (blockType == 4)
            {
                // A stored block starts on a byte boundary; its 16-bit length is XORed with a
                // fixed mask to get the byte count.
                reader.AlignToByte();
                int length = reader.ReadBits(16) ^ 18788;
                storedRemaining = length;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == 2)
            {
                storedRemaining = 0;
                tables = DeflateTables.FixedTables;
                endOfBlock = false;
            }
            else if (blockType == 6)
            {
                HuffmanTable[] literalCodes;
                HuffmanTable[] distanceCodes;
                ReadDynamicCodes(reader, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                tables = DeflateTables.CreateTables(literalCodes, distanceCodes);
                endOfBlock = false;
            }
            return true;
        }

        /// <summary>
        /// Returns how many bytes were written into buffer. Zero means the block has no more
        /// output.
        /// </summary>
        private int InflateBlock(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == 4)
            {
                if (storedRemaining > 0)
                {
                    // Copies only what fits, so a 5000-byte stored block read with count 4096
                    // leaves 904 bytes for the next call. The bytes also go to the window so later
                    // matches can refer to them.
                    int length = Math.Min(count, storedRemaining);
                    reader.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                // Finishes a match left over from the previous call before decoding new symbols.
                if (pendingLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }
                while (count > 0)
                {
                    // Symbols below 256 are literal bytes, 256 ends the block, and 257 to 285 are
                    // length codes followed by a distance code.
                    int symbol = DecodeSymbol(reader, tables.LiteralTree);
                    endOfBlock = symbol == 256;
                    if (endOfBlock)
                    {
                        break;
                    }
                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count -= 1;
                    }
                    else if (symbol <= 285)
                    {
                        int length = ReadLength(reader, symbol);
                        int matchDistance = ReadDistance(reader, tables.DistanceTree);
                        distance = matchDistance;
                        pendingLength = length;
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            return offset - start;
        }

        /// <summary>
        /// Copies min(pendingLength, count) bytes of the match. When distance is shorter than the
        /// length, the source overlaps the output being made, so a distance-sized chunk is
        /// repeated. Example: the window ends "ab", distance 2, length 5; the chunk "ab" is written
        /// twice, then one "a", giving "ababa". Each piece is appended to the window, so a match
        /// resumed later at the same distance continues the pattern.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(pendingLength, count);
            byte[] chunk = window.CopyLast(distance, Math.Min(length, distance));
            count = count - length;
            pendingLength = pendingLength - length;
            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                length -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, length);
            offset = offset + length;
            window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Discards count bytes in steps of 1024 and returns false if the data ended first.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count = count - read;
            }
            return count <= 0;
        }

        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Walks from the root one bit per level, 1 to the right and 0 to the left, until it
        /// reaches a leaf.
        /// </summary>
        private static int DecodeSymbol(InflateHelper.BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            return node.Symbol;
        }

        /// <summary>
        /// The length code gives a base and a count of extra bits; the extra bits are read as a
        /// plain number and added to the base.
        /// </summary>
        private static int ReadLength(InflateHelper.BitReader reader, int symbol)
        {
            int baseLength;
            int extraBits;
            DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }
            return baseLength;
        }

        private static int ReadDistance(InflateHelper.BitReader reader, HuffmanNode tree)
        {
            int code = DecodeSymbol(reader, tree);
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            return baseDistance + reader.ReadBits(extraBits);
        }

        /// <summary>
        /// The header gives the literal count minus 257 in 5 bits, the distance count minus 1 in 5
        /// bits, and the number of code-length codes minus 4 in 4 bits. For example, 29 in the
        /// first field gives 286 literal codes. Code-length codes left unsent stay at length 0.
        /// </summary>
        private void ReadDynamicCodes(InflateHelper.BitReader reader, out HuffmanTable[] literalCodes, out HuffmanTable[] distanceCodes)
        {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = reader.ReadBits(3);
            }
            HuffmanNode codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateCodes(codeLengths));
            // Literal and distance lengths are read as one sequence, so a repeat code can run
            // across the boundary between them.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literalCodes = new HuffmanTable[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].Length = lengths[i];
            }
            DeflateTables.AssignCodes(literalCodes);
            distanceCodes = new HuffmanTable[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            DeflateTables.AssignCodes(distanceCodes);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths. Symbol 16 repeats the previous length 3 to 6 times, 17
        /// gives 3 to 10 zeros, and 18 gives 11 to 138 zeros. Zeros need no writes because the
        /// array starts zeroed. Each "- 1" offsets the index++ at the end, so 18 with extra bits 5
        /// advances index by exactly 16.
        /// </summary>
        private static int[] ReadCodeLengths(InflateHelper.BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            int index = 0;
            while (index < count)
            {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[index] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int i = 0; i < repeat; i++)
                    {
                        lengths[index + i] = lengths[index - 1];
                    }
                    index += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    index += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    index += zeros - 1;
                }
                index++;
            }
            return lengths;
        }
    }

    /// <summary>
    /// Position counts bits consumed, including bits skipped by alignment and bits from whole
    /// bytes.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitOffset;
        private int bitCount;
        private SIO.Stream stream;
        internal long Position;

        internal BitReader(SIO.Stream input)
        {
            stream = input;
        }

        /// <summary>
        /// Loads whole bytes above the unread bits until enough are held, then masks out count bits
        /// starting at bitOffset. Example: bitOffset 5, bitCount 8, count 6 loads one byte
        /// (bitCount 16), returns bits 5 to 10, then shifts by 11, leaving 5 bits at offset 0. At
        /// end of stream ReadByte gives -1 and the checked cast throws OverflowException.
        /// </summary>
        internal int ReadBits(int count)
        {
            Position = Position + count;
            int needed = count - (bitCount - bitOffset);
            while (needed > 0)
            {
                bitBuffer = bitBuffer | checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
                needed -= 8;
            }
            int result = (int)(bitBuffer >> bitOffset) & (1 << count) - 1;
            bitOffset += count;
            if (bitCount == bitOffset)
            {
                bitCount = bitOffset = 0;
                bitBuffer = 0u;
                return result;
            }
            if (bitOffset >= 8)
            {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return result;
        }

        /// <summary>
        /// Bytes are loaded only as needed, so fewer than 8 unread bits remain here. Dropping them
        /// skips the rest of the current byte, and the next read starts at the stream's next byte.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitOffset)
            {
                Position += bitCount - bitOffset;
            }
            bitCount = bitOffset = 0;
            bitBuffer = 0u;
        }

        /// <summary>
        /// Reads straight from the stream, bypassing the bit buffer, so it relies on a prior
        /// AlignToByte; Position grows by the bytes actually returned times 8.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            Position += read << 3;
        }
    }

    /// <summary>
    /// Circular buffer of the last Size bytes written; position is the next write index.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] buffer;
        private int position;
        internal int Size;
        internal long TotalWritten;

        internal OutputWindow(int size)
        {
            Size = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= Size)
            {
                position = 0;
            }
            TotalWritten++;
        }

        /// <summary>
        /// If count is at least Size, only the last Size bytes are kept. A write that passes the
        /// end is split in two, so with Size 10, position 8 and count 5, two bytes go to 8 and 9,
        /// three go to 0 to 2, and position becomes 3.
        /// </summary>
        internal void Write(byte[] data, int offset, int count)
        {
            TotalWritten += count;
            if (count >= Size)
            {
                Array.Copy(data, offset + count - Size, buffer, 0, Size);
                position = 0;
                return;
            }
            if (position + count > Size)
            {
                int first = Size - position;
                int rest = position + count - Size;
                Array.Copy(data, offset, buffer, position, first);
                Array.Copy(data, offset + first, buffer, 0, rest);
                position = rest;
                return;
            }
            Array.Copy(data, offset, buffer, position, count);
            position += count;
            if (position == Size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Returns length bytes starting distance bytes before position, wrapping from the array's
        /// tail to its start. Example: Size 10, position 3, distance 5 and length 4 give tail 2, so
        /// indices 8, 9, 0 and 1 are copied.
        /// </summary>
        internal byte[] CopyLast(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position < distance)
            {
                int tail = distance - position;
                if (tail >= length)
                {
                    Array.Copy(buffer, Size - tail, result, 0, length);
                    return result;
                }
                Array.Copy(buffer, Size - tail, result, 0, tail);
                Array.Copy(buffer, 0, result, tail, length - tail);
                return result;
            }
            Array.Copy(buffer, position - distance, result, 0, length);
            return result;
        }
    }
}
