/*
 * Names each value of a block's type byte: Chunk casts the byte to BlockId, Tile picks a block's
 * texture and tile-set cell from it, and MainWindow lists every member except Selection and
 * DrawSelection as the block palette, by name. Members take consecutive values, so inserting or
 * moving one shifts every later id and changes which file byte and which tile-set cell it stands
 * for.
 */
namespace ChunkTranslator
{
    /// <summary>
    /// The game's block ids, as stored in a block's type byte. Selection and DrawSelection are the
    /// editor's own highlight tiles; they lie above 255, so they can never be written into a file.
    /// </summary>
    public enum BlockId
    {
        /// <summary>
        /// Air is 0 and each member is one more than the one before: Granite is 3, so its tile-set
        /// cell is column 3 % 16 = 3 of row 3 / 16 = 0.
        /// </summary>
        Air, Bedrock, Dirt, Granite, Sandstone, Cobblestone, Gravel, Sand, Grass, OakWood,
        BirchWood, SpruceWood, OakLeaves, BirchLeaves, SpruceLeaves, Glass, CoalOre, WickerLamp,
        Water, TallGrass, RedFlower, Planks, CoalChunk, Stick, PurpleFlower, WhiteFlower,
        StoneBricks, CraftingTable, DryBush, StoneAxe, WoodenShovel, Torch, WoodenPickaxe,
        WoodenAxe, StoneShovel, StonePickaxe, IronShovel, IronAxe, IronPickaxe, IronOre, IronIngot,
        CopperOre, CopperIngot, MalachiteChunk, FramedGlass, Chest, SolidIronBlock,
        /// <summary>
        /// Tile turns a block's cell with the view only when its name ends in "Stairs", so renaming
        /// a stairs member changes how it is drawn.
        /// </summary>
        SolidCopperBlock, StoneStairs, WoodenStairs, StoneBrickStairs, SandstoneStairs,
        SandstoneSlab, StoneSlab, StoneBrickSlab, WoodenSlab, WoodenDoor, IronDoor, CellDoor,
        Ladder, Window, Snow, Ice, ChristmasTree, Furnace, Furnace2, Limestone, Basalt, Marble,
        MarbleStairs, MarbleSlab, MalachiteBlock, Clay, BrickWall, Brick, BrickSlab, BrickStairs,
        RawBird, CookedBird, StoneChunk, WoodenSpear, StoneSpear, IronSpear, WoodenTrapdoor,
        CellTrapdoor, Snowball, SpikedPlank, GrassTrap, RawBacon, CookedBacon, Bucket, WaterBucket,
        Magma, MagmaBucket, WoodenFence, BasaltSlab, BasaltStairs, Sign, Sign2, LargeDryBush,
        SaltpeterOre, SulphurOre, SaltpeterChunk, SulphurChunk, Fire, SmallGunpowderKeg,
        MediumGunpowderKeg, LargeGunpowderKeg, Match, Gunpowder, MilkBucket, Diamond, DiamondOre,
        DiamondEdgeShovel, DiamondEdgeAxe, DiamondTipPickaxe, DiamondTipSpear, Compass, Egg,
        Sapling, Thermometer, Hygrometer, WoodenMachete, StoneMachete, IronMachete,
        DiamondEdgeMachete, SolidDiamondBlock, Cactus, PaintedPlanks, PaintBucket, WhitePigment,
        Pumpkin, JackOLantern, ElectricWire, ElectricWire2, ElectricWire3, ElectricWire4,
        LogicANDGate, Battery, Lightbulb, LogicNOTGate, Switch, Button, LogicORGate, PressurePlate,
        DelayGate, SRLatch, ElectricDetonator, GermaniumOre, GermaniumCrystal, SolidCoalBlock,
        Photodiode, LED, WireThroughPlanks, WireThroughStone, WireThroughSemiconductor,
        LogicXORGate, RandomGenerator, Saddle, Leather, Whistle, RawFish, CookedFish,
        PaintedGranite, PaintedBricks, PaintedBasalt, WoodenFenceGate, Magnet, Soil, WoodenRake,
        /// <summary>
        /// DiamondSpikesRake is 172 and Rye is set to 174, so 173 has no member; a type byte of 173
        /// casts to an unnamed BlockId whose ToString gives "173".
        /// </summary>
        StoneRake, IronRake, DiamondSpikesRake, Rye = 174, Flour, Dough, Bread, Boat,
        MotionDetector, DigitalToAnalogConverter, AnalogToDigitalConverter, FourLED,
        SoundGenerator, FourBitCounter, SevenSegmentDisplay, MemoryBank, RealTimeClock,
        TruthTableCircuit, Gravestone, TreasureGenerator, Bow, Arrow, IronFence, IronFenceGate,
        /// <summary>
        /// Bomb is 201; bytes 202 to 255 likewise have no name and are not in the block list.
        /// </summary>
        Rod, Feather, Ivy, String, Target, Crossbow, Bomb,
        /// <summary>
        /// Selection is 256 and DrawSelection 257, so Tile finds their cells in row 16 of the tile
        /// set.
        /// </summary>
        Selection = 256, DrawSelection
    }
}
