/*
 * One row of the map: its cells, indexed by column.
 */
using System.Collections.Generic;

namespace TileEngine
{
    public class MapRow
    {
        public List<MapCell> Columns = new List<MapCell>();
    }
}
