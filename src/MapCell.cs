/*
 * Stores three tile layers for one map cell: base tile ids, height tiles that pair an id with a
 * data value, and topper tile ids, each appended by its own Add method. TileID stands for the
 * first base tile, and the constructor sets it.
 */
using System.Collections.Generic;

namespace TileEngine
{
    public class MapCell
    {
        public List<int> BaseTiles = new List<int>();
        public List<HeightTile> HeightTiles = new List<HeightTile>();
        public List<int> TopperTiles = new List<int>();

        /// <summary>
        /// Reading gives 0 when there are no base tiles; writing replaces the first one, or appends
        /// it when the list is empty.
        /// </summary>
        public int TileID
        {
            get
            {
                if (BaseTiles.Count > 0)
                    return BaseTiles[0];
                else
                    return 0;
            }
            set
            {
                if (BaseTiles.Count > 0)
                    BaseTiles[0] = value;
                else
                    AddBaseTile(value);
            }
        }

        /// <summary>
        /// Every cell starts with exactly one base tile.
        /// </summary>
        public MapCell(int tileID)
        {
            TileID = tileID;
        }

        #region -- Function to add layered tiles --
        public void AddBaseTile(int tileID)
        {
            BaseTiles.Add(tileID);
        }
        public void AddHeightTile(int tileID, int tileData)
        {
            HeightTiles.Add(new HeightTile(tileID, tileData));
        }
        public void AddTopperTile(int tileID)
        {
            TopperTiles.Add(tileID);
        }
        #endregion
    }

    public class HeightTile
    {
        public int id;
        public int data;
        public HeightTile(int id, int data)
        {
            this.id = id;
            this.data = data;
        }
    }
}
