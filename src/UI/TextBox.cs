/*
 * Shows a vertically scrollable list of ChatLine rows clipped to a text rectangle, with two scroll
 * buttons and a scroll bar. Scrolling is kept as the offset _startTextTopPosY, which is 0 at the
 * top and becomes negative as the content moves up, bounded by _minTopPosY (0) and _maxTopPosY
 * (box height minus content height). MouseDown records a held button or starts a scroll-bar drag,
 * Update moves the offset each frame while either lasts, and MouseUp ends both. DetermineValues
 * recomputes the bounds and runs after every AddChatLine. Draw clips the rows with a scissor
 * rectangle, restores the previous one, then draws the scroll bar.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI
{
    class TextBox
    {
        protected SpriteFont _spriteFont;

        protected List<ChatLine> _chatLines = new List<ChatLine>();

        private Vector2 _localPosition;

        private ScrollButton _scrollUpButton;
        private ScrollButton _scrollDownButton;
        /// <summary>
        /// The scroll button currently held, set by MouseDown and cleared by MouseUp; null means no
        /// button scrolls in Update.
        /// </summary>
        private ScrollButton _buttonDown;
        private ChatLine _selectedChatLine;

        /// <summary>
        /// Left padding in pixels between the text rectangle and each row; also subtracted from the
        /// width given to each ChatLine.
        /// </summary>
        protected int _buffer = 5;

        protected Rectangle _textBounds;

        /// <summary>
        /// Pixels per second while a scroll button is held: a 16 ms frame moves 80 * 0.016 = 1.28
        /// pixels.
        /// </summary>
        private float _scrollSpeedPerSecond = 80;

        /// <summary>
        /// Top of the visible window in offset coordinates, used by the visibility test in Draw and
        /// by DetermineValues.
        /// </summary>
        private int _curTopPosY;
        private float _startTextTopPosY;

        private float _totalTextHeight;
        
        private float _minTopPosY;
        /// <summary>
        /// Box height minus the total height of visible rows: a 100-pixel box with 300 pixels of
        /// text gives -200, and content shorter than the box gives a positive value.
        /// </summary>
        private float _maxTopPosY;
        private float _scrollPercent;

        private RasterizerState _rasterizerState;

        private ScrollBar _scrollBar;

        public TextBox(Rectangle textBounds, Rectangle scrollUpButtonBounds, Rectangle scrollDownButtonBounds, Rectangle scrollBarBounds, Rectangle scrollBounds)
        {
            _textBounds = textBounds;
            _spriteFont = ContentHandler.GetFont("Fonts/PFTempestaFiveNormal");
            // Runs while the list is still empty, so the bounds start at 0 and the box height
            // until lines are added.
            DetermineValues();

            _scrollUpButton = new ScrollButton(scrollUpButtonBounds);
            _scrollDownButton = new ScrollButton(scrollDownButtonBounds);

            _rasterizerState = new RasterizerState();
            // Scissor testing must be on in the rasterizer state for the ScissorRectangle set in
            // Draw to clip anything.
            _rasterizerState.ScissorTestEnable = true;

            _scrollBar = new ScrollBar(scrollBarBounds, scrollBounds);
        }


        /// <summary>
        /// Returns -1 when nothing is selected; IndexOf also returns -1 if the selected line is not
        /// in this box's list.
        /// </summary>
        public int GetSelectedIndex()
        {
            if (SelectedChatLine == null)
            {
                return -1;
            }
            else
            {
                return _chatLines.IndexOf(SelectedChatLine);
            }
        }


        public void Update(GameTime gameTime, float localX, float localY)
        {
            if (_buttonDown != null)
            {
                // Scrolling continues only while the cursor stays inside the held button; moving
                // off pauses it without releasing the button.
                if (IsWithinBounds(localX, localY, _buttonDown._bounds))
                {
                    if (_buttonDown == _scrollUpButton)
                    {
                        float value = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000) * _scrollSpeedPerSecond;
                        _startTextTopPosY += value;
                        if (_startTextTopPosY > _minTopPosY)
                        {
                            _startTextTopPosY = _minTopPosY;
                        }

                        // Because _minTopPosY is 0, this holds when content is shorter than the
                        // box (a 100-pixel box with 60 pixels of text gives 40 > 0), and the
                        // offset is pinned to the top.
                        if ((_maxTopPosY - _minTopPosY) > _minTopPosY)
                        {
                            _startTextTopPosY = _minTopPosY;
                        }
                    }
                    else if (_buttonDown == _scrollDownButton)
                    {
                        float value = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000) * _scrollSpeedPerSecond;
                        _startTextTopPosY -= value;
                        if (_startTextTopPosY < _maxTopPosY)
                        {
                            _startTextTopPosY = _maxTopPosY;
                        }

                        if ((_maxTopPosY - _minTopPosY) > _minTopPosY)
                        {
                            _startTextTopPosY = _minTopPosY;
                        }
                    }
                }
            }

            if (_scrollBar.Dragging)
            {
                _scrollBar.Drag(localX, localY);
                _scrollPercent = _scrollBar.ScrollPercent;
                float range = (_maxTopPosY - _minTopPosY);
                // Maps the bar's fraction onto the negative range: range -200 and 0.5 give an
                // offset of -100.
                _startTextTopPosY = (_scrollPercent * range);

                if ((_maxTopPosY - _minTopPosY) > _minTopPosY)
                {
                    _startTextTopPosY = _minTopPosY;
                }
            }
            else
            {
                // When not dragging, the bar follows the offset instead: -100 / -200 gives 0.5.
                _scrollPercent = ((float)_startTextTopPosY / (float)_maxTopPosY);
                _scrollBar.Update(_scrollPercent);
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, _rasterizerState);
            // The existing scissor rectangle, so this box clips inside any clipping a parent has
            // already set and can restore it afterwards.
            Rectangle oldRectangle = spriteBatch.GraphicsDevice.ScissorRectangle;
            Rectangle scissorRectangle = new Rectangle((int)(parentPosition.X + _textBounds.X), (int)(parentPosition.Y + _textBounds.Y), _textBounds.Width, _textBounds.Height);

            int difference;
            int botDifference;
            // Trims the bottom to the old rectangle: old bottom 500 and a text rectangle at Y 450
            // with height 100 remove 50, leaving height 50.
            if ((scissorRectangle.Y + scissorRectangle.Height) > (oldRectangle.Y + oldRectangle.Height))
            {
                botDifference = (scissorRectangle.Y + scissorRectangle.Height) - (oldRectangle.Y + oldRectangle.Height);
                scissorRectangle.Height = scissorRectangle.Height - botDifference;
            }

            // Trims the top: a text rectangle at Y -30 with height 100 moves to Y 0 with height
            // 70.
            if (scissorRectangle.Y < oldRectangle.Y)
            {
                difference = oldRectangle.Y - scissorRectangle.Y;
                scissorRectangle.Y = oldRectangle.Y;
                scissorRectangle.Height = _textBounds.Height - difference;
            }

            // A rectangle fully outside the old one can end with negative height; 0 keeps the
            // scissor valid and hides the rows.
            if (scissorRectangle.Height < 0)
            {
                scissorRectangle.Height = 0;
            }

            // With BackToFront sorting the batch draws at End, so the scissor rectangle must be in
            // place before End and restored only after it.
            spriteBatch.GraphicsDevice.ScissorRectangle = scissorRectangle;
            // Truncating the start to a whole pixel keeps rows aligned to pixels; each row then
            // starts where the previous row's height ends.
            float newY = (int)_startTextTopPosY;
            foreach (ChatLine chatLine in _chatLines)
            {
                // Draws only rows that overlap the window from _curTopPosY to _curTopPosY plus the
                // box height, which skips rows scrolled fully out of view.
                if (newY + chatLine.Height > _curTopPosY && newY < _curTopPosY + _textBounds.Height)
                {
                    if (chatLine == SelectedChatLine)
                    {
                        chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.White);
                    }
                    else
                    {
                        chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.Cyan);
                    }
                }
                newY += chatLine.Height;
            }
            spriteBatch.End();
            spriteBatch.GraphicsDevice.ScissorRectangle = oldRectangle;
            // A second batch with the restored scissor, so the scroll bar is not clipped to the
            // text rectangle.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, _rasterizerState);

            _scrollBar.Draw(spriteBatch, parentPosition);

            spriteBatch.End();
        }

        /// <summary>
        /// Variant for recipe lists: hidden rows take no space, matching DetermineValues, and
        /// colour has a fixed priority of category grey, selected white, rows named in newItems
        /// yellow, then cyan.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 parentPosition, List<Crafting.Recipe> newItems)
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, _rasterizerState);
            Rectangle oldRectangle = spriteBatch.GraphicsDevice.ScissorRectangle;

            spriteBatch.GraphicsDevice.ScissorRectangle = new Rectangle((int)(parentPosition.X + _textBounds.X), (int)(parentPosition.Y + _textBounds.Y), _textBounds.Width, _textBounds.Height);
            float newY = (int)_startTextTopPosY;
            foreach (ChatLine chatLine in _chatLines)
            {
                if (!chatLine.Hidden)
                {
                    if (newY + chatLine.Height > _curTopPosY && newY < _curTopPosY + _textBounds.Height)
                    {
                        bool newItem = false;

                        // Matches a row to a recipe by comparing the row's text with the recipe
                        // name, stopping at the first match.
                        foreach (Crafting.Recipe newRecipe in newItems)
                        {
                            if ((newRecipe.Name == chatLine.ChatString))
                            {
                                newItem = true;
                                break;
                            }
                        }

                        if (chatLine.IsCategory)
                        {
                            chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.Gray);
                        }
                        else if (chatLine == SelectedChatLine)
                        {
                            chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.White);
                        }
                        else if (newItem)
                        {
                            chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.Yellow);
                        }
                        else
                        {
                            chatLine.Draw(spriteBatch, new Vector2(parentPosition.X + _textBounds.X + _buffer, parentPosition.Y + _textBounds.Y + newY), Color.Cyan);
                        }
                    }
                    newY += chatLine.Height;
                }
            }


            spriteBatch.End();
            spriteBatch.GraphicsDevice.ScissorRectangle = oldRectangle;
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, _rasterizerState);

            _scrollBar.Draw(spriteBatch, parentPosition);

            spriteBatch.End();
        }

        /// <summary>
        /// A press inside the up button moves the offset 5 pixels lower, down to -_totalTextHeight
        /// plus the box height; a press inside the down button moves it 5 pixels higher, up to 0.
        /// </summary>
        public void Pressed(float localX, float localY)
        {
            if (localX > _scrollUpButton._bounds.X && localX < _scrollUpButton._bounds.X + _scrollUpButton._bounds.Width)
            {
                if (localY > _scrollUpButton._bounds.Y && localY < _scrollUpButton._bounds.Y + _scrollUpButton._bounds.Height)
                {
                    _startTextTopPosY -= 5;
                    if (_startTextTopPosY < -_totalTextHeight + _textBounds.Height)
                    {
                        _startTextTopPosY = -_totalTextHeight + _textBounds.Height;
                    }
                }
            }

            if (localX > _scrollDownButton._bounds.X && localX < _scrollDownButton._bounds.X + _scrollDownButton._bounds.Width)
            {
                if (localY > _scrollDownButton._bounds.Y && localY < _scrollDownButton._bounds.Y + _scrollDownButton._bounds.Height)
                {
                    _startTextTopPosY += 5;
                    if (_startTextTopPosY > 0)
                    {
                        _startTextTopPosY = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the up button, the down button, then the scroll bar, so one press affects at most
        /// one of them.
        /// </summary>
        public void MouseDown(float localX, float localY)
        {
            if (IsWithinBounds(localX, localY, _scrollUpButton._bounds))
            {
                _buttonDown = _scrollUpButton;
            }
            else if (IsWithinBounds(localX, localY, _scrollDownButton._bounds))
            {
                _buttonDown = _scrollDownButton;
            }
            else if (IsWithinBounds(localX, localY, _scrollBar.Bounds))
            {
                _scrollBar.MouseDown(localX, localY);
            }
        }

        public void MouseUp()
        {
            _buttonDown = null;
            _scrollBar.MouseUp();
        }

        /// <summary>
        /// Sums only visible rows, so hiding or showing a row needs another call to keep scrolling
        /// limits and hit tests aligned.
        /// </summary>
        public virtual void DetermineValues()
        {
            _totalTextHeight = 0;
            foreach (ChatLine chatLine in _chatLines)
            {
                if (!chatLine.Hidden)
                {
                    _totalTextHeight += chatLine.Height;
                }
            }

            _minTopPosY = 0;
            _maxTopPosY = -_totalTextHeight + _textBounds.Height;

            // Ratio of the window top to the lowest offset; Update overwrites _scrollPercent on
            // its next call.
            _scrollPercent = _curTopPosY / _maxTopPosY;
        }

        public virtual void AddChatLine(string chatString)
        {
            // Each row gets the box width minus the padding as its width; every add recomputes the
            // totals over all rows.
            ChatLine chatLine = new ChatLine(_spriteFont, chatString, _textBounds.Width - _buffer);
            _chatLines.Add(chatLine);
            DetermineValues();
        }

        public virtual void AddChatLine(string chatString, bool isCategory)
        {
            ChatLine chatLine = new ChatLine(_spriteFont, chatString, _textBounds.Width - _buffer);
            chatLine.IsCategory = isCategory;
            _chatLines.Add(chatLine);
            DetermineValues();
        }

        /// <summary>
        /// Strict comparisons exclude points exactly on a rectangle's edges.
        /// </summary>
        private bool IsWithinBounds(float mouseX, float mouseY, Rectangle bounds)
        {
            if (mouseX > bounds.X && mouseX < bounds.X + bounds.Width && mouseY > bounds.Y && mouseY < bounds.Y + bounds.Height)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the point is over either scroll button or the scroll bar.
        /// </summary>
        public bool IsButtonAtPoint(float localMouseX, float localMouseY)
        {
            if (IsWithinBounds(localMouseX, localMouseY, _scrollUpButton._bounds))
            {
                return true;
            }
            if (IsWithinBounds(localMouseX, localMouseY, _scrollDownButton._bounds))
            {
                return true;
            }
            if (IsWithinBounds(localMouseX, localMouseY, _scrollBar.Bounds))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks visible rows from the current offset; the comparisons include both ends, so a
        /// point exactly on the boundary between two rows returns the upper row. It returns null
        /// outside the text rectangle or below the last row.
        /// </summary>
        public ChatLine GetChatLineAtPoint(float localMouseX, float localMouseY)
        {
            ChatLine chatLine = null;

            if (IsWithinBounds(localMouseX, localMouseY, _textBounds))
            {
                float newY = _startTextTopPosY;
                foreach (ChatLine chatLineTest in _chatLines)
                {
                    if (!chatLineTest.Hidden)
                    {
                        if (localMouseY >= newY + _textBounds.Y && localMouseY <= newY + chatLineTest.Height + _textBounds.Y)
                        {
                            chatLine = chatLineTest;
                            break;
                        }
                        newY += chatLineTest.Height;
                    }
                }

            }

            return chatLine;
        }

        public Vector2 LocalPosition
        {
            get
            {
                return _localPosition;
            }

            set
            {
                _localPosition = value;
            }
        }

        public float LocalX
        {
            get
            {
                return _localPosition.X;
            }

            set
            {
                _localPosition.X = value;
            }
        }

        public float LocalY
        {
            get
            {
                return _localPosition.Y;
            }

            set
            {
                _localPosition.Y = value;
            }
        }

        public ChatLine SelectedChatLine
        {
            get
            {
                return _selectedChatLine;
            }

            set
            {
                _selectedChatLine = value;
            }
        }
    }
}
