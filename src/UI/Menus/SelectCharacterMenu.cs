/*
 * Reads the saved players' data once through IOHandler and adds their names to a single
 * TextOptionBox in the same order, so a box index is also an index into _playersData. Each Update
 * moves the box to the menu's position and compares its selected index with last frame's. Only a
 * change to a real index calls StartMenuState.SelectPlayer, and Draw puts the box at that same
 * position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.IO;
using SpaceGame.States;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Start menu list of the saved characters; picking one makes it the current character. The
    /// start menu's character display stays raised while this menu is open.
    /// </summary>
    class SelectCharacterMenu : Menu
    {
        private static int _boxWidth = 300;
        private static int _boxHeight = 300;

        private StartMenuState _startMenuState;
        private List<PlayerData> _playersData;
        private TextOptionBox _charactersBox;
        /// <summary>
        /// Starts at -1, so the first pick made after the menu opens counts as a change.
        /// </summary>
        private int _lastSelectedIndex = -1;

        public SelectCharacterMenu(StartMenuState startMenuState)
        {
            _startMenuState = startMenuState;

            _charactersBox = new TextOptionBox(Vector2.Zero, _boxWidth, _boxHeight, "Characters");
            // The list is read only here, so a character saved after this menu is built does not
            // appear in it.
            _playersData = IOHandler.GetExistingPlayersData();
            foreach (PlayerData playerData in _playersData)
            {
                _charactersBox.AddTextOption(playerData._playerName);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // The menu's base bounds are exactly the one box, 300 by 300.
            _baseMenuBounds = new Rectangle(0, 0, _boxWidth, _boxHeight);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _charactersBox.Update(gameTime, _position);

            int selectedIndex = _charactersBox.GetSelectedIndex();
            // Holding the same pick does not call SelectPlayer again every frame, and a negative
            // index (nothing picked) is skipped.
            if (selectedIndex != _lastSelectedIndex && selectedIndex >= 0)
            {
                _startMenuState.SelectPlayer(_playersData[selectedIndex]);
            }
            _lastSelectedIndex = selectedIndex;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            _charactersBox.Draw(spriteBatch, _position);
        }
    }
}
