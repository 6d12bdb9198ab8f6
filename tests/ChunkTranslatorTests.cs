/*
 * Checks ChunkTranslator against a generated Chunks.dat: directory entries and block bytes load as
 * the file lays them out, saving writes back only the edited chunk and only modified ones, cleanup
 * drops unused chunks that then reload unchanged, the surface height follows an edit, and a chunk
 * with a bad header is refused when it is first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChunkTranslator;
using Xunit;

namespace Tests
{
    public class ChunkTranslatorTests
    {
        /// <summary>
        /// 786444 is 65537 directory entries of 12 bytes, so the first chunk starts right after the
        /// directory and the second Chunk.Size (66576 bytes) later.
        /// </summary>
        const int First = 786444, Second = First + Chunk.Size;


        [Fact]
        public void LoadAndGetDirectoryEntryGiveTheBlocksOfTheFile()
        {
            string path = World.Make();
            byte[] file = File.ReadAllBytes(path);
            ChunkTranslator.ChunkTranslator t = World.Open(path);

            // Load stops at the first entry with offset 0, which leaves four chunks in this file.
            Assert.Equal(4, t.entries.Count);
            DirectoryEntry d = t.GetDirectoryEntry(4, 5);
            Assert.Equal(Second, d.offset);
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 16; y++)
                    for (int z = 0; z < 128; z++)
                    {
                        Block b = d.chunk.GetBlock(x, y, z);
                        int at = World.BlockOffset(Second, x, y, z);
                        Assert.Equal(file[at], b.BlockType);
                        Assert.Equal((BlockId)file[at], b.blockId);
                        Assert.Equal(file[at + 1], b.BlockData);
                        Assert.Equal(file[at + 1] >> 4, b.dataHIGH);
                    }
            // A second request returns the same entry object, and its chunk is not read again
            // because it is no longer null.
            Assert.Same(d, t.GetDirectoryEntry(4, 5));
            // (-1, -1) asks for the first directory entry, here chunk (3, 5).
            DirectoryEntry first = t.GetDirectoryEntry(-1, -1);
            Assert.Equal(new[] { 3, 5 }, new[] { first.chunkX, first.chunkY });
            Assert.Equal(BlockId.Torch, first.chunk.GetBlock(12, 12, 3).blockId);
            // Chunk (0, 0) is not in the directory, so null comes back and nothing is read.
            Assert.Null(t.GetDirectoryEntry(0, 0));
        }

        [Fact]
        public void SaveChunkWritesTheBlockAndNothingElse()
        {
            string path = World.Make();
            byte[] before = File.ReadAllBytes(path);
            ChunkTranslator.ChunkTranslator t = World.Open(path);
            DirectoryEntry d = t.GetDirectoryEntry(4, 5);
            Block b = d.chunk.GetBlock(1, 2, 3);
            // ToBytes writes only BlockType and BlockData; blockId is set just to keep the block
            // in memory consistent.
            b.BlockType = (byte)BlockId.Glass;
            b.blockId = BlockId.Glass;
            d.modified = true;
            t.SaveChunk(d);

            Assert.False(d.modified);
            Assert.Equal(BlockId.Glass, World.Open(path).GetDirectoryEntry(4, 5).chunk.GetBlock(1, 2, 3).blockId);
            before[World.BlockOffset(Second, 1, 2, 3)] = (byte)BlockId.Glass;
            // The whole file matching shows SaveChunk changed that one byte and left the header,
            // the surface and every other chunk as they were.
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void SaveAllChunksWritesOnlyTheModifiedEntries()
        {
            string path = World.Make();
            ChunkTranslator.ChunkTranslator t = World.Open(path);
            DirectoryEntry first = t.GetDirectoryEntry(3, 5), second = t.GetDirectoryEntry(4, 5);
            // Both chunks are edited but only the second is flagged, so SaveAllChunks writes it
            // alone and the first keeps Bedrock at (0, 0, 0) on disk.
            first.chunk.GetBlock(0, 0, 0).BlockType = (byte)BlockId.Sand;
            second.chunk.GetBlock(0, 0, 0).BlockType = (byte)BlockId.Sand;
            second.modified = true;
            t.SaveAllChunks();

            ChunkTranslator.ChunkTranslator again = World.Open(path);
            Assert.Equal(BlockId.Bedrock, again.GetDirectoryEntry(3, 5).chunk.GetBlock(0, 0, 0).blockId);
            Assert.Equal(BlockId.Sand, again.GetDirectoryEntry(4, 5).chunk.GetBlock(0, 0, 0).blockId);
            Assert.False(second.modified);
        }

        [Fact]
        public void PerformCleanupDropsChunksNotInUseAndTheyLoadAgain()
        {
            ChunkTranslator.ChunkTranslator t = World.Open(World.Make());
            DirectoryEntry kept = t.GetDirectoryEntry(3, 5), dropped = t.GetDirectoryEntry(4, 5);
            Chunk keptChunk = kept.chunk;
            byte[] blocks = dropped.chunk.ToBytes();
            t.PerformCleanup(new List<int[]> { new[] { 3, 5 } });

            Assert.Same(keptChunk, kept.chunk);
            Assert.Null(dropped.chunk);
            Assert.Equal(blocks, t.GetDirectoryEntry(4, 5).chunk.ToBytes());
        }

        [Fact]
        public void ComputeSurfaceAtFollowsAnEdit()
        {
            string path = World.Make();
            ChunkTranslator.ChunkTranslator t = World.Open(path);
            DirectoryEntry d = t.GetDirectoryEntry(4, 5);
            // Column (5, 6) is surface entry 5 * 16 + 6 = 86; its first byte, 86 * 4 bytes past
            // the blocks of the second chunk, holds the height.
            int surfaceAt = Second + 16 + 65536 + (5 * 16 + 6) * 4;
            byte ground = File.ReadAllBytes(path)[surfaceAt];

            d.chunk.GetBlock(5, 6, 50).BlockType = (byte)BlockId.Glass;
            d.chunk.ComputeSurfaceAt(5, 6);
            t.SaveChunk(d);
            // Glass at z 50 becomes the column's topmost non-air block, so the saved height is 50.
            Assert.Equal(50, File.ReadAllBytes(path)[surfaceAt]);

            d.chunk.GetBlock(5, 6, 50).BlockType = (byte)BlockId.Air;
            d.chunk.ComputeSurfaceAt(5, 6);
            t.SaveChunk(d);
            // With the block back to air, the scan down from 127 finds the old ground height
            // again.
            Assert.Equal(ground, File.ReadAllBytes(path)[surfaceAt]);
        }

        [Fact]
        public void AChunkWithAWrongHeaderIsRefused()
        {
            string path = World.Make();
            using (FileStream f = File.OpenWrite(path))
            {
                // Zeroing the first byte of the second chunk breaks its 0xDEADBEEF magic; the
                // first chunk is untouched and still loads.
                f.Position = Second;
                f.WriteByte(0);
            }
            ChunkTranslator.ChunkTranslator t = World.Open(path);
            Assert.NotNull(t.GetDirectoryEntry(3, 5));
            // Load does not look at chunk headers, so the error comes only when this chunk is
            // first read.
            Assert.Throws<InvalidDataException>(() => t.GetDirectoryEntry(4, 5));
        }
    }
}
