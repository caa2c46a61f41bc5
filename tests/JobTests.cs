using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SignsOfLife.Entities.Items.HeldItems.Misc.Seeds;
using SpaceGame.Background;
using SpaceGame.Containers;
using SpaceGame.Dialogue;
using SpaceGame.Effects;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Furniture;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Materials.MetalIngots;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.Items.Weapons.Melee.Picks;
using SpaceGame.Entities.Items.Weapons.Melee.Swords;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Items;
using SpaceGame.IO;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.States;
using SpaceGame.Types;
using SpaceGame.UI;
using SpaceGame.Utils;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The player's jobs in a world made by the game, played by the game's state: a new character,
    /// a new world, the game state started as the loading screen starts it. A frame runs what
    /// GameState.Update runs after reading the keyboard and mouse; the tests set what the keys
    /// and the mouse would (the player's input flags, GameInput's key and mouse states) or call
    /// what a key or click calls.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class JobTests : IDisposable
    {
        static readonly GameTime Frame = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(16));

        readonly string _oldMapDirectory = IOHandler._mapDirectoryPath;
        readonly string _worldsDirectory = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        readonly PlayerEntity _player;
        readonly Map _map;
        /// <summary>
        /// The tile column under the player's middle and the row of the ground it stands on,
        /// levelled before each test so the terrain is the same in every world.
        /// </summary>
        readonly int _column, _groundRow;

        public JobTests(StartedGame game)
        {
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());
            // The world is saved in a folder of its own, gone after the test.
            Directory.CreateDirectory(_worldsDirectory);
            IOHandler._mapDirectoryPath = _worldsDirectory;
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            player.MachineName = "Jobs";
            start.CreateCharacter(player, new List<ArmorItem>());
            TheGame._map = TheGame.CreateNewMap("Jobs" + Guid.NewGuid().ToString("N"), MapSize.SMALL, MapGenType.HEPHAESTUS, "sandbox");

            // A port of its own, as a game that someone runs on this machine may hold the usual one.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            GameState._port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            TheGame.SetState(new GameState(true));

            _player = TheGame._playerEntity;
            _map = TheGame._map;
            _column = (int)(_player.CurGlobalCenter.X / Map.TILE_WIDTH);
            _groundRow = (int)((_player.Y + _player.Height) / Map.TILE_HEIGHT);
            for (int x = _column - 12; x <= _column + 12; x++)
            {
                for (int y = _groundRow - 24; y < _groundRow; y++)
                {
                    _map.SetTile(x, y, null, false);
                }
                _map.SetTileByID(x, _groundRow, (int)TileType.TILE_DIRT, false, 0, false);
            }
            Frames(30);
        }

        /// <summary>
        /// Back to the start menu, which saves the world, before its folder goes.
        /// </summary>
        public void Dispose()
        {
            GameState._port = 25565;
            TheGame.SetState(new StartMenuState());
            IOHandler._mapDirectoryPath = _oldMapDirectory;
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_worldsDirectory, true);
        }

        /// <summary>
        /// Frames of 16 milliseconds, or as long as given (under a second, as a frame is).
        /// </summary>
        void Frames(int count, int milliseconds = 16)
        {
            GameTime frame = new GameTime(Frame.TotalGameTime, TimeSpan.FromMilliseconds(milliseconds));
            for (int i = 0; i < count; i++)
            {
                TheGame._server.Update(frame);
                TheGame._client.Update(frame);
                EntityHandler.updateProjectiles(TheGame._map, frame);
                TheGame._map.Update(frame, _player);
                TheGame._hud.Update(frame, _player);
                TheGame._server.UpdateComplete();
                TheGame._client.UpdateComplete();
                DialogueHandler.Update(frame);
                NewHUD.Update(frame);
                GameInput._oldMouseState = GameInput._currentMouseState;
            }
        }

        /// <summary>
        /// One frame with the key down after one with it up, as the HUD reads the keys.
        /// </summary>
        void PressKey(Keys key)
        {
            GameInput._oldKeyboardState = new KeyboardState();
            GameInput._currentKeyboardState = new KeyboardState(key);
            Frames(1);
            GameInput._oldKeyboardState = GameInput._currentKeyboardState;
            GameInput._currentKeyboardState = new KeyboardState();
        }

        /// <summary>
        /// Puts the mouse over a point of the world, as the screen shows it.
        /// </summary>
        void MouseAt(Vector2 globalPoint)
        {
            Vector2 screen = globalPoint - _map._screenGameFieldPosition;
            GameInput._currentMouseState = new MouseState((int)screen.X, (int)screen.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// A left click at a point of the screen: a frame with the button down, one with it up.
        /// </summary>
        void Click(float screenX, float screenY)
        {
            GameInput._currentMouseState = new MouseState((int)screenX, (int)screenY, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Frames(1);
            GameInput._currentMouseState = new MouseState((int)screenX, (int)screenY, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Frames(1);
        }

        /// <summary>
        /// A click at a point of the screen as GameInput's mouse handling takes it: frames with
        /// the button down, as long as a quick click holds it, then one with it up.
        /// </summary>
        void MouseClick(Vector2 screen, bool right)
        {
            foreach (ButtonState button in new[] { ButtonState.Pressed, ButtonState.Pressed, ButtonState.Pressed, ButtonState.Pressed, ButtonState.Pressed, ButtonState.Released })
            {
                GameInput._oldMouseState = GameInput._currentMouseState;
                GameInput._currentMouseState = new MouseState((int)screen.X, (int)screen.Y, 0, right ? ButtonState.Released : button, ButtonState.Released, right ? button : ButtonState.Released, ButtonState.Released, ButtonState.Released);
                GameInput.HandleMouse(_player, TheGame._hud);
                Frames(1);
            }
        }

        static Vector2 TileCenter(int x, int y)
        {
            return new Vector2(x * Map.TILE_WIDTH + Map.TILE_WIDTH / 2, y * Map.TILE_HEIGHT + Map.TILE_HEIGHT / 2);
        }

        /// <summary>
        /// The tool, taken from the weapons slot, swung with the mouse at a point of the world:
        /// the button held down for frames until the job is done, or a few seconds have gone (the
        /// game's own client joins its server a second after the start, and the server does what
        /// a swing sends it).
        /// </summary>
        void Swing(HeldItem tool, Vector2 at, Func<bool> done)
        {
            _player.GetInventory().AddItem(tool);
            PressKey(Keys.D2);
            Frames(30);
            Assert.Same(tool, _player.HeldItem);

            MouseAt(at);
            _player.LeftMouseDown = true;
            for (int i = 0; i < 300 && !done(); i++)
            {
                Frames(1);
                Thread.Sleep(10);
            }
            _player.LeftMouseDown = false;
        }

        [Fact]
        public void WalkingMovesThePlayerTheWayItsKeyGoes()
        {
            float x = _player.X;
            _player.MovingRight = true;
            Frames(30);
            Assert.True(_player.VelX > 0);
            Assert.True(_player.X > x + 20, "from " + x + " to " + _player.X);

            _player.MovingRight = false;
            _player.MovingLeft = true;
            Frames(60);
            Assert.True(_player.X < x, "from " + x + " to " + _player.X);
        }

        [Fact]
        public void AJumpLeavesTheGroundAndComesBackDown()
        {
            float y = _player.Y;
            _player.HoldingSpace = true;
            Frames(1);
            _player.HoldingSpace = false;
            Assert.True(_player.VelY < 0);
            Frames(10);
            Assert.True(_player.Y < y - 20, "from " + y + " to " + _player.Y);
            Frames(120);
            Assert.Equal(y, _player.Y);
            Assert.True(_player.isOnGround());
        }

        [Fact]
        public void BootsDraggedFromTheirSlotToTheBagAreTakenOffAndLieInTheBag()
        {
            TinBoots boots = new TinBoots();
            Container bag = _player.GetInventory();
            GameInput.ToggleWindow(_player, TheGame._hud._equipWindow);
            EquipWindow equipWindow = TheGame._hud._equipWindow;
            equipWindow.X = bag.X + bag.Width + 20;
            Vector2 feet = new Vector2(equipWindow.X + equipWindow._equipFeetBounds.Center.X, equipWindow.Y + equipWindow._equipFeetBounds.Center.Y);
            Assert.True(equipWindow.Equip(_player, boots, feet.X, feet.Y));

            PlayPathTests.Mouse(feet, ButtonState.Pressed);
            PlayPathTests.Mouse(new Vector2(bag.X + bag.Width / 2, bag.Y + bag.Height / 2), ButtonState.Released);

            Assert.Contains(boots, bag.Contents);
            Assert.False(equipWindow.IsEquipped(boots));
        }

        [Fact]
        public void AJetpackOnTheBackLiftsThePlayerWhileSpaceIsHeld()
        {
            Jetpack jetpack = new Jetpack();
            _player.GetInventory().AddItem(jetpack);
            GameInput.ToggleWindow(_player, TheGame._hud._equipWindow);
            EquipWindow equipWindow = TheGame._hud._equipWindow;
            // Dropped on the back slot of the equip window, as a drag from the inventory ends.
            _player.GetInventory().RemoveItem(jetpack);
            Rectangle back = equipWindow._equipBackBounds;
            Assert.True(equipWindow.Equip(_player, jetpack, equipWindow.X + back.Center.X, equipWindow.Y + back.Center.Y));

            float y = _player.Y;
            _player.HoldingSpace = true;
            Frames(90);
            // Far higher than a jump goes, and still climbing.
            Assert.True(_player.Y < y - 300, "from " + y + " to " + _player.Y);
            Assert.True(_player.VelY < 0);
        }

        [Fact]
        public void TheWristToolBurnsAwayTheBlockUnderTheMouseAndTheBlockDrops()
        {
            PressKey(Keys.D1);
            Frames(30);
            Assert.IsType<WristLaser>(_player.HeldItem);

            int x = _column + 2, y = _groundRow;
            MouseAt(TileCenter(x, y));
            _player.LeftMouseDown = true;
            for (int i = 0; i < 600 && _map.GetTileUnsafe(x, y) != null; i++)
            {
                Frames(1);
            }
            _player.LeftMouseDown = false;
            Assert.Null(_map.GetTileUnsafe(x, y));
            Frames(5);

            // What the block gives (its own block, or what its data says it drops) lies where it was.
            Assert.Contains(_map.GetChunkAtTile(x, y).NearbyItems, item => (int)(item.CurGlobalCenter.X / Map.TILE_WIDTH) == x);
        }

        [Fact]
        public void APickSwungAtTheBlockBesideThePlayerBreaksItAndTheBlockDrops()
        {
            // On the ground, clear of the player (who is a little wider than a tile).
            int x = _column + 2, y = _groundRow - 1;
            _map.SetTileByID(x, y, (int)TileType.TILE_DIRT, false, 0, false);
            Swing(new IronPick(), TileCenter(x, y), () => _map.GetTileUnsafe(x, y) == null);
            Assert.Null(_map.GetTileUnsafe(x, y));
            Frames(5);
            // Its block, or now and then what its data says it drops.
            Assert.Contains(_map.GetChunkAtTile(x, y).NearbyItems, item => (int)(item.CurGlobalCenter.X / Map.TILE_WIDTH) == x);
        }

        [Fact]
        public void AHoeSwungAtTheGrassInFrontBaresTheGroundWhereADroppedAcornGrowsIntoATree()
        {
            // The levelled dirt in front of the player's feet, grown over.
            int x = _column + 1, y = _groundRow;
            Tile ground = _map.GetTileUnsafe(x, y);
            ground.CoveringType = CoveringType.GRASS;
            _map.SetTile(x, y, ground, false);
            Swing(new Hoe(), TileCenter(x, y), () => _map.GetTileUnsafe(x, y).CoveringType != CoveringType.GRASS);
            Assert.Equal(CoveringType.NULL, _map.GetTileUnsafe(x, y).CoveringType);

            // An acorn dropped over it lands, plants itself and, in game time, grows into a tree;
            // the acorn is gone then.
            SeedAcorn acorn = new SeedAcorn();
            _map.AddNewItem(x * Map.TILE_WIDTH + 16 - acorn.Width / 2, (y - 3) * Map.TILE_HEIGHT, acorn);
            for (int i = 0; i < 200 && acorn._planted != 1; i++)
            {
                Frames(1);
            }
            Assert.Equal(1, acorn._planted);
            Frames(250, 999);
            Assert.Contains(_map.GetChunkAtTile(x, y).GrowingPlants, plant => plant is Tree && Math.Abs(plant._baseCenter.X - TileCenter(x, y).X) < 16);
            Assert.True(acorn.IsDead);
        }

        [Fact]
        public void AnAxeSwungAtATreeFellsTheSegmentUnderTheMouseAndWoodDrops()
        {
            // A tree of four segments, as the world plants one, a tile from the player.
            Vector2 foot = new Vector2(TileCenter(_column + 2, _groundRow).X, _groundRow * Map.TILE_HEIGHT);
            _map._biome.PlantTree(_map, foot, 2, 4);
            Tree tree = _map.GetChunkAtPoint(foot).GrowingPlants.OfType<Tree>().Last();
            Vector2 at = foot - new Vector2(0, Tree.SEGMENT_HEIGHT * 1.5f);
            TreeSegment segment = _map.GetClosestTreeSegmentAtPoint(at);
            Swing(new BasaltAxe(), at, () => !tree._treeSegmentDict.ContainsKey(segment._Id));
            Assert.False(tree._treeSegmentDict.ContainsKey(segment._Id));
            Frames(5);
            Assert.Contains(_map.GetChunkAtPoint(foot).NearbyItems, item => item is MaterialBoard);
        }

        [Fact]
        public void AnEntropyBladeSwungInAPocketDeepInTheGroundLightsItAroundTheHand()
        {
            int floor = _groundRow + 30;
            for (int x = _column - 3; x <= _column + 3; x++)
            {
                for (int y = floor - 5; y < floor; y++)
                {
                    _map.SetTile(x, y, null, false);
                }
            }
            _player.X = _column * Map.TILE_WIDTH;
            _player.Y = floor * Map.TILE_HEIGHT - _player.Height;
            _player.Moved(_map, true);
            Frames(5);
            int cellX = (int)(_player.CurGlobalCenter.X / (Map.TILE_WIDTH / Map._lightingSubdivisions));
            int cellY = (int)(_player.CurGlobalCenter.Y / (Map.TILE_HEIGHT / Map._lightingSubdivisions));
            Assert.Equal(0, _map.GetLightLevel(cellX, cellY));

            Swing(new EntropyBlade(), TileCenter(_column + 3, floor - 2), () => _map.GetLightLevel(cellX, cellY) > 0);
            Assert.True(_map.GetLightLevel(cellX, cellY) > 0);
        }

        [Fact]
        public void ABlockFromTheBlocksSlotIsPlacedWhereTheMouseIs()
        {
            BlockItem dirt = new BlockItem(Config.GetTileConfigData((int)TileType.TILE_DIRT));
            dirt.Amount = 3;
            _player.GetInventory().AddItem(dirt);
            PressKey(Keys.D3);
            Frames(30);
            Assert.Same(dirt, _player.HeldItem);

            int x = _column + 3, y = _groundRow - 1;
            MouseAt(TileCenter(x, y));
            _player.LeftMouseDown = true;
            Frames(5);
            _player.LeftMouseDown = false;

            Assert.Equal((int)TileType.TILE_DIRT, _map.GetTileUnsafe(x, y).TileID);
            Assert.Equal(2, dirt.Amount);
        }

        [Fact]
        public void TheCreativeWindowOpensAndIsDrawnWithItsItems()
        {
            GameInput.ToggleWindow(_player, TheGame._creativeContainer);
            Frames(1);
            TheGame.GetState().Draw(Frame);

            Assert.False(TheGame._creativeContainer.Hidden);
            Assert.Contains(TheGame._creativeContainer.Contents, item => item is BlockItem);
        }

        [Fact]
        public void ARationRightClickedInTheBagIsEaten()
        {
            FoodRation rations = new FoodRation();
            rations.Amount = 2;

            MouseClick(InTheOpenBag(rations), true);

            Assert.Equal(1, rations.Amount);
            Assert.Contains(rations, _player.GetInventory().Contents);
        }

        [Fact]
        public void AStackHoveredInTheBagHasItsDetailsShownAndClickedTheirSliderAndSplitMakeTwoStacks()
        {
            MaterialBoard boards = new MaterialBoard { Amount = 5 };
            Vector2 onBoards = InTheOpenBag(boards);

            PlayPathTests.Mouse(onBoards, ButtonState.Released);
            TheGame.GetState().Draw(Frame);
            ItemDetailPopup popup = TheGame._hud.ItemDetailPopup;
            Assert.Same(boards, popup.Item);
            Assert.False(popup.Clicked);

            // A click pins the details; their slider is dragged to the middle, then Split.
            PlayPathTests.Mouse(onBoards, ButtonState.Pressed);
            PlayPathTests.Mouse(onBoards, ButtonState.Released);
            Assert.True(popup.Clicked);
            TheGame.GetState().Draw(Frame);
            Rectangle knob = PopupField<Rectangle>(popup, "_lastSplitButtonBounds");
            Rectangle strip = PopupField<Rectangle>(popup, "_splitBounds");
            PlayPathTests.Mouse(knob.Center.ToVector2(), ButtonState.Pressed);
            PlayPathTests.Mouse(new Vector2(strip.Center.X, knob.Center.Y), ButtonState.Released);
            TheGame.GetState().Draw(Frame);
            PressPopupButton(popup, "Split");

            List<InventoryItem> stacks = _player.GetInventory().Contents.Where(i => i is MaterialBoard).ToList();
            Assert.Equal(2, stacks.Count);
            Assert.Equal(5, stacks.Sum(i => i.Amount));
            Assert.False(popup.Clicked);
        }

        [Fact]
        public void ARockClickedInTheBagIsTrashedFromItsDetails()
        {
            MaterialGreyRock rock = new MaterialGreyRock();
            Vector2 onRock = InTheOpenBag(rock);
            PlayPathTests.Mouse(onRock, ButtonState.Pressed);
            PlayPathTests.Mouse(onRock, ButtonState.Released);
            TheGame.GetState().Draw(Frame);

            PressPopupButton(TheGame._hud.ItemDetailPopup, "Trash");

            Assert.DoesNotContain(rock, _player.GetInventory().Contents);
        }

        /// <summary>
        /// The item put into the bag and the menu opened; gives the item's middle on the screen.
        /// </summary>
        Vector2 InTheOpenBag(InventoryItem item)
        {
            Container bag = _player.GetInventory();
            bag.AddItem(item);
            GameInput.toggleMenu(_player);
            Frames(1);
            return new Vector2(bag.X + item.LocalX + item.Width / 2, bag.Y + item.LocalY + item.Height / 2);
        }

        static T PopupField<T>(ItemDetailPopup popup, string name)
        {
            return (T)typeof(ItemDetailPopup).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);
        }

        /// <summary>
        /// A press and a release on the button of the pinned details, where they were last drawn.
        /// </summary>
        static void PressPopupButton(ItemDetailPopup popup, string label)
        {
            int index = PopupField<List<string>>(popup, "_buttonLabels").IndexOf(label);
            Vector2 button = PopupField<List<Rectangle>>(popup, "_buttonBounds")[index].Center.ToVector2();
            PlayPathTests.Mouse(button, ButtonState.Pressed);
            PlayPathTests.Mouse(button, ButtonState.Released);
        }

        [Fact]
        public void AChairRightClickedInTheWorldIsWalkedToAndSatOnEvenInsideTheEscapePod()
        {
            WoodChair chair = new WoodChair();
            Vector2 place = TileCenter(_column + 3, _groundRow - 1);
            // The pod's box holds the chair; its floor is the ground.
            _map.AddStaticPrefab(new SP_EscapePod(), new IntPoint(_column - 1, _groundRow - 7));
            _map.AddNewItem(place.X, place.Y, chair);
            Frames(30);

            MouseClick(chair.CurGlobalCenter - _map._screenGameFieldPosition, true);
            for (int i = 0; i < 300 && !_player.IsSitting; i++)
            {
                Frames(1);
            }

            Assert.True(_player.IsSitting);
            Assert.Same(_player, chair.EntitySittingOnMe);
        }

        [Fact]
        public void ClicksOnTheAIsDialogueBoxTakeItNodeByNodeToItsEnd()
        {
            // The tools slot, and the mouse wheel on to the AI activator.
            PressKey(Keys.D1);
            for (int i = 0; i < 4 && !(_player.HeldItem is AIActivator); i++)
            {
                GameInput._currentMouseState = new MouseState(0, 0, GameInput._oldMouseState.ScrollWheelValue - 120, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                Frames(30);
            }
            Assert.IsType<AIActivator>(_player.HeldItem);

            // Used in the world, it opens the AI's dialogue over the player; the box is laid out
            // as it is drawn.
            MouseClick(TileCenter(_column + 6, _groundRow - 4) - _map._screenGameFieldPosition, false);
            TheGame.GetState().Draw(Frame);
            Vector2 onTheBox = new Vector2(_player.X, _player.Y - 40);
            DialogueBox box = DialogueHandler.GetDialogueBoxAtPoint(onTheBox);
            Assert.NotNull(box);

            MouseClick(onTheBox - _map._screenGameFieldPosition, false);
            TheGame.GetState().Draw(Frame);
            Assert.Same(box, DialogueHandler.GetDialogueBoxAtPoint(onTheBox));

            // The last node's click ends it, and the held activator does not open it again.
            MouseClick(onTheBox - _map._screenGameFieldPosition, false);
            Frames(30);
            TheGame.GetState().Draw(Frame);
            Assert.True(box.IsDead);
            Assert.Null(DialogueHandler.GetDialogueBoxAtPoint(onTheBox));
            Assert.False(_player.AIEntity.IsActive);
        }

        [Fact]
        public void AnItemClickedInTheWorldGoesIntoTheInventory()
        {
            FlareGunShell shells = new FlareGunShell();
            shells.Amount = 4;
            Vector2 place = TileCenter(_column + 2, _groundRow - 1);
            _map.AddNewItem(place.X, place.Y, shells);
            Frames(30);

            GameInput.toggleMenu(_player);
            // What a click in the world does: the item under the mouse is picked up.
            InventoryItem clicked = _map.getInventoryItemAtPoint(shells.CurGlobalCenter);
            Assert.Same(shells, clicked);
            TheGame._client.PickUpItemFromWorld(clicked);
            Frames(10);

            Assert.Contains(shells, _player.GetInventory().Contents);
            Assert.False(shells.IsInWorld);
            Assert.DoesNotContain(shells, _map.GetChunkAtTile(_column + 2, _groundRow - 1).NearbyItems);
        }

        [Theory]
        [InlineData((int)InventoryItemType.PISTOL_9MM)]
        [InlineData((int)InventoryItemType.PULSE_RIFLE)]
        public void AGunFromTheWeaponsSlotFiresItsRoundsAndEachFrameIsDrawn(int gunType)
        {
            Ammo_9mm rounds = new Ammo_9mm();
            rounds.Amount = 20;
            _player.GetInventory().AddItem(rounds);
            _player.GetInventory().AddItem(InventoryItemHandler.GetNewItemByItemTypeID(gunType));
            PressKey(Keys.D2);
            Frames(30);
            Gun gun = Assert.IsAssignableFrom<Gun>(_player.HeldItem);

            MouseAt(TileCenter(_column + 10, _groundRow - 2));
            _player.LeftMouseDown = true;
            for (int i = 0; i < 120; i++)
            {
                Frames(1);
                TheGame.GetState().Draw(Frame);
            }
            _player.LeftMouseDown = false;
            // Rounds are loaded from the bag, and more than one of them fired.
            Assert.True(gun.AmmoInClip < 20 - rounds.Amount - 1);
        }

        [Fact]
        public void APotionFromTheConsumablesSlotIsDrunkWithAClick()
        {
            _player.GetInventory().AddItem(new BlastPotion());
            PressKey(Keys.D4);
            Frames(30);
            Assert.IsType<BlastPotion>(_player.HeldItem);

            _player.LeftMouseDown = true;
            for (int i = 0; i < 300 && !_player.Dying; i++)
            {
                Frames(1);
            }
            _player.LeftMouseDown = false;
            // This one kills the drinker.
            Assert.True(_player.Dying);
        }

        [Fact]
        public void ASpikePotionThrownFromTheConsumablesSlotRaisesSpikesThatGoAgain()
        {
            _player.GetInventory().AddItem(new SpikePotion());
            PressKey(Keys.D4);
            Frames(30);
            Assert.IsType<SpikePotion>(_player.HeldItem);

            MouseAt(TileCenter(_column + 3, _groundRow));
            _player.RightMouseDown = true;
            Frames(60);
            _player.RightMouseDown = false;
            for (int i = 0; i < 600 && !_map.Effects.Exists(e => e is SpikePotionEffect); i++)
            {
                Frames(1);
            }
            Assert.Contains(_map.Effects, e => e is SpikePotionEffect);

            for (int i = 0; i < 600 && _map.Effects.Count > 0; i++)
            {
                Frames(1);
            }
            Assert.Empty(_map.Effects);
        }

        [Fact]
        public void ARecipePickedInTheCraftingWindowTakesItsMaterialsAndGivesItsItem()
        {
            MaterialBoard boards = new MaterialBoard();
            boards.Amount = 3;
            _player.GetInventory().AddItem(boards);

            CraftingWindow window = TheGame._hud._craftingWindow;
            GameInput.ToggleWindow(_player, window);
            Assert.False(window.Hidden);
            Assert.True(_player.IsMenuOpen);

            // The list starts folded: the first header is Melee Weapons; opened, its newest recipe
            // is the line below it. Lines are as tall as their text in the list's font, left of the
            // scroll bar.
            SpriteFont font = ContentHandler.GetFont("Fonts/PFTempestaFiveNormal");
            float header = new ChatLine(font, "Melee Weapons", 117 - 5).Height;
            float club = new ChatLine(font, "Wooden Club", 117 - 5).Height;
            Click(window.X + 20, window.Y + 56 + header / 2);
            Click(window.X + 20, window.Y + 56 + header + club / 2);

            // The boards dragged from the inventory onto the first material slot.
            _player.GetInventory().RemoveItem(boards);
            boards.LocalX = 150 + 4;
            boards.LocalY = 201 + 4;
            window.AddItem(boards);
            boards.DroppedInBag();
            Frames(1);

            // The craft button, at 218, 267 in the window.
            Click(window.X + 218 + 4, window.Y + 267 + 4);

            Assert.DoesNotContain(boards, window.Contents);
            Assert.Contains(_player.GetInventory().Contents, item => item is WoodenClub);
        }
    }
}
