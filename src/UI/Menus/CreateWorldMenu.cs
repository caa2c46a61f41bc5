/*
 * Builds a name box and two choice boxes for world size and generation type, with the choices
 * taken from the MapSize and MapGenType enums minus their NULL value. Parallel lists keep those
 * values, so a box's OptionIndex turns back into an enum value. Enter in the name box runs
 * NameEntered, which checks the name against the saved maps and opens a prompt whose yes asks the
 * start menu state to create the world. Update and Draw pass the menu's position to the three
 * boxes in turn, and the character menu also uses MenuLabel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.IO;
using SpaceGame.Maps;
using SpaceGame.States;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Start menu page for a new world: its name, size and kind. Enter asks whether to make it;
    /// on yes the start menu generates it. A name that is empty or already taken is refused.
    /// </summary>
    class CreateWorldMenu : Menu
    {
        private static int _boxWidth = 210;
        private static int _boxHeight = 80;
        private static int _boxSpacing = 10;

        private StartMenuState _startMenuState;

        private NameOptionBox _nameBox;
        private FaceOptionBox _sizeBox;
        private FaceOptionBox _genTypeBox;
        /// <summary>
        /// This list is index-aligned with the size box's options, since the same loop fills both.
        /// </summary>
        private List<MapSize> _mapSizes = new List<MapSize>();
        private List<MapGenType> _mapGenTypes = new List<MapGenType>();

        private string _message = "Type a name and press Enter";

        public CreateWorldMenu(StartMenuState startMenuState)
        {
            _startMenuState = startMenuState;

            _nameBox = new NameOptionBox(Vector2.Zero, _boxWidth * 2 + _boxSpacing, _boxHeight, "World Name", 20);
            _nameBox.EnterPressed += NameEntered;

            // NULL, the unset value, is not offered.
            List<string> sizeLabels = new List<string>();
            foreach (MapSize mapSize in Enum.GetValues(typeof(MapSize)))
            {
                if (mapSize != MapSize.NULL)
                {
                    _mapSizes.Add(mapSize);
                    sizeLabels.Add(MenuLabel(mapSize));
                }
            }
            List<string> genTypeLabels = new List<string>();
            foreach (MapGenType mapGenType in Enum.GetValues(typeof(MapGenType)))
            {
                if (mapGenType != MapGenType.NULL)
                {
                    _mapGenTypes.Add(mapGenType);
                    genTypeLabels.Add(MenuLabel(mapGenType));
                }
            }

            // The labels serve as both labels and values, since only the picked index is used. The
            // size box sits at (0, 90) and the type box at (220, 90), under the name.
            _sizeBox = new FaceOptionBox(sizeLabels, sizeLabels, new Vector2(0, _boxHeight + _boxSpacing), _boxWidth, _boxHeight, "Size");
            _genTypeBox = new FaceOptionBox(genTypeLabels, genTypeLabels, new Vector2(_boxWidth + _boxSpacing, _boxHeight + _boxSpacing), _boxWidth, _boxHeight, "World Type");
        }

        /// <summary>
        /// A height of 160 + 10 + 30 = 200 and a width of 430 fit the name row, the box row and the
        /// message line.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Two rows of boxes and a line for the message.
            _baseMenuBounds = new Rectangle(0, 0, _boxWidth * 2 + _boxSpacing, _boxHeight * 2 + _boxSpacing + 30);
        }

        /// <summary>
        /// "NEW_EARTH" is shown as "New Earth".
        /// </summary>
        public static string MenuLabel(Enum value)
        {
            // Lower-cases the name, splits it on '_' and capitalises the first letter of each
            // word. A piece left empty by a doubled underscore stays empty, so "A__B" becomes "A
            // B".
            string[] words = value.ToString().ToLower().Split('_');
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length > 0)
                {
                    words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1);
                }
            }
            return string.Join(" ", words);
        }

        private void NameEntered(object sender, EventArgs args)
        {
            // While a prompt is up, further Enter presses do nothing.
            if (_startMenuState.IsPromptOpen)
            {
                return;
            }

            string worldName = _nameBox.Text;
            if (worldName.Length == 0)
            {
                _message = "The world needs a name";
                return;
            }
            // The name is compared, ignoring case, against every saved map's name.
            foreach (MapData mapData in IOHandler.GetExistingMapsData())
            {
                if (string.Equals(mapData._mapName, worldName, StringComparison.OrdinalIgnoreCase))
                {
                    _message = "A world of that name exists";
                    return;
                }
            }

            // The choices are read now and captured with the name, so changing a box while the
            // prompt is up does not change the world made.
            MapSize mapSize = _mapSizes[_sizeBox.OptionIndex];
            MapGenType mapGenType = _mapGenTypes[_genTypeBox.OptionIndex];
            _startMenuState.ShowPrompt("Create the world " + worldName + "?",
                (s, e) => _startMenuState.CreateWorld(worldName, mapSize, mapGenType), null);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _nameBox.Update(gameTime, _position);
            _sizeBox.Update(gameTime, _position);
            _genTypeBox.Update(gameTime, _position);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            _nameBox.Draw(spriteBatch, _position);
            _sizeBox.Draw(spriteBatch, _position);
            _genTypeBox.Draw(spriteBatch, _position);

            // Drawn the same way as the character menu's message: centred, and 20 pixels above the
            // bottom.
            Vector2 messageSize = ContentHandler._spriteFont.MeasureString(_message);
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, _message,
                new Vector2((int)(X + Width / 2 - messageSize.X / 2), (int)(Y + Height - 20)), Color.Cyan, Color.Black);
        }

        public override void CleanUp()
        {
            base.CleanUp();

            _nameBox.CleanUp();
        }
    }
}
