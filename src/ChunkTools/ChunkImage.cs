/*
 * Holds a bitmap with its x and y position and an offset, all set by the constructor; the file
 * field stays null until assigned elsewhere.
 */
using System.Drawing;

namespace TileEngine.ChunkTools
{
    public class ChunkImage
    {
        public Bitmap image;
        public int x;
        public int y;
        public string file;
        public int offset;
        public ChunkImage(Bitmap image, int x, int y, int offset)
        {
            this.image = image;
            this.x = x;
            this.y = y;
            this.offset = offset;
        }
    }
}
