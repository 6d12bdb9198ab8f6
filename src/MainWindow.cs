using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ChunkTranslator;
using TileEngine.ChunkTools;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace TileEngine
{
    /// <summary>
    /// The main form: the surface that Game1 draws the map into, the block and chunk lists, the
    /// buttons that turn the view, select and paste, and the status labels.
    /// </summary>
    public class MainWindow : Form
    {
        public Game1 game;
        public BlockId selectedBlock;
        public bool selecting;
        public bool paste;
        /// <summary>
        /// The two corners of the selected area, in world blocks.
        /// </summary>
        public Vector3[] selection = new Vector3[2];
        int cornersSet;

        UserControl surface = new UserControl { Bounds = new Rectangle(0, 0, 1024, 544) };
        ListView blocks = new ListView { Bounds = new Rectangle(1028, 96, 212, 250), View = View.List, MultiSelect = false, HideSelection = false };
        ListBox chunks = new ListBox { Bounds = new Rectangle(1028, 352, 212, 188) };
        Label chunkLabel = new Label { Bounds = new Rectangle(1028, 34, 212, 18) };
        Label mouseLabel = new Label { Bounds = new Rectangle(1028, 54, 212, 18) };
        Label blockLabel = new Label { Bounds = new Rectangle(1028, 74, 212, 18) };
        Button pasteButton;
        List<BlockIcon> icons = new List<BlockIcon>();
        ChunkTranslator.ChunkTranslator translator;

        public MainWindow()
        {
            Text = "Chunk map editor";
            ClientSize = new Size(1244, 544);
            Controls.AddRange(new Control[] { surface, blocks, chunks, chunkLabel, mouseLabel, blockLabel });
            AddButton("<", 1028, (s, e) => game.SetRotation(-1));
            AddButton(">", 1081, (s, e) => game.SetRotation(1));
            AddButton("Select", 1134, (s, e) =>
            {
                cornersSet = 0;
                pasteButton.Enabled = false;
                selecting = true;
            });
            pasteButton = AddButton("Paste", 1187, (s, e) =>
            {
                game.selectedBlocks = null;
                paste = true;
            });
            pasteButton.Enabled = false;
            blocks.SmallImageList = new ImageList { ImageSize = new Size(32, 32) };
            blocks.SelectedIndexChanged += (s, e) =>
            {
                if (blocks.SelectedIndices.Count > 0)
                {
                    selectedBlock = (BlockId)icons[blocks.SelectedIndices[0]].id;
                }
            };
            chunks.SelectedIndexChanged += (s, e) =>
            {
                DirectoryEntry d = translator.entries[chunks.SelectedIndex];
                game.SetCamera(d.chunkX, d.chunkY);
            };
            surface.MouseDown += (s, e) => surface.Focus();
            FormClosed += (s, e) => game.Exit();
        }

        Button AddButton(string text, int x, EventHandler click)
        {
            Button button = new Button { Text = text, Bounds = new Rectangle(x, 4, 50, 26) };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// True while one of the lists has focus, so that keys used there do not move the map.
        /// </summary>
        public bool dontAcceptKeys
        {
            get { return blocks.ContainsFocus || chunks.ContainsFocus; }
        }

        public IntPtr getDrawSurface()
        {
            return surface.Handle;
        }

        public Control GetXna()
        {
            return surface;
        }

        /// <summary>
        /// Fills the block list with every block id and its icon, cut from the texture that Tile
        /// draws it with.
        /// </summary>
        public void LoadBlocks()
        {
            Dictionary<Texture2D, Bitmap> sheets = new Dictionary<Texture2D, Bitmap>();
            foreach (BlockId id in Enum.GetValues(typeof(BlockId)))
            {
                if (id == BlockId.Selection || id == BlockId.DrawSelection)
                {
                    continue;
                }
                HeightTile tile = new HeightTile((int)id, 0);
                Texture2D texture = Tile.GetTexture(tile);
                if (!sheets.ContainsKey(texture))
                {
                    MemoryStream png = new MemoryStream();
                    texture.SaveAsPng(png, texture.Width, texture.Height);
                    sheets[texture] = new Bitmap(png);
                }
                Microsoft.Xna.Framework.Rectangle cell = Tile.GetSourceRectangle(tile, 0);
                icons.Add(new BlockIcon((int)id, sheets[texture].Clone(new Rectangle(cell.X, cell.Y, cell.Width, cell.Height), sheets[texture].PixelFormat)));
                blocks.SmallImageList.Images.Add(icons[icons.Count - 1].icon);
                blocks.Items.Add(id.ToString(), icons.Count - 1);
            }
        }

        /// <summary>
        /// Keeps the translator and lists the chunks of its directory.
        /// </summary>
        public void SetTranslator(ChunkTranslator.ChunkTranslator translator)
        {
            this.translator = translator;
            foreach (DirectoryEntry d in translator.entries)
            {
                chunks.Items.Add("Chunk " + d.chunkX + ", " + d.chunkY);
            }
        }

        public void SetActiveChunk(int x, int y)
        {
            chunkLabel.Text = "Chunk: " + x + ", " + y;
        }

        public new void MouseMove(int x, int y)
        {
            mouseLabel.Text = "Mouse: " + x + ", " + y;
        }

        public void SetBlockInfo(string text)
        {
            blockLabel.Text = text;
        }

        /// <summary>
        /// The first call after Select stores the first corner, the second call the other corner
        /// and ends selecting.
        /// </summary>
        public void SelectBlock(int x, int y, int z)
        {
            selection[cornersSet++] = new Vector3(x, y, z);
            if (cornersSet == 2)
            {
                selecting = false;
                pasteButton.Enabled = true;
            }
        }

        public bool IsAreaSelected()
        {
            return cornersSet == 2;
        }
    }
}
