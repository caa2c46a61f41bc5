using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities;
using SpaceGame.Containers;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Explosives;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Network;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.States;
using SpaceGame.UI;
using SpaceGame.UI.Menus;
using SpaceGame.Utils;
using Xunit;
using TheGame = SpaceGame.SpaceGame;
using FlareGunShell = SpaceGame.Entities.Items.Weapons.Guns.Projectiles.FlareGunShell;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The started game played from its start menu, as a player does: the menus' own handlers
    /// make the character and the world, and the loading screen's thread makes and loads the
    /// world while the game runs frame by frame.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class PlayPathTests : IDisposable
    {
        private readonly TheGame _game;

        public PlayPathTests(StartedGame game)
        {
            _game = game.Game;
            // Other test classes read the data files again without the textures that the game's
            // LoadContent gives them.
            Config.LoadData();
            // The game hosts on a free port, apart from other games on this machine.
            UseAFreePort();
        }

        /// <summary>
        /// GameState._port set to a port that nothing on this machine listens on.
        /// </summary>
        private static void UseAFreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            GameState._port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        public void Dispose()
        {
            if (TheGame.GetState() is StartMenuState == false)
            {
                TheGame.SetState(new StartMenuState());
            }
        }

        [Fact]
        public void TheStartMenuLeadsThroughANewCharacterAndANewWorldIntoPlay()
        {
            string worldName = PlayANewWorld();

            Assert.IsType<GameState>(TheGame.GetState());
            Assert.Equal(worldName, TheGame._map.Name);
            Assert.Contains(TheGame._playerEntity, TheGame._map.Players);
            Assert.Contains(IOHandler.GetExistingMapsData(), m => m._mapName == worldName);
        }

        [Fact]
        public void QuittingSavesTheWorldAndLoadingItAgainBringsBackItsChanges()
        {
            string worldName = PlayANewWorld();
            FramesUntilTheIntroEnds();
            Map map = TheGame._map;
            int x = (int)(TheGame._playerEntity.X / Map.TILE_WIDTH) + 12;
            int y = map.GetHighestBlock(x);
            // A dug tile, a door left locked open and an item put in the bank.
            map.SetTile(x, y, null, true);
            SP_TechDoor door = new SP_TechDoor();
            map.AddStaticPrefab(door, new IntPoint(x + 4, map.GetHighestBlock(x + 4) - 7));
            door.SetState("locked-open", true);
            FlareGunShell shell = new FlareGunShell();
            NewSaveHandler.ApplyLocalItemIDRecursively(shell);
            TheGame._bank.AddItem(shell);
            // A block in the bag, which comes back as a block item given its tile.
            BlockItem stone = (BlockItem)InventoryItemHandler.GetNewItemByItemType(InventoryItemType.BLOCK_ITEM);
            stone.SetTileDataByID((int)TileType.TILE_STONE);
            NewSaveHandler.ApplyLocalItemIDRecursively(stone);
            TheGame._playerEntity.GetInventory().AddItem(stone);

            QuitAndLoad(worldName);

            Assert.Null(TheGame._map.GetTileUnsafe(x, y));
            StaticPrefab loadedDoor = StaticPrefab._staticPrefabByIDDict[door.ID];
            Assert.IsType<SP_TechDoor>(loadedDoor);
            Assert.Equal("locked-open", loadedDoor.State);
            Assert.Contains(TheGame._bank.Contents, item => item is FlareGunShell && item.ItemID == shell.ItemID);

            // Held from the blocks slot (key 3), it is drawn in the hand and as the placing beam.
            GameInput._oldKeyboardState = new KeyboardState();
            GameInput._currentKeyboardState = new KeyboardState(Keys.D3);
            NewHUD.Update(new GameTime());
            for (int i = 0; i < 30; i++)
            {
                Frame();
            }
            BlockItem held = Assert.IsType<BlockItem>(TheGame._playerEntity.HeldItem);
            Assert.Equal((int)TileType.TILE_STONE, held.TileData.ID);
        }

        [Fact]
        public void ANewEarthWorldOpensWithTheIntroAndPlayGoesOnOnTheGround()
        {
            PlayANewWorld();
            PlayerEntity player = TheGame._playerEntity;
            Map map = TheGame._map;
            // The player comes down seated in the pod, at dawn, with the clock stopped.
            Assert.NotNull(player.CurVehicle);
            Assert.False(map.UpdatingTime);

            FramesUntilTheIntroEnds();

            Assert.Null(player.CurVehicle);
            Assert.True(player.isOnGround());
            Assert.True(Graphics.DrawLighting);
            Assert.True(map.SpawningEnabled);
            int time = map._timeMS;
            Frame();
            Assert.NotEqual(time, map._timeMS);
        }

        [Fact]
        public void ANewEarthWorldLoadedAfterAnotherWasPlayedStartsWithNoIntroAndHoldsOnePod()
        {
            string worldName = PlayANewWorld();
            FramesUntilTheIntroEnds();
            TheGame.SetState(new StartMenuState());
            PlayANewWorld();

            QuitAndLoad(worldName);
            for (int i = 0; i < 60; i++)
            {
                Frame();
            }

            Assert.Null(TheGame._playerEntity.CurVehicle);
            Assert.True(TheGame._map.UpdatingTime);
            Assert.Single(TheGame._map._chunks.Cast<Chunk>().SelectMany(c => c.StaticPrefabs), sp => sp is SP_EscapePod);
        }

        [Fact]
        public void ItemsFromASavedBagDroppedIntoTheWorldAreThereAfterItIsSavedAndLoaded()
        {
            string worldName = PlayANewWorld();
            FramesUntilTheIntroEnds();
            TheGame._playerEntity.GetInventory().AddItem(new FoodRation());
            TheGame._playerEntity.GetInventory().AddItem(new MaterialBoard { LocalX = 40 });
            QuitAndLoad(worldName);

            // Tab, and each item dragged from the bag onto the ground beside the player.
            PlayerEntity player = TheGame._playerEntity;
            Container bag = player.GetInventory();
            GameInput.toggleMenu(player);
            Frame();
            int side = 0;
            foreach (InventoryItem item in bag.Contents.Where(i => i is FoodRation || i is MaterialBoard).ToList())
            {
                side += 40;
                Vector2 ground = player.CurGlobalCenter + new Vector2(side, -20) - TheGame._map._screenGameFieldPosition;
                Mouse(new Vector2(bag.X + item.LocalX + item.Width / 2, bag.Y + item.LocalY + item.Height / 2), ButtonState.Pressed);
                Mouse(ground, ButtonState.Released);
                Assert.DoesNotContain(item, bag.Contents);
            }
            for (int i = 0; i < 30; i++)
            {
                Frame();
            }
            QuitAndLoad(worldName);

            List<InventoryItem> onTheGround = TheGame._map._chunks.Cast<Chunk>().SelectMany(c => c.InventoryItems).ToList();
            Assert.Contains(onTheGround, i => i is FoodRation);
            Assert.Contains(onTheGround, i => i is MaterialBoard);
        }

        [Fact]
        public void ABombSavedInAWorldAndLoadedAgainExplodesWhenRightClicked()
        {
            string worldName = PlayANewWorld();
            FramesUntilTheIntroEnds();
            Map map = TheGame._map;
            int column = (int)(TheGame._playerEntity.CurGlobalCenter.X / Map.TILE_WIDTH) - 4;
            map.AddNewItem(column * Map.TILE_WIDTH, (map.GetHighestBlock(column) - 3) * Map.TILE_HEIGHT, new BarrelBombMedium());
            for (int i = 0; i < 60; i++)
            {
                Frame();
            }
            QuitAndLoad(worldName);

            map = TheGame._map;
            InventoryItem bomb = map._chunks.Cast<Chunk>().SelectMany(c => c.InventoryItems).Single(i => i is BarrelBombMedium);
            int ground = map.GetHighestBlock(column);
            Mouse(bomb.CurGlobalCenter - map._screenGameFieldPosition, ButtonState.Released, ButtonState.Pressed);
            for (int i = 0; i < 600 && bomb.IsInWorld; i++)
            {
                Frame();
            }

            Assert.False(bomb.IsInWorld);
            Assert.Null(map.GetTileUnsafe(column, ground));
        }

        [Fact]
        public void ACrateRightClickedInTheWorldOpensAndHoldsTheItemsDraggedIntoItAfterALoad()
        {
            string worldName = PlayANewWorld();
            FramesUntilTheIntroEnds();
            int column = (int)(TheGame._playerEntity.CurGlobalCenter.X / Map.TILE_WIDTH) - 4;
            TheGame._map.AddNewItem(column * Map.TILE_WIDTH, (TheGame._map.GetHighestBlock(column) - 3) * Map.TILE_HEIGHT, new TechCrateSmall());
            TheGame._playerEntity.GetInventory().AddItem(new FoodRation());
            TheGame._playerEntity.GetInventory().AddItem(new MaterialBoard { LocalX = 40 });
            QuitAndLoad(worldName);
            for (int i = 0; i < 30; i++)
            {
                Frame();
            }

            // The crate right-clicked; the ration and the boards read back with the bag dragged
            // into its window.
            Map map = TheGame._map;
            Container bag = TheGame._playerEntity.GetInventory();
            TechCrateSmall crate = map._chunks.Cast<Chunk>().SelectMany(c => c.InventoryItems).OfType<TechCrateSmall>().Single();
            Container window = crate.GetContainerUI();
            Mouse(crate.CurGlobalCenter - map._screenGameFieldPosition, ButtonState.Released, ButtonState.Pressed);
            Assert.True(TheGame._hud.IsTempUIElement(window));
            int side = 0;
            foreach (InventoryItem item in bag.Contents.Where(i => i is FoodRation || i is MaterialBoard).ToList())
            {
                side += 40;
                Mouse(new Vector2(bag.X + item.LocalX + item.Width / 2, bag.Y + item.LocalY + item.Height / 2), ButtonState.Pressed);
                Mouse(new Vector2(window.X + side, window.Y + window.Height / 2), ButtonState.Released);
                Assert.Contains(item, window.Contents);
            }
            QuitAndLoad(worldName);

            crate = TheGame._map._chunks.Cast<Chunk>().SelectMany(c => c.InventoryItems).OfType<TechCrateSmall>().Single();
            List<InventoryItem> inside = crate.GetContainerUI().Contents;
            Assert.Equal(2, inside.Count);
            Assert.Contains(inside, i => i is FoodRation);
            Assert.Contains(inside, i => i is MaterialBoard);
            Assert.NotEqual(inside[0].ItemID, inside[1].ItemID);
        }

        [Fact]
        public void AJoinedPlayersBagIsInItsOwnSavesOnceItsGameEndsAndNoWorldIsWrittenThere()
        {
            PlayANewWorld();
            TheGame.SetState(new StartMenuState());
            // The host: a server of its own on another free port, which answers from the world in
            // play when the joined player asks.
            Server host = new Server();
            UseAFreePort();
            host.Start(GameState._port);
            try
            {
                Assert.IsType<StartMenuState>(TheGame.GetState()).JoinGame("127.0.0.1");
                FramesUntilPlay();
                Map ownWorld = TheGame._map;
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The host's world comes, then its chunks around the player, which end the pause.
                while (TheGame._map == ownWorld || TheGame._paused)
                {
                    Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(20), "The host's world never came.");
                    host.Update(new GameTime());
                    Frame();
                }
                FlareGunShell shell = new FlareGunShell();
                NewSaveHandler.ApplyLocalItemIDRecursively(shell);
                TheGame._playerEntity.GetInventory().AddItem(shell);
                int playerId = TheGame._playerEntity.LocalPlayerId;
                string[] saves = Directory.GetFiles(IOHandler._saveDirectoryPath, "*", SearchOption.AllDirectories);

                TheGame.SetState(new StartMenuState());

                // A new character's bag is empty.
                Assert.IsType<FlareGunShell>(Assert.Single(NewSaveHandler.RetrievePlayerEntity(playerId).GetInventory().Contents));
                Assert.Equal(saves, Directory.GetFiles(IOHandler._saveDirectoryPath, "*", SearchOption.AllDirectories));
            }
            finally
            {
                host.Stop();
            }
        }

        /// <summary>
        /// The mouse at a point of the screen with the buttons as given, as GameInput's mouse
        /// handling takes it.
        /// </summary>
        internal static void Mouse(Vector2 screen, ButtonState left, ButtonState right = ButtonState.Released)
        {
            GameInput._oldMouseState = GameInput._currentMouseState;
            GameInput._currentMouseState = new MouseState((int)screen.X, (int)screen.Y, 0, left, ButtonState.Released, right, ButtonState.Released, ButtonState.Released);
            GameInput.HandleMouse(TheGame._playerEntity, TheGame._hud);
        }

        /// <summary>
        /// Quit to Main Menu, which saves the world and reads the character back, then Load World
        /// and the frames until play.
        /// </summary>
        private void QuitAndLoad(string worldName)
        {
            TheGame.SetState(new StartMenuState());
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());
            start.LoadWorld(IOHandler.GetExistingMapsData().Find(m => m._mapName == worldName));
            FramesUntilPlay();
        }

        /// <summary>
        /// New Character, a name and yes; New World, a name and yes; the frames until play and a
        /// few of play. Gives the world's name.
        /// </summary>
        private string PlayANewWorld()
        {
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());
            // Names are unique among the saves of the started game.
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            string characterName = "Ada" + suffix;
            string worldName = "World" + suffix;

            start.ButtonPressed("New Character");
            Type(characterName);
            Frame();
            Answer(start);
            Assert.Equal(characterName, TheGame._playerEntity.MachineName);

            Frame();
            start.ButtonPressed("New World");
            Type(worldName);
            Frame();
            Answer(start);
            Assert.IsType<MapLoadingState>(TheGame.GetState());
            FramesUntilPlay();
            for (int i = 0; i < 5; i++)
            {
                Frame();
            }
            return worldName;
        }

        /// <summary>
        /// Typed characters and then Enter, as the window hands them to EventInput.
        /// </summary>
        private static void Type(string text)
        {
            MethodInfo charEntered = typeof(EventInput).GetMethod("OnCharEntered", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo keyDown = typeof(EventInput).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (char c in text)
            {
                charEntered.Invoke(null, new object[] { c });
            }
            keyDown.Invoke(null, new object[] { Keys.Enter });
        }

        /// <summary>
        /// A click on the open prompt's yes button, or its no button.
        /// </summary>
        internal static void Answer(StartMenuState start, bool yes = true)
        {
            Assert.True(start.IsPromptOpen);
            PromptMenu prompt = (PromptMenu)typeof(StartMenuState).GetField("_promptMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(start);
            prompt.Pressed(prompt.X + (yes ? 99 : 127) + 11, prompt.Y + prompt.Height + 5 + 11);
        }

        /// <summary>
        /// One frame as Game.Run's loop runs it: the frame, then the work that other threads (the
        /// loading screen's) hand to this one.
        /// </summary>
        private void Frame()
        {
            _game.RunOneFrame();
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// The game's own update in frames of 50 ms of game time, drawn now and then, until the
        /// intro's pod has landed and the day has come; then a second of frames.
        /// </summary>
        private void FramesUntilTheIntroEnds()
        {
            GameState state = Assert.IsType<GameState>(TheGame.GetState());
            for (int i = 0; i < 4000 && (TheGame._playerEntity.CurVehicle != null || !TheGame._map.UpdatingTime); i++)
            {
                state.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(50)));
                if (i % 50 == 0)
                {
                    Frame();
                }
            }
            for (int i = 0; i < 60; i++)
            {
                Frame();
            }
        }

        private void FramesUntilPlay()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (TheGame.GetState() is GameState == false)
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromMinutes(2), "The loading screen never handed on to play.");
                Frame();
            }
        }
    }
}
