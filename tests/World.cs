/*
 * Builds a fresh world file for a test by finding stubs/make_world.py and running it with python3
 * on a new temporary path, then loads that path into a ChunkTranslator. Open reads the file that
 * Make writes, and BlockOffset locates one block's bytes within a chunk.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Makes a new Chunks.dat with stubs/make_world.py for each test.
    /// </summary>
    static class World
    {
        public static string Make()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "make_world.py")))
            {
                // Trimming the trailing separator makes GetDirectoryName step up one level instead
                // of returning the same folder.
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "make_world.py") + "\" \"" + path + "\"") { UseShellExecute = false });
            // Wait for the script to finish so the file is complete before the path is returned.
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new Exception("make_world.py failed");
            }
            return path;
        }

        public static ChunkTranslator.ChunkTranslator Open(string path)
        {
            ChunkTranslator.ChunkTranslator t = new ChunkTranslator.ChunkTranslator();
            t.Load(path);
            return t;
        }

        /// <summary>Offset in the file of block (x, y, z) of the chunk at chunkOffset.</summary>
        public static int BlockOffset(int chunkOffset, int x, int y, int z)
        {
            // Skips a 16-byte header, then 2 bytes per block in x, y, z order; for example, (1, 2,
            // 3) gives 2307 * 2 + 16 = 4630.
            return chunkOffset + 16 + (x * 2048 + y * 128 + z) * 2;
        }
    }
}
