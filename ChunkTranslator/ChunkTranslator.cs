using System.Collections.Generic;
using System.IO;

namespace ChunkTranslator
{
    /// <summary>
    /// A chunk's place in the directory of Chunks.dat. chunk stays null until the chunk is loaded.
    /// </summary>
    public class DirectoryEntry
    {
        public int chunkX, chunkY, offset;
        public Chunk chunk;
        public bool modified;
        public DirectoryEntry(int chunkX, int chunkY, int offset)
        {
            this.chunkX = chunkX;
            this.chunkY = chunkY;
            this.offset = offset;
        }
    }

    /// <summary>
    /// Reads and writes the chunks of a Chunks.dat file. The file starts with 65537 entries of
    /// 12 bytes (chunk x, chunk y, offset), and the first entry with offset 0 ends the list.
    /// Chunks are read when first asked for and kept until PerformCleanup drops them.
    /// </summary>
    public class ChunkTranslator
    {
        string path;
        public List<DirectoryEntry> entries = new List<DirectoryEntry>();

        public void Load(string path)
        {
            this.path = path;
            entries.Clear();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                for (int i = 0; i < 65537; i++)
                {
                    int x = reader.ReadInt32(), y = reader.ReadInt32(), offset = reader.ReadInt32();
                    if (offset == 0)
                    {
                        break;
                    }
                    entries.Add(new DirectoryEntry(x, y, offset));
                }
            }
        }

        /// <summary>
        /// The entry of chunk (x, y) with its blocks loaded, or null when the file has no such
        /// chunk. (-1, -1) gives the first chunk of the directory.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(int x, int y)
        {
            DirectoryEntry d = (x == -1 && y == -1 && entries.Count > 0) ? entries[0] : entries.Find(e => e.chunkX == x && e.chunkY == y);
            if (d != null && d.chunk == null)
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    reader.BaseStream.Position = d.offset;
                    d.chunk = new Chunk(reader.ReadBytes(Chunk.Size));
                }
            }
            return d;
        }

        public void SaveChunk(DirectoryEntry d)
        {
            using (FileStream file = File.OpenWrite(path))
            {
                byte[] data = d.chunk.ToBytes();
                file.Position = d.offset;
                file.Write(data, 0, data.Length);
            }
            d.modified = false;
        }

        public void SaveAllChunks()
        {
            foreach (DirectoryEntry d in entries)
            {
                if (d.modified && d.chunk != null)
                {
                    SaveChunk(d);
                }
            }
        }

        /// <summary>
        /// Drops the blocks of every chunk that is not in chunksInUse ({chunkX, chunkY} each); they
        /// are read again on the next GetDirectoryEntry.
        /// </summary>
        public void PerformCleanup(List<int[]> chunksInUse)
        {
            foreach (DirectoryEntry d in entries)
            {
                if (!chunksInUse.Exists(c => c[0] == d.chunkX && c[1] == d.chunkY))
                {
                    d.chunk = null;
                }
            }
        }
    }
}
