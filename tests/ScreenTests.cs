using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.IO;
using SpaceGame.Maps;
using SpaceGame.States;
using SpaceGame.UI;
using SpaceGame.UI.Menus;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    static class TestHome
    {
        /// <summary>
        /// The saves go under the documents folder, here the Documents of a home of its own, set
        /// before any test reaches IOHandler, which reads its paths once.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Set()
        {
            string home = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    /// <summary>
    /// Starts the game for one frame, as the program does, with its saves in a folder of its own:
    /// the start menu is then the current state. The game is not disposed: the fixture's end runs
    /// on another thread than the one that opened the window, where SDL's shutdown can wait
    /// forever; the process's end closes the window.
    /// </summary>
    public sealed class StartedGame
    {
        internal readonly TheGame Game;

        public StartedGame()
        {
            Game = new TheGame();
            Game.RunOneFrame();
        }
    }

    /// <summary>
    /// The test classes that use the started game share one, and so never run at the same time:
    /// a process holds one game at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class StartedGameCollection : ICollectionFixture<StartedGame>
    {
        public const string Name = "Started game";
    }

    [Collection(StartedGameCollection.Name)]
    public class ScreenTests
    {
        private static GameTime Frame(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        [Fact]
        public void StartMenuButtonsOpenThePagesTheyName()
        {
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());

            start.ButtonPressed("New World");
            Assert.IsType<CreateWorldMenu>(start.CurrentMenu);
            start.ButtonPressed("Load World");
            Assert.IsType<LoadWorldMenu>(start.CurrentMenu);
            start.ButtonPressed("New Character");
            Assert.IsType<CreateCharacterMenu>(start.CurrentMenu);
            start.ButtonPressed("Settings");
            Assert.IsType<SettingsMenu>(start.CurrentMenu);
        }

        [Fact]
        public void ThePromptsLeftButtonIsTheYes()
        {
            bool confirmed = false, cancelled = false;
            PromptMenu prompt = new PromptMenu("Sure?");
            prompt.AttachConfirmPressedHandler((s, e) => confirmed = true);
            prompt.AttachCancelPressedHandler((s, e) => cancelled = true);
            prompt.Update(Frame(16));

            // The buttons are 22 pixels square, 5 below the prompt, at 99 and 127 across.
            prompt.Pressed(prompt.X + 99 + 11, prompt.Y + prompt.Height + 5 + 11);

            Assert.True(confirmed);
            Assert.False(cancelled);
            Assert.True(prompt._isDead);
        }

        [Fact]
        public void AVolumeRaisedInTheSettingsMenuIsSavedAndReadBack()
        {
            SettingsMenu menu = new SettingsMenu();
            menu.Update(Frame(16));
            int before = Settings.MusicVolume;

            // The music volume box is the first of the third row; its right arrow sits where
            // FaceOptionBox puts it.
            Rectangle left = ContentHandler.GetCompiledRectangle("SpriteSheets/hudSpriteSheetMap", "buttonLeft");
            Rectangle right = ContentHandler.GetCompiledRectangle("SpriteSheets/hudSpriteSheetMap", "buttonRight");
            Rectangle bottomRight = ContentHandler.GetCompiledRectangle("SpriteSheets/hudSpriteSheetMap", "optionHolderBottomRight");
            int centerY = 44 + 80 / 2 - bottomRight.Height;
            Vector2 rightArrow = new Vector2(16 + 210 - 47, centerY - left.Height / 2);
            Input.ScreenMousePosition = new Vector2(menu.X, menu.Y) + new Vector2(0, 2 * 90) + rightArrow + new Vector2(right.Width / 2, right.Height / 2);
            Input.LeftMouseButtonPressed = true;
            menu.Update(Frame(16));
            Input.LeftMouseButtonPressed = false;

            Assert.Equal(before + 1, Settings.MusicVolume);

            // Read back from the settings database, as at the next start.
            Settings.MusicVolume = 0;
            IOHandler.Initialize();
            Assert.Equal(before + 1, Settings.MusicVolume);
        }

        [Fact]
        public void AWorldDeletedFromTheLoadWorldMenuIsGoneOnceTheStartMenuHasUpdated()
        {
            StartMenuState start = Assert.IsType<StartMenuState>(TheGame.GetState());
            string name = "Doomed" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TheGame.CreateNewMap(name, MapSize.SMALL, MapGenType.HEPHAESTUS, "sandbox");
            string path = IOHandler._mapDirectoryPath + "/" + name + "-Map.s3db";
            Assert.True(File.Exists(path));
            start.ButtonPressed("Load World");
            LoadWorldMenu menu = Assert.IsType<LoadWorldMenu>(start.CurrentMenu);

            // Its line in the list picked, no to loading it; Delete under the list, yes.
            int index = IOHandler.GetExistingMapsData().FindIndex(m => m._mapName == name);
            float lineHeight = ContentHandler.GetFont("Fonts/PFTempestaFiveNormal").MeasureString(name).Y;
            Click(menu, new Vector2(20, 50 + (index + 0.5f) * lineHeight));
            PlayPathTests.Answer(start, false);
            Click(menu, new Vector2(150, 300 + 40 + 16));
            PlayPathTests.Answer(start);
            start.Update(Frame(16));

            Assert.DoesNotContain(IOHandler.GetExistingMapsData(), m => m._mapName == name);
            Assert.False(File.Exists(path));
        }

        private static void Click(Menu menu, Vector2 local)
        {
            Input.ScreenMousePosition = new Vector2(menu.X, menu.Y) + local;
            Input.LeftMouseButtonPressed = true;
            menu.Update(Frame(16));
            Input.LeftMouseButtonPressed = false;
        }

        [Fact]
        public void QuickSlotItemsFollowTheQuickKeysAndTheNumberKeysPickTheSlot()
        {
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            NewHUD.LoadContent();
            NewHUD.BeginGame();
            NewHUD.SetActivePlayer(player);
            WristLight wristLight = new WristLight();
            GrabLaser grabLaser = new GrabLaser();
            player.AddDerivedHeldItem(wristLight);
            player.AddDerivedHeldItem(grabLaser);

            // The wrist light toggles, so Q switches it on and, pressed again, off.
            PressKey(Keys.Q);
            Assert.Contains(wristLight, NewHUD.ActiveQuickSlotItems);
            Assert.Same(NewHUD.ActiveQuickSlotItems, player.ActiveQuickSlotHeldItems);
            PressKey(Keys.Q);
            Assert.DoesNotContain(wristLight, NewHUD.ActiveQuickSlotItems);

            // Built-in items are tools, the first slot; its key picks it and again puts it away.
            PressKey(Keys.D1);
            Assert.Equal("Tools", NewHUD.SelectedSlot.Category);
            Assert.Same(grabLaser, NewHUD.SelectedSlot.SelectedItem);
            PressKey(Keys.D1);
            Assert.Null(NewHUD.SelectedSlot);
        }

        /// <summary>
        /// One frame with the key down after one with it up, as GameInput leaves the keyboard
        /// before the HUD updates.
        /// </summary>
        private static void PressKey(Keys key)
        {
            GameInput._oldKeyboardState = new KeyboardState();
            GameInput._currentKeyboardState = new KeyboardState(key);
            NewHUD.Update(Frame(16));
            GameInput._oldKeyboardState = GameInput._currentKeyboardState;
            GameInput._currentKeyboardState = new KeyboardState();
        }
    }
}
