using System;
using System.IO;

namespace ChunkTranslator
{
    /// <summary>
    /// One block: its type byte and its data byte as the file holds them. The high four bits of
    /// the data byte are the block's state (dataHIGH), the low four its light.
    /// </summary>
    public class Block
    {
        public byte BlockType;
        public BlockId blockId;
        public byte BlockData;
        public int dataHIGH;
        public Block(byte type, byte data)
        {
            BlockType = type;
            blockId = (BlockId)type;
            BlockData = data;
            dataHIGH = data >> 4;
        }
    }

    /// <summary>
    /// A chunk of 16 x 16 x 128 blocks as stored in Chunks.dat: a 16-byte header, the blocks
    /// (z fastest, then y, then x) and 256 surface points of four bytes.
    /// </summary>
    public class Chunk
    {
        public const int Size = 16 + 32768 * 2 + 256 * 4;
        byte[] header = new byte[16];
        Block[] blocks = new Block[32768];
        byte[] surface = new byte[1024];

        public Chunk(byte[] data)
        {
            if (data.Length != Size || BitConverter.ToUInt32(data, 0) != 0xDEADBEEF || BitConverter.ToUInt32(data, 4) != 0xFFFFFFFF)
            {
                throw new InvalidDataException("Not a chunk of a Chunks.dat file: its header magic is wrong.");
            }
            Array.Copy(data, header, 16);
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = new Block(data[16 + i * 2], data[17 + i * 2]);
            }
            Array.Copy(data, 16 + 65536, surface, 0, 1024);
        }

        public byte[] ToBytes()
        {
            byte[] data = new byte[Size];
            Array.Copy(header, data, 16);
            for (int i = 0; i < blocks.Length; i++)
            {
                data[16 + i * 2] = blocks[i].BlockType;
                data[17 + i * 2] = blocks[i].BlockData;
            }
            Array.Copy(surface, 0, data, 16 + 65536, 1024);
            return data;
        }

        /// <summary>
        /// The stored block itself, so that a caller's changes are saved with the chunk. x and y
        /// are 0 to 15, z is 0 to 127 upwards.
        /// </summary>
        public Block GetBlock(int x, int y, int z)
        {
            return blocks[x * 2048 + y * 128 + z];
        }

        /// <summary>
        /// Sets the column's surface height to the z of its topmost block that is not air.
        /// </summary>
        public void ComputeSurfaceAt(int x, int y)
        {
            int z = 127;
            while (z > 0 && GetBlock(x, y, z).BlockType == (byte)BlockId.Air)
            {
                z--;
            }
            surface[(x * 16 + y) * 4] = (byte)z;
        }
    }
}
