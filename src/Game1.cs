/*
 * Runs an XNA tile-map view inside a Windows Forms editor: it draws stacked height tiles in
 * isometric projection onto a host control's handle and turns mouse and keyboard input into map
 * edits, selections and camera moves. The constructor sends device output to that handle and keeps
 * the framework's own window hidden. Initialize sizes the visible grid from the viewport and hooks
 * mouse events on the form's XNA control, and LoadContent fills the static Tile textures and
 * builds the TileMap from the path. Update pans the camera or shifts minZ, throttled by lockKeys,
 * and rebuilds the map. Draw walks the grid in one of four orders chosen by rotation, layering
 * tiles, selection overlays and the cursor marker. frm must be assigned before the game starts,
 * because Initialize and LoadContent call into it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ChunkTranslator;

namespace TileEngine
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region variables

        /// <summary>
        /// Host form; it supplies the XNA control, the selected block, the paste and selection
        /// flags, and receives block info and the active chunk.
        /// </summary>
        public MainWindow frm;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        IntPtr drawSurface;
        
        /// <summary>
        /// Both start at 40, which is what the constructor copies into dimensions; Initialize later
        /// recomputes them from the viewport, but dimensions keeps the 40 by 40 value.
        /// </summary>
        int squaresAcross = 40;
        int squaresDown = 40;
        /// <summary>
        /// Paste preview filled once by Update while frm.paste is set and the field is null;
        /// DrawStoredSelection indexes it by offset from the paste anchor.
        /// </summary>
        public Block[,,] selectedBlocks;
        /// <summary>
        /// _total_frames is counted by Draw and turned into _fps at the end of each 50 ms window in
        /// Update.
        /// </summary>
        int _total_frames, _fps;
        float _elapsed_time;
        /// <summary>
        /// Separate timer that triggers myMap.PerformCleanup every 5000 ms.
        /// </summary>
        float _elapsed_cleanup_time;

        string path;

        SpriteFont pericles6;

        public TileMap myMap;
        /// <summary>
        /// Set once a key has acted and cleared at the end of the next 50 ms window, so holding a
        /// key moves at most one step per window.
        /// </summary>
        bool lockKeys = false;

        /// <summary>
        /// View orientation in the range 0 to 3, kept there by SetRotation; it selects the draw
        /// order in Draw and the axis mapping of the arrow keys in Update.
        /// </summary>
        int rotation = 0;
        float mouseRotation;
        /// <summary>
        /// Subtracted per height level from a tile's layer depth; with BackToFront sorting, a
        /// smaller depth is drawn later, so higher tiles in a stack land on top.
        /// </summary>
        float heightRowDepthMod = 0.00001f;

        /// <summary>
        /// Grid size passed to the map's coordinate conversions, paste and edit calls.
        /// </summary>
        Vector2 dimensions;

        List<int> specialCare;
        #endregion

        public Game1(string path, IntPtr drawSurface)
        {
            specialCare = new List<int>();
            specialCare.Add(31);
            this.path = path;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            dimensions = new Vector2(squaresAcross,
                                        squaresDown);
            this.drawSurface = drawSurface;

            // Before the device is created, the handler points its presentation window at
            // drawSurface so frames appear in the host control.
            graphics.PreparingDeviceSettings +=
            new EventHandler<PreparingDeviceSettingsEventArgs>
            (graphics_PreparingDeviceSettings);

            // Any attempt by the game's own form to become visible is reverted by
            // Game1_VisibleChanged.
            System.Windows.Forms.Control.FromHandle(this.Window.Handle).VisibleChanged +=
                new EventHandler(Game1_VisibleChanged);
        }

        void graphics_PreparingDeviceSettings(object sender,
            PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = drawSurface;
        }

        /// <summary>
        /// Hides the framework window each time it turns visible; the rendering still goes to
        /// drawSurface.
        /// </summary>
        void Game1_VisibleChanged(object sender, EventArgs e)
        {
            if (System.Windows.Forms.Control.FromHandle(this.Window.Handle).Visible)
            {
                System.Windows.Forms.Control.FromHandle(this.Window.Handle).Visible = false;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The device presents to drawSurface, so this viewport has the host control's back
            // buffer size.
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            Camera.Viewport = new Vector2(viewport.Width, viewport.Height);

            // Float division, then truncation, then doubling plus a margin; e.g. a Viewport.Y of
            // 600 and a TileHeight of 64 give (int)(600/32 + 2) = 20, so 20*2+16 = 56 rows.
            squaresDown = (int)(Camera.Viewport.Y / (Tile.TileHeight / 2) + 2) * 2 + 16;
            squaresAcross = (int)(Camera.Viewport.X / Tile.TileWidth + 2) * 2 + 16;
            base.Initialize();
            // Hooked after base.Initialize, which runs LoadContent, so myMap exists before any of
            // these handlers can fire.
            frm.GetXna().MouseMove += new System.Windows.Forms.MouseEventHandler(gameform_MouseMove);
            frm.GetXna().MouseDown +=new System.Windows.Forms.MouseEventHandler(gameform_MouseDown);
            frm.GetXna().MouseWheel += new System.Windows.Forms.MouseEventHandler(Game1_MouseWheel);
        }

        /// <summary>
        /// Each wheel step moves minZ by one within 0 to 126 and rebuilds the map, even when minZ
        /// is already at a limit.
        /// </summary>
        void Game1_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (myMap.minZ < 126)
                {
                    myMap.minZ += 1;
                }
            }
            else
            {
                if (myMap.minZ > 0)
                {
                    myMap.minZ--;
                }
            }
            myMap.ReconstructMap();
        }

        /// <summary>
        /// Called when graphics resources need to be loaded. Override this method
        /// to load any component-specific graphics resources.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Textures are kept in static Tile fields, which DrawBlock reads through
            // Tile.GetTexture.
            Tile.TileSetTexture = Content.Load<Texture2D>(@"Textures\TileSets\Textures");
            Tile.Torch = Content.Load<Texture2D>(@"Textures\TileSets\Torch");
            Tile.PaintedPlanks = Content.Load<Texture2D>(@"Textures\TileSets\PaintedPlanks");
            Tile.PaintedGranite = Content.Load<Texture2D>(@"Textures\TileSets\PaintedGranite");
            Tile.PaintedBricks = Content.Load<Texture2D>(@"Textures\TileSets\PaintedBricks");
            Tile.PaintedBasalt = Content.Load<Texture2D>(@"Textures\TileSets\PaintedBasalt");
            Tile.BasaltStairs = Content.Load<Texture2D>(@"Textures\TileSets\BasaltStairs");
            Tile.MarbleStairs = Content.Load<Texture2D>(@"Textures\TileSets\MarbleStairs");
            Tile.BrickStairs = Content.Load<Texture2D>(@"Textures\TileSets\BrickStairs");
            Tile.StoneBrickStairs = Content.Load<Texture2D>(@"Textures\TileSets\StoneBricksStairs");
            Tile.SandstoneStairs = Content.Load<Texture2D>(@"Textures\TileSets\SandstoneStairs");
            Tile.WoodenStairs = Content.Load<Texture2D>(@"Textures\TileSets\WoodenStairs");
            Tile.StoneStairs = Content.Load<Texture2D>(@"Textures\TileSets\StoneStairs");

            // The form loads its block list only after the tile textures are in place.
            frm.LoadBlocks();
            pericles6 = Content.Load<SpriteFont>(@"Fonts\Pericles6");

            // The map is built from the path given to the constructor, and its translator is then
            // handed to the form.
            myMap = new TileMap(path);
            frm.SetTranslator(myMap.GetTranslator());
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Modes are tested in order: a pending paste wins and is consumed by one click; otherwise
        /// the click edits or selects a block.
        /// </summary>
        private void gameform_MouseDown(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // point is in screen-grid cells, not map coordinates; ModifyCurrentChunk gets rotation
            // and dimensions to convert them.
            Vector2 point = GetMouseCoords();
            if (frm.paste)
            {
                myMap.PasteSelection(GetMouseCoords(), rotation, dimensions, frm.selection);
                frm.paste = false;
                return;
            }
            if (!frm.selecting)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // Left click writes the form's selected block at layer maxZ - 1; right click
                    // writes id 0 at the same layer.
                    myMap.ModifyCurrentChunk((int)point.X, (int)point.Y, myMap.maxZ - 1, frm.selectedBlock, rotation, dimensions);
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    myMap.ModifyCurrentChunk((int)point.X, (int)point.Y, myMap.maxZ - 1, 0, rotation, dimensions);
                }
            }
            else
            {
                // Selection needs map coordinates, so the cell is converted here before it is
                // passed to the form.
                Vector2 temp = myMap.GetRealCoordinates((int)point.X, (int)point.Y, rotation, dimensions);
                frm.SelectBlock((int)temp.X, (int)temp.Y, myMap.maxZ - 1);
            }
        }

        private void gameform_MouseMove(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Raw control pixels are stored; GetMouseCoords scales them to the viewport when Draw
            // asks for the cursor cell.
            Camera.MousePoint = new Vector2(e.X, e.Y);
            frm.MouseMove(e.X, e.Y);

        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The paste preview is taken once from the current selection and is not refreshed by
            // this method while it is non-null.
            if (frm.paste)
            {
                if (selectedBlocks == null)
                {
                    selectedBlocks = myMap.GetSelectedAreaContent(myMap.GetSelectedArea(frm.selection), true);
                }
            }


           if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();


            bool redraw = false;

            KeyboardState keyboard;
            // The form can suspend keyboard handling, for example while one of its own controls
            // takes input.
            if (!frm.dontAcceptKeys)
            {
                keyboard = Keyboard.GetState();
                if (!lockKeys)
                {
                    // Each arrow moves the camera 5 units along whichever map axis shows as that
                    // screen direction under the current rotation; e.g. at rotation 1, Left raises
                    // Y. The four tests are independent, so two arrows held together both apply in
                    // one update.
                    if (keyboard.IsKeyDown(Keys.Left))
                    {
                        lockKeys = true;
                        switch (rotation)
                        {
                            case 0:
                                Camera.Location.X -= 5;
                                break;
                            case 1:
                                Camera.Location.Y += 5;
                                break;
                            case 2:
                                Camera.Location.X += 5;
                                break;
                            case 3:
                                Camera.Location.Y -= 5;
                                break;
                        }
                        redraw = true;
                    }

                    if (keyboard.IsKeyDown(Keys.Right))
                    {
                        lockKeys = true;
                        switch (rotation)
                        {
                            case 0:
                                Camera.Location.X += 5;
                                break;
                            case 1:
                                Camera.Location.Y -= 5;
                                break;
                            case 2:
                                Camera.Location.X -= 5;
                                break;
                            case 3:
                                Camera.Location.Y += 5;
                                break;
                        }
                        redraw = true;
                    }

                    if (keyboard.IsKeyDown(Keys.Up))
                    {
                        lockKeys = true;
                        switch (rotation)
                        {
                            case 0:
                                Camera.Location.Y -= 5;
                                break;
                            case 1:
                                Camera.Location.X -= 5;
                                break;
                            case 2:
                                Camera.Location.Y += 5;
                                break;
                            case 3:
                                Camera.Location.X += 5;
                                break;
                        }
                        redraw = true;
                    }

                    if (keyboard.IsKeyDown(Keys.Down))
                    {
                        lockKeys = true;
                        switch (rotation)
                        {
                            case 0:
                                Camera.Location.Y += 5;
                                break;
                            case 1:
                                Camera.Location.X += 5;
                                break;
                            case 2:
                                Camera.Location.Y -= 5;
                                break;
                            case 3:
                                Camera.Location.X -= 5;
                                break;
                        }
                        redraw = true;
                    }

                    // The keypad allows minZ up to 127; lockKeys and redraw are set only when minZ
                    // actually changes.
                    if (keyboard.IsKeyDown(Keys.NumPad8))
                    {
                        if (myMap.minZ < 127)
                        {
                            lockKeys = true;
                            redraw = true;
                            myMap.minZ += 1;
                        }
                    }
                    if (keyboard.IsKeyDown(Keys.NumPad2))
                    {
                        if (myMap.minZ > 0)
                        {
                            lockKeys = true;
                            redraw = true;
                            myMap.minZ -= 1;
                        }
                    }
                }
            }

            if (redraw)
            {
                // Camera location divided by 16 gives the chunk index, the inverse of SetCamera;
                // e.g. X = 37 gives chunk 2.
                frm.SetActiveChunk((int)((Camera.Location.X) / 16), (int)((Camera.Location.Y) / 16));
                myMap.ReconstructMap();
            }

            _elapsed_time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            _elapsed_cleanup_time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (_elapsed_cleanup_time >= 5000f)
            {
                _elapsed_cleanup_time = 0;
                myMap.PerformCleanup();
            }

            // Frames in a 50 ms window times 20 estimate frames per second; e.g. 3 frames give 60.
            // The same window end releases lockKeys.
            if (_elapsed_time >= 50f)
            {
                _fps = _total_frames * 20;
                _total_frames = 0;
                _elapsed_time = 0;
                lockKeys = false;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            _total_frames++;
            GraphicsDevice.Clear(Color.Black);

            // BackToFront lets the depth values computed below decide overlap instead of draw
            // order.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // The origin is fixed at zero, so screen cells index the map directly and the camera
            // position does not enter this method.
            int minX = 0;
            int minY = 0;
            float depthZ;
            bool areaSelected = frm.IsAreaSelected();
            // Normalizer for depthZ; a cell's depth drops as its column plus row times TileWidth
            // grows, so cells further along the grid are drawn in front. If maxloc were 1600 and
            // TileWidth 64, cell j = 2, i = 3 gives 0.7 - 194/1600 = 0.57875.
            float maxloc = ((myMap.MapWidth + 1) * ((myMap.MapHeight + 1))*Tile.TileWidth) / 10;
            switch (rotation)
            {
                case 0:
                    // Rotation 0: screen cell (j, i) shows map column j of row i.
                    for (int i = 0; i < squaresDown; i++)
                    {
                        int newWidth = 0;
                        int newHeight = 0;
                        
                        bool draw = true;

                        for (int j = 0; j < squaresAcross; j++)
                        {

                            newWidth = minX + j;
                            newHeight = minY + i;
                            depthZ = 0.7f - (((newWidth + (newHeight * Tile.TileWidth))) / maxloc);
                            int HTcount = 0;
                            if (newWidth >= 0 && newHeight >= 0 && 
                                newWidth < myMap.MapWidth && newHeight < myMap.MapHeight )
                            {
                                // A column's stack is drawn bottom up; HTcount is the level, which
                                // raises the sprite on screen and nudges its depth forward.
                                foreach (HeightTile tile in myMap.Rows[newHeight].Columns[newWidth].HeightTiles)
                                {
                                    DrawBlock(tile,
                                              j, i, HTcount,depthZ, draw);

                                    if (areaSelected)
                                    {
                                        DrawStoredSelection(j, i, HTcount, depthZ);
                                    }
                                    HTcount++;
                                }
                                // The cursor marker is tested only against the top tile of the
                                // stack.
                                if (myMap.Rows[newHeight].Columns[newWidth].HeightTiles.Count > 0)
                                {
                                    DrawSelection(myMap.Rows[newHeight].Columns[newWidth].HeightTiles[myMap.Rows[newHeight].Columns[newWidth].HeightTiles.Count - 1],
                                        depthZ, j, i);
                                }
                            }
                        }
                    }
                    break;

                #region twist
                case 1:
                    // Rotation 1: i runs from squaresAcross down to 1, and screen cell (i, j)
                    // shows map row squaresDown - i, column j; e.g. with squaresDown 56, i = 50
                    // reads row 6.
                    for (int i = squaresAcross; i > 0; i--)
                    {
                        int newWidth = 0;
                        int newHeight = 0;
                        int HTcount = 0;
                        bool draw = true;

                        for (int j = 0; j < squaresDown; j++)
                        {

                            newHeight = minY + j;
                            newWidth = minX + i;
                            depthZ = 0.7f - (((newHeight + (newWidth * Tile.TileWidth))) / maxloc);
                            HTcount = 0;
                            if (newHeight >= 0 && squaresDown - newWidth >= 0 && 
                                newHeight < myMap.MapWidth && squaresDown - newWidth < myMap.MapHeight)
                            {
                                // The row index is squaresDown - newWidth, which the bounds test
                                // above keeps within Rows.
                                foreach (HeightTile tile in myMap.Rows[squaresDown - newWidth].Columns[newHeight].HeightTiles)
                                {
                                    DrawBlock(tile,
                                        i, j, HTcount, depthZ, draw);

                                    if (areaSelected)
                                    {
                                        DrawStoredSelection(i, j, HTcount, depthZ);
                                    }
                                    HTcount++;
                                }
                                if (HTcount > 0)
                                {
                                    DrawSelection(myMap.Rows[squaresDown - newWidth].Columns[newHeight].HeightTiles[myMap.Rows[squaresDown - newWidth].Columns[newHeight].HeightTiles.Count - 1],
                                            depthZ, i, j);
                                }
                            }
                        }
                    }
                    break;

                case 2:
                    // Rotation 2 mirrors both axes: screen cell (j, i) shows row squaresDown - i
                    // and column squaresAcross - j, with j running down from squaresAcross.
                    for (int i = 0; i < squaresDown; i++)
                    {
                        int newWidth = 0;
                        int newHeight = 0;
                        int HTcount = 0;
                        bool draw = true;

                        for (int j = squaresAcross; j > 0; j--)
                        {
                            newWidth = minX + j;
                            newHeight = minY + i;
                            depthZ = 0.7f - (((newWidth + (newHeight * Tile.TileWidth))) / maxloc);
                            HTcount = 0;
                            if (newWidth > 0 && newHeight > 0 &&
                                squaresAcross - newWidth < myMap.MapWidth && squaresDown - newHeight < myMap.MapHeight)
                            {
                                foreach (HeightTile tile in myMap.Rows[squaresDown-newHeight].Columns[squaresAcross-newWidth].HeightTiles)
                                {
                                    DrawBlock(tile,
                                        j, i, HTcount, depthZ, draw);

                                    if (areaSelected)
                                    {
                                        DrawStoredSelection(j, i, HTcount, depthZ);
                                    }
                                    HTcount++;
                                }
                                if (HTcount > 0)
                                {
                                    DrawSelection(myMap.Rows[squaresDown - newHeight].Columns[squaresAcross - newWidth].HeightTiles[myMap.Rows[squaresDown - newHeight].Columns[squaresAcross - newWidth].HeightTiles.Count - 1],
                                            depthZ, j, i);
                                }
                            }
                        }
                    }
                    break;

                case 3:
                    // Rotation 3: screen cell (i, j) shows row i and column squaresDown - j.
                    for (int i = squaresAcross; i > 0; i--)
                    {
                        int newWidth = 0;
                        int newHeight = 0;
                        int HTcount = 0;
                        bool draw = true;

                        for (int j = 0; j < squaresDown; j++)
                        {

                            newHeight = minY + j;
                            newWidth = minX + i;
                            depthZ = 0.7f - (((newHeight + (newWidth * Tile.TileWidth))) / maxloc);
                            HTcount = 0;
                            if (newHeight > 0 && newWidth > 0 &&
                                squaresDown - newHeight < myMap.MapWidth && newWidth < myMap.MapHeight )
                            {

                                foreach (HeightTile tile in myMap.Rows[newWidth].Columns[squaresDown - newHeight].HeightTiles)
                                {
                                    DrawBlock(tile,
                                        i, j, HTcount, depthZ, draw);

                                    if (areaSelected)
                                    {
                                        DrawStoredSelection(i, j, HTcount, depthZ);
                                    }
                                    HTcount++;
                                }
                            }
                            // HTcount is reset to zero for every cell, so this test only fires for
                            // a cell whose stack was drawn just above.
                            if (HTcount > 0)
                            {
                                DrawSelection(myMap.Rows[newWidth].Columns[squaresDown - newHeight].HeightTiles[myMap.Rows[newWidth].Columns[squaresDown - newHeight].HeightTiles.Count - 1],
                                        depthZ, i, j);
                            }
                        }
                    }
                    break;
                default:
                    break;
                #endregion
            }
            // Status text goes into the same batch, so it is sorted with the tiles.
            spriteBatch.DrawString(pericles6, "Rotation = " + rotation.ToString() + "  FPS=" + _fps, new Vector2(10, 20), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Takes chunk coordinates; multiplying by 16 turns them into the camera units that Update
        /// divides by 16.
        /// </summary>
        public void SetCamera(int x, int y)
        {
            // Focus is given to the game's window control after the camera is set from outside.
            System.Windows.Forms.Control.FromHandle(this.Window.Handle).Focus();
            Camera.Location.X = (x*16);
            Camera.Location.Y = (y*16);

            myMap.ReconstructMap();
        }

        public void DrawBlock(HeightTile tile, int x, int y, int heightRow, float depthOffset,
                              bool draw)
        {
            // Id 0 is the empty block written by a right click, so it produces no sprite.
            if (tile.id != 0)
            {
                if (draw)
                {
                    // Isometric projection: screen X = (x - y) * TileWidth/2 + Viewport.X/2 and
                    // screen Y = (x + y) * TileHeight/4 - Viewport.Y/2 - 25, raised by
                    // HeightTileOffset per level. With 64 by 64 tiles, an 800 by 600 viewport and
                    // x = 3, y = 1 at level 0, the sprite goes to (464, -261).
                    spriteBatch.Draw(Tile.GetTexture(tile), new Rectangle(
                                                     (int)(x*(Tile.TileWidth / 2) -
                                                     y*(Tile.TileWidth / 2) +
                                                     Camera.Viewport.X / 2),
                                                     (int)(x*(Tile.TileHeight / 4) +
                                                     y*(Tile.TileHeight / 4) -
                                                     Camera.Viewport.Y / 2 - 25) -
                                                     heightRow * Tile.HeightTileOffset,
                                                     Tile.TileWidth,
                                                     Tile.TileHeight),
                                       Tile.GetSourceRectangle(tile, rotation), Color.White, 0f, Vector2.Zero,
                                       SpriteEffects.None,
                                       depthOffset - (heightRow * heightRowDepthMod));
                }
            }
        }

        /// <summary>
        /// -1 steps back and any other value steps forward, wrapping within 0 to 3; e.g. 0 with -1
        /// gives 3, and 3 with +1 gives 0.
        /// </summary>
        public void SetRotation(int rotation)
        {
            if (rotation == -1)
            {
                if (this.rotation == 0)
                {
                    this.rotation = 3;
                }
                else
                {
                    this.rotation--;
                }
            }
            else
            {
                if (this.rotation == 3)
                {
                    this.rotation = 0;
                }
                else
                {
                    this.rotation++;
                }
            }
        }

        /// <summary>
        /// Called for every non-empty cell, so GetMouseCoords runs once per such cell per frame.
        /// </summary>
        public void DrawSelection(HeightTile tile, float depthOffset, int x, int y)
        {
            Vector2 selectedTile = GetMouseCoords();
            if (x == selectedTile.X && y == selectedTile.Y)
            {
                // The marker is drawn at level maxZ - minZ - 1, the top of the visible slice, and
                // slightly in front of the cell's own tiles.
                DrawBlock(new HeightTile((int)BlockId.Selection, 0),
                (int)selectedTile.X,
                (int)selectedTile.Y,
                myMap.maxZ-myMap.minZ-1, depthOffset - heightRowDepthMod,
                true);

                // The hovered column's top tile type and data are reported to the form.
                frm.SetBlockInfo("Type: " + ((BlockId)tile.id).ToString() + "  Data: " + tile.data);
            }
        }

        public void DrawStoredSelection(int x, int y, int z, float depthOffset)
        {
            // coords[0] and coords[1] are read as the lower and upper corners; the inclusive tests
            // below hold only when each component of coords[0] is no greater than that of
            // coords[1].
            Vector3[] coords = myMap.GetSelectedArea(frm.selection);

            if (!frm.paste)
            {
                Vector2 tempCoords = myMap.GetRealCoordinates(x, y, rotation, dimensions);
                // The level is offset by minZ so the box test uses map height and not the drawn
                // level.
                Vector3 selectionBorder = new Vector3(tempCoords, myMap.minZ + z);

                if (selectionBorder.X >= coords[0].X && selectionBorder.X <= coords[1].X && 
                    selectionBorder.Y >= coords[0].Y && selectionBorder.Y <= coords[1].Y &&
                    selectionBorder.Z >= coords[0].Z && selectionBorder.Z <= coords[1].Z)
                {
                    DrawBlock(new HeightTile((int)BlockId.DrawSelection, 0),
                        x,
                        y,
                        z, depthOffset - 0.0000001f,
                        true);
                }
            }
            else
            {
                // In paste mode the box is anchored at the map cell under the cursor, and its
                // height starts at layer maxZ - 1.
                Vector2 startCoords = myMap.GetRealCoordinates(
                    (int)GetMouseCoords().X,
                    (int)GetMouseCoords().Y,
                    rotation,
                    dimensions);

                // Extent is the corner difference; e.g. corners (2,3,5) and (6,4,5) give a 4 by 1
                // by 0 box.
                Vector3 selectedArea = new Vector3(
                    coords[1].X - coords[0].X,
                    coords[1].Y - coords[0].Y,
                    coords[1].Z - coords[0].Z);
                Vector3 selectionBorder = new Vector3(myMap.GetRealCoordinates(x, y, rotation, dimensions),
                    myMap.minZ + z);

                if (selectionBorder.X >= startCoords.X && selectionBorder.X <= (startCoords.X + selectedArea.X) &&
                    selectionBorder.Y >= startCoords.Y && selectionBorder.Y <= (startCoords.Y + selectedArea.Y) &&
                    selectionBorder.Z >= myMap.maxZ - 1 && selectionBorder.Z <= ((myMap.maxZ - 1) + selectedArea.Z))
                {
                    // Any exception from the lookup or the draw, such as an offset outside
                    // selectedBlocks or a null preview, makes that cell draw nothing.
                    try
                    {
                        // The block comes from the paste preview at its offset from the anchor,
                        // always from preview layer 0.
                        Block b = selectedBlocks[(int)selectionBorder.X - (int)startCoords.X,
                            (int)selectionBorder.Y - (int)startCoords.Y, 0];

                        DrawBlock(new HeightTile(b.BlockType, b.dataHIGH),
                            x,
                            y,
                            z, depthOffset - 0.0000001f,
                            true);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Inverts the isometric projection approximately, returning the screen-grid cell that
        /// DrawSelection and the mouse handlers compare against or convert.
        /// </summary>
        public Vector2 GetMouseCoords()
        {
            // Scales mouse pixels from the control size to the viewport size, since the two can
            // differ.
            float x_mouse = Camera.MousePoint.X * (Camera.Viewport.X / frm.GetXna().Width);
            float y_mouse = Camera.MousePoint.Y * (Camera.Viewport.Y / frm.GetXna().Height);


            int tileW = Tile.TileWidth;
            int tileH = Tile.TileHeight;

            int widthTiles = (int)(Camera.Viewport.X / tileW);
            int heightTiles = (int)(Camera.Viewport.Y / tileH);


            // Floors the rotated, tile-scaled position plus fixed offsets. With 64 by 64 tiles, an
            // 800 by 600 viewport matching the control and the mouse at (400, 300), widthTiles is
            // 12 and heightTiles 9, giving row floor(15.625 + 1.5) = 17 and col floor(3.125 +
            // 23.5) = 26.
            float row = (int)Math.Floor(((x_mouse + 2.0f * y_mouse) 
                                                / tileW + widthTiles - 10.5));
            float col = (int)Math.Floor((2.0f * y_mouse 
                                                - x_mouse) / tileH + heightTiles+14.5);

            return new Vector2(row, col);
        }
    }
}
