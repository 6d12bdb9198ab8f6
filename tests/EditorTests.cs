/*
 * Runs the editor end to end: each case builds a MainWindow and a Game1, links them, and drives
 * them either by steps that SteppedGame calls inside the frame loop or by calls after Run has
 * returned. Keys go in as window messages through the message filters, pointer events through the
 * control's protected handlers, and edits are checked by reopening the world file with a fresh
 * ChunkTranslator. GetRealCoordinates, GetSelectedArea, ReconstructMap and SetRotation are also
 * checked directly against worked numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChunkTranslator;
using Microsoft.Xna.Framework;
using TileEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The editor's classes joined as Program joins them, on a world from make_world.py. Camera is
    /// static and the forms share one message loop, so these tests run one at a time.
    /// </summary>
    [Collection("Editor")]
    public class EditorTests
    {
        /// <summary>
        /// Passed as the map dimensions to GetRealCoordinates and PasteSelection by the cases that
        /// use the running game.
        /// </summary>
        static readonly Vector2 Dimensions = new Vector2(40, 40);

        /// <summary>
        /// Game1 with the test's steps run ten frames apart, from its Update; after the last step
        /// the game exits, unless a step closed the form.
        /// </summary>
        class SteppedGame : Game1
        {
            Action<Game1>[] steps;
            int frames;

            public SteppedGame(string path, IntPtr drawSurface, Action<Game1>[] steps) : base(path, drawSurface)
            {
                this.steps = steps;
            }

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                // Frame 10 runs steps[0], frame 20 steps[1] and so on; with two steps, frame 30
                // calls Exit, and with none the first tenth frame exits.
                if (++frames % 10 == 0)
                {
                    if (frames / 10 <= steps.Length)
                        steps[frames / 10 - 1](this);
                    else
                        Exit();
                }
            }
        }

        /// <summary>
        /// Joins main and the game as Program does and runs the game.
        /// </summary>
        static Game1 Run(MainWindow main, string path, params Action<Game1>[] steps)
        {
            // main.game lets the form's buttons and FormClosed reach the game, and game.frm gives
            // the game the form; Run blocks until the loop ends, so code after it sees the
            // finished state.
            Game1 game = new SteppedGame(path, main.getDrawSurface(), steps);
            main.game = game;
            game.frm = main;
            main.Show();
            main.BringToFront();
            game.Run();
            return game;
        }

        /// <summary>
        /// A key message, as the program's windows get it.
        /// </summary>
        static void Key(int message, Keys key)
        {
            // 0x100 and 0x101 are WM_KEYDOWN and WM_KEYUP; FilterMessage hands the message to the
            // registered message filters, which is where Keyboard's state picks it up.
            Message m = Message.Create(IntPtr.Zero, message, (IntPtr)key, IntPtr.Zero);
            Application.FilterMessage(ref m);
        }

        /// <summary>
        /// A mouse event of the control, as the pointer raises it.
        /// </summary>
        static void Raise(Control control, string name, MouseEventArgs e)
        {
            // OnMouseMove, OnMouseDown and OnMouseWheel are protected, so reflection calls them to
            // raise the events the pointer would.
            typeof(Control).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        static Block FileBlock(ChunkTranslator.ChunkTranslator file, int x, int y, int z)
        {
            // A world block (x, y) lies in chunk (x / 16, y / 16) at (x % 16, y % 16); this split
            // expects non-negative coordinates.
            return file.GetDirectoryEntry(x / 16, y / 16).chunk.GetBlock(x % 16, y % 16, z);
        }


        [Fact]
        public void StartFillsTheListsAndTheMapAndClosingTheFormEndsRun()
        {
            string path = World.Make();
            int blocks = 0, chunks = 0;
            bool ranOn = false;
            using (MainWindow main = new MainWindow())
            using (Game1 game = Run(main, path,
                g =>
                {
                    blocks = main.Controls.OfType<ListView>().Single().Items.Count;
                    chunks = main.Controls.OfType<ListBox>().Single().Items.Count;
                    main.Close();
                },
                g => ranOn = true))
            {
                // Closing the form in the first step makes FormClosed call Exit, so the loop ends
                // and the second step never runs.
                Assert.False(ranOn);
                // Every BlockId except Selection and DrawSelection gets an item.
                Assert.Equal(Enum.GetValues(typeof(BlockId)).Length - 2, blocks);
                Assert.Equal(4, chunks);
                // The view starts at the first directory chunk, (3, 5), whose corner is block (3 *
                // 16, 5 * 16) = (48, 80).
                Assert.Equal(new Vector2(48, 80), Camera.Location);
                ChunkTranslator.ChunkTranslator file = World.Open(path);
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        var tiles = game.myMap.Rows[y].Columns[x].HeightTiles;
                        // Each cell holds six tiles, tile z - 1 being layer z for z 1 to 6 of the
                        // file's column; layer 0 is not shown.
                        Assert.Equal(6, tiles.Count);
                        for (int z = 1; z < 7; z++)
                            Assert.Equal((int)FileBlock(file, 48 + x, 80 + y, z).blockId, tiles[z - 1].id);
                    }
                // Cell (12, 12) is block (60, 92), which holds the torch at (12, 12, 3) of chunk
                // (3, 5); layer 3 is tile 2.
                Assert.Equal(BlockId.Torch, (BlockId)game.myMap.Rows[12].Columns[12].HeightTiles[2].id);
                Assert.Equal(1, game.myMap.Rows[12].Columns[12].HeightTiles[2].data);

                // Granite (3) and Selection (256) come from the tile set: column id % 16, row id /
                // 16, so (3, 0) and (0, 16), and data is ignored.
                Assert.Equal(new Rectangle(3 * 64, 0, 64, 64), Tile.GetSourceRectangle(new HeightTile((int)BlockId.Granite, 5), 0));
                Assert.Equal(new Rectangle(0, 16 * 64, 64, 64), Tile.GetSourceRectangle(new HeightTile((int)BlockId.Selection, 0), 0));
                // The torch has its own texture, so its cell is its data, 5, whatever the
                // rotation; stairs with data 5 at rotation 2 give (5 & 12) | ((5 + 2) & 3) = 4 | 3
                // = 7.
                Assert.Equal(new Rectangle(5 * 64, 0, 64, 64), Tile.GetSourceRectangle(new HeightTile((int)BlockId.Torch, 5), 2));
                Assert.Equal(new Rectangle(7 * 64, 0, 64, 64), Tile.GetSourceRectangle(new HeightTile((int)BlockId.StoneStairs, 5), 2));
            }
        }

        [Fact]
        public void ArrowKeysAndTheWheelMoveTheView()
        {
            string path = World.Make();
            string[] labels = null;
            using (MainWindow main = new MainWindow())
            using (Game1 game = Run(main, path,
                g => Key(0x100, Keys.Right),
                g =>
                {
                    Key(0x101, Keys.Right);
                    labels = main.Controls.OfType<Label>().Select(l => l.Text).ToArray();
                }))
            {
                // The view moves 5 blocks for each frame the key is held, so X ends past 48 by a
                // multiple of 5.
                Assert.True(Camera.Location.X > 48 && (Camera.Location.X - 48) % 5 == 0);
                // The chunk label follows the view's corner, X / 16, and chunk row 5 since Y stays
                // 80.
                Assert.Contains("Chunk: " + (int)(Camera.Location.X / 16) + ", 5", labels);

                // One wheel notch (delta 120) raises the lowest shown layer to 2, so tile 0 of
                // each cell then holds layer 2.
                Raise(main.GetXna(), "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                Assert.Equal(2, game.myMap.minZ);
                int x = (int)Camera.Location.X;
                // Cell (3, 4) is block (x + 3, 80 + 4).
                Assert.Equal((int)FileBlock(World.Open(path), x + 3, 80 + 4, 2).blockId, game.myMap.Rows[4].Columns[3].HeightTiles[0].id);
            }
        }

        [Fact]
        public void HoveredCellIsShownAndClicksPlaceAndEraseBlocksInTheFile()
        {
            string path = World.Make();
            Vector2 real = Vector2.Zero;
            string[] labels = null;
            // The pointer is kept off the form, so that only the test's moves count.
            Cursor.Position = new System.Drawing.Point(0, 0);
            using (MainWindow main = new MainWindow())
            using (Game1 game = Run(main, path,
                g =>
                {
                    // (512, 272) is the middle of the 1024 x 544 draw surface.
                    Raise(main.GetXna(), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 512, 272, 0));
                    Vector2 cell = g.GetMouseCoords();
                    // With rotation 0, the world block under the pointer, used below to find the
                    // edit in the file.
                    real = g.myMap.GetRealCoordinates((int)cell.X, (int)cell.Y, 0, Dimensions);
                    // Items follow the enum order and Glass is 15, so item 15 is Glass.
                    main.Controls.OfType<ListView>().Single().Items[(int)BlockId.Glass].Selected = true;
                    Raise(main.GetXna(), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 512, 272, 0));
                },
                g => labels = main.Controls.OfType<Label>().Select(l => l.Text).ToArray()))
            {
                Assert.Contains("Mouse: 512, 272", labels);
                // After the click the hover label shows the placed glass with data 0.
                Assert.Contains("Type: Glass  Data: 0", labels);
                // The left click wrote Glass at layer 6, the top shown layer, and the file already
                // holds it.
                Assert.Equal(BlockId.Glass, FileBlock(World.Open(path), (int)real.X, (int)real.Y, 6).blockId);

                // The form still handles the pointer after Run has ended; a right click sets the
                // same block back to Air in the file.
                Raise(main.GetXna(), "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 512, 272, 0));
                Assert.Equal(BlockId.Air, FileBlock(World.Open(path), (int)real.X, (int)real.Y, 6).blockId);
            }
        }

        [Fact]
        public void ASelectedAreaIsPastedAtTheTargetAndSaved()
        {
            string path = World.Make();
            using (MainWindow main = new MainWindow())
            using (Game1 game = Run(main, path))
            {
                Button select = main.Controls.OfType<Button>().Single(b => b.Text == "Select");
                Button paste = main.Controls.OfType<Button>().Single(b => b.Text == "Paste");
                // Select clears the corner count, turns Paste off and starts selecting.
                select.PerformClick();
                Assert.True(main.selecting);
                main.SelectBlock(61, 93, 4);
                Assert.False(main.IsAreaSelected());
                // Corners can come in any order: here (61, 93, 4) then (58, 91, 2), an area of 4 x
                // 3 x 3 blocks.
                main.SelectBlock(58, 91, 2);
                Assert.True(main.IsAreaSelected());
                Assert.False(main.selecting);
                paste.PerformClick();
                Assert.True(main.paste);

                ChunkTranslator.ChunkTranslator before = World.Open(path);
                // From corner (48, 80), cell (20, 10) is block (68, 90); the area's low corner
                // (58, 91, 2) lands there at layer 6, so every block moves by (10, -1, 4).
                game.myMap.PasteSelection(new Vector2(20, 10), 0, Dimensions, main.selection);

                ChunkTranslator.ChunkTranslator after = World.Open(path);
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 3; y++)
                        for (int z = 0; z < 3; z++)
                        {
                            Block from = FileBlock(before, 58 + x, 91 + y, 2 + z), to = FileBlock(after, 68 + x, 90 + y, 6 + z);
                            Assert.Equal(from.BlockType, to.BlockType);
                            Assert.Equal(from.BlockData, to.BlockData);
                        }
                // The torch at (60, 92, 3) ends at (70, 91, 7).
                Assert.Equal(BlockId.Torch, FileBlock(after, 68 + 2, 90 + 1, 7).blockId);
            }
        }

        [Fact]
        public void GetRealCoordinatesAndGetSelectedAreaFollowTheirRules()
        {
            Camera.Viewport = new Vector2(1024, 544);
            TileMap map = new TileMap(World.Make());
            Camera.Location = new Vector2(32, 48);
            Vector2 dimensions = new Vector2(20, 30);
            // Rotation 0 adds the cell to the corner: (32 + 3, 48 + 5); rotations 1 to 3 map the
            // same cell to other blocks, and 4 returns the corner itself.
            Assert.Equal(new Vector2(35, 53), map.GetRealCoordinates(3, 5, 0, dimensions));
            Assert.Equal(new Vector2(37, 79), map.GetRealCoordinates(3, 5, 1, dimensions));
            Assert.Equal(new Vector2(61, 87), map.GetRealCoordinates(3, 5, 2, dimensions));
            Assert.Equal(new Vector2(71, 51), map.GetRealCoordinates(3, 5, 3, dimensions));
            Assert.Equal(new Vector2(32, 48), map.GetRealCoordinates(3, 5, 4, dimensions));

            // The corners are sorted per axis: the smaller of each coordinate goes into area[0],
            // the larger into area[1].
            Vector3[] area = map.GetSelectedArea(new[] { new Vector3(9, 2, 8), new Vector3(4, 6, 7) });
            Assert.Equal(new Vector3(4, 2, 7), area[0]);
            Assert.Equal(new Vector3(9, 6, 8), area[1]);
        }

        [Fact]
        public void ReconstructMapFillsEveryChunkInRangeAndNothingLeftOfChunkZero()
        {
            string path = World.Make();
            // Chunk (3, 5), the first in the directory, becomes chunk (0, 5).
            using (FileStream file = File.OpenWrite(path))
                file.Write(new byte[4], 0, 4);
            Camera.Viewport = new Vector2(1024, 544);
            TileMap map = new TileMap(path);
            // Where eight presses of Up from chunk (3, 5) put the view: the range ends two blocks
            // into chunk row 6.
            Camera.Location = new Vector2(48, 40);
            map.ReconstructMap();
            // Row 56 is block y 40 + 56 = 96, the first of chunk row 6, and its cell is filled.
            Assert.NotEmpty(map.Rows[56].Columns[0].HeightTiles);
            // One press of Left from chunk (0, 5).
            Camera.Location = new Vector2(-5, 80);
            map.ReconstructMap();
            // With the corner at x -5, columns 0 to 4 are blocks -5 to -1, left of chunk 0, and
            // stay empty; column 5 is block 0.
            Assert.Empty(map.Rows[0].Columns[4].HeightTiles);
            Assert.NotEmpty(map.Rows[0].Columns[5].HeightTiles);
        }

        [Fact]
        public void SetRotationWrapsWithinZeroToThree()
        {
            using (Game1 game = new Game1(World.Make(), IntPtr.Zero))
            {
                // rotation is private, so it is read by reflection.
                var rotation = typeof(Game1).GetField("rotation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                game.SetRotation(-1);
                // Turning left from 0 wraps to 3, and turning right from 3 wraps back to 0.
                Assert.Equal(3, rotation.GetValue(game));
                game.SetRotation(1);
                Assert.Equal(0, rotation.GetValue(game));
                game.SetRotation(1);
                game.SetRotation(2);
                Assert.Equal(2, rotation.GetValue(game));
            }
        }

        [Fact]
        public void ChoosingAChunkMovesTheCameraAndCleanupDropsTheOthers()
        {
            string path = World.Make();
            using (MainWindow main = new MainWindow())
            using (Game1 game = Run(main, path))
            {
                // Entry 3 is chunk (4, 6), so the view moves to its corner (4 * 16, 6 * 16) = (64,
                // 96).
                main.Controls.OfType<ListBox>().Single().SelectedIndex = 3;
                Assert.Equal(new Vector2(64, 96), Camera.Location);
                ChunkTranslator.ChunkTranslator file = World.Open(path);
                for (int z = 1; z < 7; z++)
                    Assert.Equal((int)FileBlock(file, 64 + 5, 96 + 7, z).blockId, game.myMap.Rows[7].Columns[5].HeightTiles[z - 1].id);
                // Row 20 is block (69, 116), in chunk (4, 7), and its cell stays empty.
                Assert.Empty(game.myMap.Rows[20].Columns[5].HeightTiles);

                // Only chunks the current view uses keep their blocks: entry 0, chunk (3, 5), is
                // dropped and entry 3 is kept.
                game.myMap.PerformCleanup();
                ChunkTranslator.ChunkTranslator translator = game.myMap.GetTranslator();
                Assert.Null(translator.entries[0].chunk);
                Assert.NotNull(translator.entries[3].chunk);
            }
        }
    }
}
