/*
 * Keeps a grid of map cells around the camera filled with block layers read from a chunk file
 * through a ChunkTranslator. ReconstructMap has PreloadChunks refresh the list of loaded chunk
 * entries for the camera range, then fills each cell's height tiles from them for the current z
 * slice. Edits and pastes turn view positions into world block positions with GetRealCoordinates,
 * write into loaded chunks, recompute surfaces, save through the translator and rebuild the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChunkTranslator;
using Microsoft.Xna.Framework;

namespace TileEngine
{
    public class TileMap
    {
        /// <summary>
        /// Grid size in cells, set to twice OffsetX and twice OffsetY; Rows holds MapHeight rows of
        /// MapWidth cells, indexed relative to the camera.
        /// </summary>
        public int MapWidth;
        public int MapHeight;
        public List<MapRow> Rows = new List<MapRow>();
        /// <summary>
        /// Chunk entries loaded for the view, refilled by PreloadChunks; GetChunk only searches
        /// this list, and null entries are skipped wherever it is read.
        /// </summary>
        private List<DirectoryEntry> directories = new List<DirectoryEntry>();
        /// <summary>
        /// Read from Camera.Viewport when the map is created: a viewport height of 480 and a tile
        /// height of 64 give 480 / 32 * 3 = 45.
        /// </summary>
        public int OffsetX = (int)(Camera.Viewport.Y / (Tile.TileHeight / 2) * 3);
        public int OffsetY = (int)((Camera.Viewport.X / Tile.TileWidth + 2) * 3);
        /// <summary>
        /// ReconstructMap resets maxZ to minZ + 6, capped at 128, and shows layers minZ to maxZ -
        /// 1; PasteSelection starts writing at maxZ - 1.
        /// </summary>
        public int minZ = 1;
        public int maxZ = 7;
        Random rnd = new Random();
        ChunkTranslator.ChunkTranslator translator = new ChunkTranslator.ChunkTranslator();
        Vector2 offset = new Vector2(16, 16);

        /// <summary>
        /// Lists the chunk x and y of each non-null loaded entry; PerformCleanup hands this list to
        /// the translator.
        /// </summary>
        public List<int[]> GetChunksInUse()
        {
            List<int[]> used = new List<int[]>();
            foreach (DirectoryEntry d in directories)
            {
                if (d != null)
                {
                    used.Add(new int[2] { d.chunkX, d.chunkY });
                }
            }
            return used;
        }
        public void PerformCleanup()
        {
            translator.PerformCleanup(GetChunksInUse());
        }
        public TileMap(string path)
        {
            MapWidth = OffsetX * 2;
            MapHeight = OffsetY * 2;
            for (int y = 0; y < MapHeight; y++)
            {
                MapRow r = new MapRow();
                for (int x = 0; x < MapWidth; x++)
                {
                    r.Columns.Add(new MapCell(0));
                }
                Rows.Add(r);
            }
            
            translator.Load(path);
            // The returned entry's chunk coordinates times 16 give the camera's block position, so
            // chunk (2, 3) puts it at (32, 48) before the first rebuild.
            DirectoryEntry selection = translator.GetDirectoryEntry(-1, -1);
            Camera.Location.X = selection.chunkX * 16;
            Camera.Location.Y = selection.chunkY * 16;
            ReconstructMap(false);
        }
        public ChunkTranslator.ChunkTranslator GetTranslator()
        {
            return translator;
        }
        /// <summary>
        /// Refreshes the loaded list for a block range that starts at the camera plus half the
        /// viewport and spans OffsetX by OffsetY. With completely false the list is emptied first,
        /// so every chunk in range is requested again.
        /// </summary>
        public void PreloadChunks(bool completely)
        {
            if (!completely)
            {
                directories.Clear();
            }
            List<int[]> currentChunks = new List<int[]>();
            foreach (DirectoryEntry d in directories)
            {
                if (d != null)
                {
                    currentChunks.Add(new int[2] { d.chunkX, d.chunkY });
                }
            }

            List<int[]> loadList = new List<int[]>(), removeList = new List<int[]>();
            // Camera (32, 48), an 800 by 480 viewport and 64 by 64 tiles give a start of (38, 51)
            // after truncation.
            int[] rangeStart = new int[] { (int)(Camera.Location.X + (Camera.Viewport.X / Tile.TileWidth / 2)), (int)(Camera.Location.Y + (Camera.Viewport.Y / Tile.TileHeight / 2)) };
            // Width and Height hold end coordinates, start plus offset, which the loops use as
            // exclusive bounds; X 38 plus an OffsetX of 45 ends at 83, so x runs 32 to 80, chunks
            // 2 to 5.
            Rectangle rangeOfChunks = new Rectangle(rangeStart[0], rangeStart[1], rangeStart[0] + OffsetX, rangeStart[1] + OffsetY);
            // Starting at the edge of the first chunk and stepping by 16 takes one sample per
            // chunk, and dividing by 16 turns a block coordinate into a chunk coordinate.
            for (int y = rangeOfChunks.Y / 16 * 16; y < rangeOfChunks.Height; y += 16)
            {
                for (int x = rangeOfChunks.X / 16 * 16; x < rangeOfChunks.Width; x += 16)
                {
                    int[] chunk = new int[2] { x / 16, y / 16 };
                    if (!loadList.Contains(chunk))
                    {
                        loadList.Add(chunk);
                    }
                }
            }

            //Now loadList contains all chunks that are supposed to be in our current boundary rectangle
            foreach (int[] a in currentChunks)
            {
                if (loadList.Contains(a))
                {
                    loadList.Remove(a);
                }
                else
                {
                    removeList.Add(a);
                }
            }
            foreach (int[] rem in removeList)
            {
                DirectoryEntry entryToRemove = null;
                foreach (DirectoryEntry d in directories)
                {
                    if (d != null && d.chunkX == rem[0] && d.chunkY == rem[1])
                    {
                        entryToRemove = d;
                        break;
                    }
                }
                directories.Remove(entryToRemove);
            }
            foreach (int[] add in loadList)
            {
                // Entries that are null or lack chunk data are not kept, so GetChunk returns null
                // there and callers skip those positions.
                DirectoryEntry dir = translator.GetDirectoryEntry(add[0], add[1]);
                if (dir != null && dir.chunk != null)
                {
                    directories.Add(dir);
                }
            }
        }
        /// <summary>
        /// Linear search of the loaded list by chunk coordinates; null when nothing matches.
        /// </summary>
        public DirectoryEntry GetChunk(int x, int y)
        {
            foreach (DirectoryEntry d in directories)
            {
                if (d != null && d.chunkX == x && d.chunkY == y)
                {
                    return d;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds a view-relative position to the camera location by orientation, swapping and
        /// mirroring axes against dimensions for 1 to 3; other values return the camera location.
        /// Orientation 1 with camera (32, 48), position (3, 5) and dimensions.X 40 gives (35, 48 +
        /// 37 + 14) = (35, 99).
        /// </summary>
        public Vector2 GetRealCoordinates(int relX, int relY, int orientation, Vector2 dimensions)
        {
            int posX = (int)Camera.Location.X, posY = (int)Camera.Location.Y;
            switch (orientation)
            {
                case 0:
                    posX += relX;
                    posY += relY;
                    break;
                case 1:
                    posX += relY;
                    posY += (int)(dimensions.X - relX) + 14;
                    break;
                case 2:
                    posY += (int)(dimensions.Y - relY + 14);
                    posX += (int)(dimensions.X - relX + 12);
                    break;
                case 3:
                    posX += (int)(dimensions.Y - relY + 14);
                    posY += relX;
                    break;
            }
            return new Vector2(posX, posY);
        }
        /// <summary>
        /// Does nothing when the chunk is not loaded or the block already has this id, so no save
        /// or rebuild happens then. Floor division picks the chunk: posX 35 is chunk 2, local x 3.
        /// </summary>
        public void ModifyCurrentChunk(int relX, int relY, int z, BlockId id, int orientation, Vector2 dimensions)
        {
            Vector2 real = GetRealCoordinates(relX, relY, orientation, dimensions);
            int posX = (int)real.X, posY = (int)real.Y;
            int chunkX = (int)Math.Floor(posX / 16.0);
            int chunkY = (int)Math.Floor(posY / 16.0);
            DirectoryEntry d = GetChunk(chunkX, chunkY);
            if (d != null)
            {
                Block oldBlock = d.chunk.GetBlock(posX % 16, posY % 16, z);
                if (oldBlock.BlockType != (int)id)
                {
                    oldBlock.BlockType = Convert.ToByte((int)id);
                    oldBlock.blockId = id;
                    d.modified = true;
                    // The surface is recomputed before SaveChunk, and ReconstructMap(false) then
                    // empties the loaded list so every visible chunk is fetched again.
                    d.chunk.ComputeSurfaceAt(posX % 16, posY % 16); //recalc
                    translator.SaveChunk(d);
                    ReconstructMap(false);
                }
            }
        }
        /// <summary>
        /// Each cell takes the block at camera plus its index, one height tile per z holding
        /// blockId and dataHIGH. With minZ 1 that is z 1 to 6; with minZ 125 maxZ caps at 128, so
        /// only z 125 to 127.
        /// </summary>
        public void ReconstructMap(bool completely = false)
        {
            PreloadChunks(completely);
            DirectoryEntry d = null;

            for (int y = (int)Camera.Location.Y; y < (int)Camera.Location.Y + MapHeight; y++)
            {
                for (int x = (int)Camera.Location.X; x < (int)Camera.Location.X + MapWidth; x++)
                {
                    d = GetChunk((int)Math.Floor(x / 16.0), (int)Math.Floor(y / 16.0));
                    // Cells are reused between rebuilds, so without clearing, tiles would pile up
                    // and cells over unloaded chunks would keep old content.
                    Rows[y - (int)Camera.Location.Y].Columns[x - (int)Camera.Location.X].HeightTiles.Clear();
                    if (d != null && d.chunk != null)
                    {
                        maxZ = minZ + 6;
                        if (maxZ > 128)
                        {
                            maxZ = 128;
                        }
                        for (int z = minZ; z < maxZ; z++)
                        {
                            Block b = d.chunk.GetBlock(x % 16, y % 16, z);
                            Rows[y - (int)Camera.Location.Y].Columns[x - (int)Camera.Location.X].AddHeightTile((int)b.blockId, b.dataHIGH);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gathers the blocks of an inclusive box into an array indexed from its min corner:
        /// corners (5, 2, 10) and (3, 4, 10) give a 3 by 3 by 1 array. Chunks come straight from
        /// the translator, not the loaded list; cells in chunks without data stay null.
        /// </summary>
        public Block[, ,] GetSelectedAreaContent(Vector3[] selection, bool skipZ = false)
        {
            Vector3[] s = GetSelectedArea(selection);
            Block[, ,] selectedArea = new Block[(int)((s[1].X - s[0].X) + 1), (int)((s[1].Y - s[0].Y) + 1), (int)((s[1].Z - s[0].Z) + 1)];
            for (int y = (int)s[0].Y; y <= (int)s[1].Y; y++)
            {
                for (int x = (int)s[0].X; x <= (int)s[1].X; x++)
                {
                    DirectoryEntry d = translator.GetDirectoryEntry((int)Math.Floor(x / 16.0), (int)Math.Floor(y / 16.0));
                    if (d != null && d.chunk != null)
                    {
                        for (int z = (int)s[0].Z; z <= (int)s[1].Z; z++)
                        {
                            // With skipZ only the lowest layer is read; higher ones stay null.
                            if (skipZ && z > (int)s[0].Z)
                            {
                                break;
                            }
                            selectedArea[x - (int)s[0].X, y - (int)s[0].Y, z - (int)s[0].Z] = d.chunk.GetBlock(x % 16, y % 16, z);
                        }
                    }
                }
            }
            return selectedArea;
        }
        /// <summary>
        /// Places the selection's min corner at the world position under the mouse and its lowest
        /// layer at maxZ - 1, so maxZ 7 and depth 3 give z 6 to 8. Only loaded chunks are written;
        /// layers above 126, null source cells and, with skipAir, air are skipped.
        /// </summary>
        public void PasteSelection(Vector2 mouse, int orientation, Vector2 dimensions, Vector3[] selection, bool skipAir = false)
        {
            Block[, ,] selectedArea = GetSelectedAreaContent(selection, false);
            Vector2 real = GetRealCoordinates((int)mouse.X, (int)mouse.Y, orientation, dimensions);
            DirectoryEntry d;
            for (int y = (int)real.Y; y < (int)real.Y + selectedArea.GetLength(1); y++)
            {
                for (int x = (int)real.X; x < (int)real.X + selectedArea.GetLength(0); x++)
                {
                    d = GetChunk((int)Math.Floor(x / 16.0), (int)Math.Floor(y / 16.0));
                    if (d != null && d.chunk != null)
                    {
                        for (int z = maxZ - 1; z < (maxZ - 1) + selectedArea.GetLength(2); z++)
                        {
                            if (z > 126)
                            {
                                break;
                            }
                            Block b = d.chunk.GetBlock(x % 16, y % 16, z);
                            if (selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)] != null)
                            {
                                if (selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)].blockId != BlockId.Air || !skipAir)
                                {
                                    // Fields are set on the block already in the chunk.
                                    b.BlockData = selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)].BlockData;
                                    b.blockId = selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)].blockId;
                                    b.BlockType = selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)].BlockType;
                                    b.dataHIGH = selectedArea[x - (int)real.X, y - (int)real.Y, z - (maxZ - 1)].dataHIGH;
                                    d.modified = true;
                                }
                            }
                        }
                        // Runs for every column in a loaded chunk, even if nothing in it changed.
                        d.chunk.ComputeSurfaceAt(x % 16, y % 16);
                    }
                }
            }
            translator.SaveAllChunks();
            ReconstructMap(false);
        }
        /// <summary>
        /// Orders each axis separately so index 0 is the min and index 1 the max corner, truncated
        /// to int. The local minZ and maxZ hide the fields, so the view slice is untouched.
        /// </summary>
        public Vector3[] GetSelectedArea(Vector3[] selection)
        {
            int minX, maxX;
            if (selection[0].X < selection[1].X)
            {
                minX = (int)selection[0].X;
                maxX = (int)selection[1].X;
            }
            else
            {
                minX = (int)selection[1].X;
                maxX = (int)selection[0].X;
            }

            int minY, maxY;
            if (selection[0].Y < selection[1].Y)
            {
                minY = (int)selection[0].Y;
                maxY = (int)selection[1].Y;
            }
            else
            {
                minY = (int)selection[1].Y;
                maxY = (int)selection[0].Y;
            }

            int minZ, maxZ;
            if (selection[0].Z < selection[1].Z)
            {
                minZ = (int)selection[0].Z;
                maxZ = (int)selection[1].Z;
            }
            else
            {
                minZ = (int)selection[1].Z;
                maxZ = (int)selection[0].Z;
            }
            return new Vector3[2] { new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ) };
        }
    }
}
