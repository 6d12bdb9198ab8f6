/*
 * Holds an integer id together with a Bitmap, both set by the constructor.
 */
using System.Drawing;

namespace TileEngine.ChunkTools
{
    public class BlockIcon
    {
        public int id;
        public Bitmap icon;
        public BlockIcon(int id, Bitmap icon)
        {
            this.id = id;
            this.icon = icon;
        }
    }
}
