/*
 * Bundles an x and y offset, a list of ChunkImage entries and a final bitmap, all stored as the
 * constructor receives them, with nothing computed.
 */
using System.Collections.Generic;
using System.Drawing;

namespace TileEngine.ChunkTools
{
    public class Result
    {
        public int offsetX, offsetY;
        public List<ChunkImage> images;
        public Bitmap final;
        public Result(int offsetX, int offsetY, List<ChunkImage> images, Bitmap final)
        {
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.images = images;
            this.final = final;
        }
    }
}
