using ChunkTranslator;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TileEngine
{
    /// <summary>
    /// Tile sizes and the textures blocks are drawn with. TileSetTexture is a grid of cells, 16 a
    /// row, indexed by block id; each other texture is one row of cells indexed by the block's data.
    /// </summary>
    public static class Tile
    {
        public static int TileWidth = 64;
        public static int TileHeight = 64;
        /// <summary>
        /// How far one layer lifts a block on screen.
        /// </summary>
        public static int HeightTileOffset = 32;

        public static Texture2D TileSetTexture, Torch, PaintedPlanks, PaintedGranite, PaintedBricks, PaintedBasalt;
        public static Texture2D BasaltStairs, MarbleStairs, BrickStairs, StoneBrickStairs, SandstoneStairs, WoodenStairs, StoneStairs;

        public static Texture2D GetTexture(HeightTile tile)
        {
            switch ((BlockId)tile.id)
            {
                case BlockId.Torch: return Torch;
                case BlockId.PaintedPlanks: return PaintedPlanks;
                case BlockId.PaintedGranite: return PaintedGranite;
                case BlockId.PaintedBricks: return PaintedBricks;
                case BlockId.PaintedBasalt: return PaintedBasalt;
                case BlockId.BasaltStairs: return BasaltStairs;
                case BlockId.MarbleStairs: return MarbleStairs;
                case BlockId.BrickStairs: return BrickStairs;
                case BlockId.StoneBrickStairs: return StoneBrickStairs;
                case BlockId.SandstoneStairs: return SandstoneStairs;
                case BlockId.WoodenStairs: return WoodenStairs;
                case BlockId.StoneStairs: return StoneStairs;
                default: return TileSetTexture;
            }
        }

        /// <summary>
        /// The cell of the tile's texture. A stairs block's facing, the low two bits of its data,
        /// turns with the view's rotation.
        /// </summary>
        public static Rectangle GetSourceRectangle(HeightTile tile, int rotation)
        {
            if (GetTexture(tile) == TileSetTexture)
            {
                return new Rectangle(tile.id % 16 * TileWidth, tile.id / 16 * TileHeight, TileWidth, TileHeight);
            }
            int cell = tile.data;
            if (((BlockId)tile.id).ToString().EndsWith("Stairs"))
            {
                cell = (tile.data & 12) | ((tile.data + rotation) & 3);
            }
            return new Rectangle(cell * TileWidth, 0, TileWidth, TileHeight);
        }
    }
}
