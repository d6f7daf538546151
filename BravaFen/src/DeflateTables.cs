/// <summary>
/// Node of a Huffman decoding tree: bit 0 goes Left, bit 1 goes Right.
/// </summary>
internal sealed class HuffmanNode
{
    /// <summary>
    /// A node with IsLeaf set ends a code; Symbol is meaningful only then.
    /// </summary>
    public bool IsLeaf;
    public HuffmanNode Left;
    public HuffmanNode Right;
    public int Symbol;
}

/// <summary>
/// Code of one symbol: its bit length (0 = unused) and its canonical code.
/// </summary>
internal struct HuffmanTable
{
    public int Length;
    public int Code;
}

/// <summary>
/// Decoding trees of one compressed block.
/// </summary>
internal sealed class BlockTables
{
    public HuffmanNode LiteralTree;
    public HuffmanNode DistanceTree;
}

/// <summary>
/// The constant tables of RFC 1951 and the canonical Huffman code construction.
/// </summary>
internal static class DeflateTables
{
    /// <summary>
    /// Indexed by length symbol minus 257, so these 29 entries cover symbols 257..285.
    /// </summary>
    private static readonly int[] LengthBase = new int[]
    {
        3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
        35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
    };

    private static readonly int[] LengthExtraBits = new int[]
    {
        0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
        3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
    };

    /// <summary>
    /// Indexed directly by distance symbol 0..29; a distance is its base plus the value of its
    /// extra bits, e.g. symbol 4 covers 5..6 with one extra bit.
    /// </summary>
    public static readonly int[] DistanceBase = new int[]
    {
        1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
        257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
    };

    public static readonly int[] DistanceExtraBits = new int[]
    {
        0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
        7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
    };

    /// <summary>
    /// Order in which the lengths of the code length code are stored in a dynamic block header.
    /// </summary>
    public static readonly int[] CodeLengthOrder = new int[]
    {
        16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15
    };

    /// <summary>
    /// Trees of the fixed-code blocks (RFC 1951 3.2.6).
    /// </summary>
    public static readonly BlockTables FixedTables = CreateFixedTables();

    private static BlockTables CreateFixedTables()
    {
        int[] literalLengths = new int[288];
        for (int i = 0; i < 288; i++)
        {
            // Fixed literal/length lengths: 0..143 get 8 bits, 144..255 get 9, 256..279 get 7,
            // 280..287 get 8.
            literalLengths[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
        }
        int[] distanceLengths = new int[30];
        for (int i = 0; i < 30; i++)
        {
            distanceLengths[i] = 5;
        }
        return CreateTables(CreateCodes(literalLengths), CreateCodes(distanceLengths));
    }

    public static BlockTables CreateTables(HuffmanTable[] literalCodes, HuffmanTable[] distanceCodes)
    {
        return new BlockTables
        {
            LiteralTree = BuildTree(literalCodes),
            DistanceTree = BuildTree(distanceCodes)
        };
    }

    /// <summary>
    /// Base length and number of extra bits of a length symbol (257..285).
    /// </summary>
    public static void GetLengthBase(int symbol, out int baseLength, out int extraBits)
    {
        // Symbol 257 maps to entry 0 (length 3, no extra bits) and 285 to entry 28 (length 258); a
        // symbol outside 257..285 throws IndexOutOfRangeException.
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    /// <summary>
    /// Canonical codes for the given code lengths.
    /// </summary>
    public static HuffmanTable[] CreateCodes(int[] lengths)
    {
        HuffmanTable[] codes = new HuffmanTable[lengths.Length];
        for (int i = 0; i < lengths.Length; i++)
        {
            codes[i].Length = lengths[i];
        }
        AssignCodes(codes);
        return codes;
    }

    /// <summary>
    /// Assigns the canonical code to every entry from its length (RFC 1951 3.2.2).
    /// </summary>
    public static void AssignCodes(HuffmanTable[] codes)
    {
        int maxLength = 0;
        foreach (HuffmanTable entry in codes)
        {
            maxLength = System.Math.Max(maxLength, entry.Length);
        }
        // With all lengths zero maxLength stays 0 and no code is assigned.
        int[] lengthCount = new int[maxLength + 1];
        foreach (HuffmanTable entry in codes)
        {
            lengthCount[entry.Length]++;
        }
        // Unused symbols were counted in slot 0 above but must not advance the codes.
        lengthCount[0] = 0;
        int[] nextCode = new int[maxLength + 1];
        int code = 0;
        for (int bits = 1; bits <= maxLength; bits++)
        {
            // Example: lengths {2, 1, 3, 3} give counts 1, 1, 2 for 1..3 bits and first codes 0,
            // 2, 6, so symbol 1 gets 0, symbol 0 gets 10, symbols 2 and 3 get 110 and 111.
            code = (code + lengthCount[bits - 1]) << 1;
            nextCode[bits] = code;
        }
        for (int i = 0; i < codes.Length; i++)
        {
            int length = codes[i].Length;
            if (length != 0)
            {
                // Codes of the same length rise with the symbol index.
                codes[i].Code = nextCode[length]++;
            }
        }
    }

    /// <summary>
    /// Decoding tree of the given codes, most significant code bit first.
    /// </summary>
    public static HuffmanNode BuildTree(HuffmanTable[] codes)
    {
        // The root itself never holds a symbol; if every length is zero it has no children.
        HuffmanNode root = new HuffmanNode();
        for (int symbol = 0; symbol < codes.Length; symbol++)
        {
            int length = codes[symbol].Length;
            if (length == 0)
            {
                continue;
            }
            HuffmanNode node = root;
            // Code bits are walked from the most significant one, the order in which they are
            // packed in the stream.
            for (int bit = length - 1; bit >= 0; bit--)
            {
                if (((codes[symbol].Code >> bit) & 1) != 0)
                {
                    // Existing nodes are reused, so codes sharing a prefix share a path.
                    node = node.Right ?? (node.Right = new HuffmanNode());
                }
                else
                {
                    node = node.Left ?? (node.Left = new HuffmanNode());
                }
            }
            node.IsLeaf = true;
            node.Symbol = symbol;
        }
        return root;
    }
}
