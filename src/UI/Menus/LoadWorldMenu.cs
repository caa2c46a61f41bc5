using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.IO;
using SpaceGame.Maps;
using SpaceGame.States;
using SpaceGame.Utils;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Start menu list of the saved worlds. Picking one asks whether to load it; on yes the start
    /// menu loads it. Delete, under the list, asks whether to delete the picked one.
    /// </summary>
    class LoadWorldMenu : Menu
    {
        private static int _boxWidth = 300;
        private static int _boxHeight = 300;

        private StartMenuState _startMenuState;
        private List<MapData> _existingMapsData;
        private TextOptionBox _worldsBox;
        private MenuButton _deleteButton;
        private int _lastSelectedIndex = -1;
        /// <summary>
        /// The text lines' part of the box, left of the scroll bar, as TextOptionBox lays it out.
        /// </summary>
        private Rectangle _listBounds = new Rectangle(16, 50, _boxWidth - 30 - 16, _boxHeight - 24);

        public LoadWorldMenu(StartMenuState startMenuState)
        {
            _startMenuState = startMenuState;

            _existingMapsData = IOHandler.GetExistingMapsData();
            FillWorldsBox();

            Rectangle holder = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder");
            _deleteButton = new MenuButton(_hudTexture, holder, holder,
                ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonHolder_greyscale"),
                new Vector2((_boxWidth - holder.Width) / 2, _boxHeight + 40));
        }

        /// <summary>
        /// A new list of the worlds, with none picked.
        /// </summary>
        private void FillWorldsBox()
        {
            _worldsBox = new TextOptionBox(Vector2.Zero, _boxWidth, _boxHeight, "Worlds");
            foreach (MapData mapData in _existingMapsData)
            {
                _worldsBox.AddTextOption(mapData._mapName);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            _baseMenuBounds = new Rectangle(0, 0, _boxWidth, _boxHeight + 80);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _worldsBox.Update(gameTime, _position);

            // A click on the list that keeps the same world picked asks again, after a no.
            int selectedIndex = _worldsBox.GetSelectedIndex();
            bool clickedList = Input.LeftMouseButtonPressed && GeomUtils.IsWithinBounds(
                Input.ScreenMousePosition.X - X, Input.ScreenMousePosition.Y - Y, _listBounds);
            if (selectedIndex >= 0 && (selectedIndex != _lastSelectedIndex || clickedList))
            {
                MapData mapData = _existingMapsData[selectedIndex];
                _startMenuState.ShowPrompt("Load " + mapData._mapName + "?",
                    (sender, args) => _startMenuState.LoadWorld(mapData), null);
            }
            _lastSelectedIndex = selectedIndex;

            // The file goes once IOHandler.Update finds it free.
            _deleteButton.Update(gameTime, _position);
            if (selectedIndex >= 0 && Input.LeftMouseButtonPressed && _deleteButton.IsAtPoint(Input.ScreenMousePosition))
            {
                MapData mapData = _existingMapsData[selectedIndex];
                _startMenuState.ShowPrompt("Delete " + mapData._mapName + "?", (sender, args) =>
                {
                    IOHandler.DeleteMap(mapData);
                    _existingMapsData.Remove(mapData);
                    FillWorldsBox();
                    _lastSelectedIndex = -1;
                }, null);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            // Before the list, whose text box leaves the batch clipped to itself.
            _deleteButton.Draw(spriteBatch);
            Vector2 labelSize = ContentHandler._titleFont.MeasureString("Delete");
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._titleFont, "Delete",
                _position + new Vector2(_boxWidth / 2, _boxHeight + 56) - labelSize / 2, Color.Cyan, Color.Black);

            _worldsBox.Draw(spriteBatch, _position);
        }
    }
}
