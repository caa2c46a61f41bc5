/*
 * Draws a speech box with a portrait above a world entity and steps through a DialogueData graph
 * when tapped. The constructor loads the sprite-sheet pieces and shows node 1. SetTargetEntity and
 * SetPortrait supply the entity the box sits over and the face and name it shows. Each frame,
 * Update blinks the next arrow, and Draw rebuilds the box from stretched one-pixel strips and
 * records its world-space hit rectangle in _bounds. IsAtPoint tests a point against that
 * rectangle. Touched moves to the next node and changes the portrait and emotional state when the
 * node asks, or sets IsDead after the last node.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.UI;
using SpaceGame.Utils;
using SpaceGame.Items;
using SpaceGame.Entities.Items;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.RiggedItems;
using SpaceGame.Background;
using SpaceGame.Entities.HeldItems;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Dialogue;

namespace SpaceGame.Dialogue
{
    class DialogueBox
    {
        private string _dialogueTexturePath = "SpriteSheets/dialogueSpriteSheet";
        /// <summary>
        /// Map asset that names the source rectangles inside the sprite sheet; LoadAssets and
        /// SetPortrait look pieces up in it by name.
        /// </summary>
        private string _dialogueTextureMapPath = "SpriteSheets/dialogueSpriteSheetMap";
        private Texture2D _dialogueTexture;

        /// <summary>
        /// Source rectangle of the current portrait within the dialogue sprite sheet; it stays a
        /// zero rectangle until SetPortrait is called.
        /// </summary>
        private Rectangle _portraitBounds;
        
        private SpriteFont _font;
        private SpriteFont _fontMedium;

        //Dialogue Bounds
        private Rectangle _portraitHolderBounds;
        private Rectangle _topRightCornerBounds;
        private Rectangle _bottomRightCornerBounds;
        private Rectangle _bottomLeftCornerBounds;
        private Rectangle _topHorizBounds;
        private Rectangle _bottomHorizBounds;
        private Rectangle _leftVertBounds;
        private Rectangle _rightVertBounds;
        private Rectangle _backgroundBounds;
        private Rectangle _nextArrowBounds;

        /// <summary>
        /// Holds the node text already wrapped to 250 pixels, so Draw measures and draws it without
        /// wrapping it again.
        /// </summary>
        private string _message;
        /// <summary>
        /// Entity the box hovers over; Draw reads its X and Y without a null check, so it has to be
        /// set before the first Draw.
        /// </summary>
        private Entity _targetEntity;

        private string _portraitName;

        /// <summary>
        /// Padding in pixels between the frame and the text; it appears twice in every width and
        /// height Draw computes.
        /// </summary>
        private static int _buffer = 5;

        /// <summary>
        /// Blink half-period of the next arrow in milliseconds: the arrow is shown for 500 ms, then
        /// hidden for 500 ms.
        /// </summary>
        private int _nextArrowNextFlipTime = 500;
        private bool _nextArrowOn = true;
        /// <summary>
        /// Milliseconds accumulated since the last blink toggle.
        /// </summary>
        private int _curNextArrowNextFlipTime;

        private DialogueData _dialogueData;
        private DialogueNode _curDialogueNode;

        /// <summary>
        /// World-space hit rectangle that includes the portrait overhang and is rebuilt by each
        /// Draw; until the first Draw it is all zeros, so IsAtPoint returns false.
        /// </summary>
        private Rectangle _bounds;

        /// <summary>
        /// LoadAssets has to run before SetNode, because SetNode wraps text with _font, which
        /// LoadAssets fetches. The conversation always starts at the node with ID 1.
        /// </summary>
        public DialogueBox(DialogueData dialogueData)
        {
            _dialogueData = dialogueData;
            LoadAssets();
            SetNode(_dialogueData.GetNode(1));
        }

        public void LoadAssets()
        {
            _dialogueTexture = ContentHandler.GetTexture(_dialogueTexturePath);
            _font = ContentHandler._spriteFont;
            _fontMedium = ContentHandler._spriteFontMedium;
            _portraitHolderBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "portraitHolder");
            _topRightCornerBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "topRightCorner");
            _bottomRightCornerBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "bottomRightCorner");
            _bottomLeftCornerBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "bottomLeftCorner");
            _topHorizBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "topHoriz");
            _bottomHorizBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "bottomHoriz");
            _leftVertBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "leftVert");
            _rightVertBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "rightVert");
            _backgroundBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "background");
            _nextArrowBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, "nextArrow");
            // Each edge and background piece is cut down to a single-pixel strip that skips the
            // first pixel of its region, so Draw can scale one strip to any length. Horizontal
            // edges keep one column, vertical edges keep one row, and the background keeps one
            // pixel.
            _topHorizBounds.X += 1;
            _topHorizBounds.Width = 1;
            _bottomHorizBounds.X += 1;
            _bottomHorizBounds.Width = 1;
            _topHorizBounds.Width = 1;
            _leftVertBounds.Y += 1;
            _leftVertBounds.Height = 1;
            _rightVertBounds.Y += 1;
            _rightVertBounds.Height = 1;
            _backgroundBounds.X += 1;
            _backgroundBounds.Width = 1;
            _backgroundBounds.Y += 1;
            _backgroundBounds.Height = 1;
        }

        /// <summary>
        /// Replaces the current node and rewraps its text. The blink timer keeps running, and the
        /// portrait is left as it is; Touched changes the portrait.
        /// </summary>
        public void SetNode(DialogueNode dialogueNode)
        {
            _curDialogueNode = dialogueNode;
            _message = StringUtils.WrapText(_font, dialogueNode.Message, 250f);
        }

        /// <summary>
        /// portraitNamePath is a region name in the sprite-sheet map, while portraitName is the
        /// label drawn above the portrait.
        /// </summary>
        public void SetPortrait(string portraitNamePath, string portraitName)
        {
            _portraitBounds = ContentHandler.GetCompiledRectangle(_dialogueTextureMapPath, portraitNamePath);
            _portraitName = portraitName;
        }

        public void SetTargetEntity(Entity entity)
        {
            _targetEntity = entity;
        }
        
        /// <summary>
        /// The blink only advances while a next node exists. Subtracting the period instead of
        /// zeroing it keeps the overshoot: with 480 ms stored and a 33 ms frame, the total of 513
        /// toggles the arrow and leaves 13.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_curDialogueNode.HasNextNode())
            {
                _curNextArrowNextFlipTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_curNextArrowNextFlipTime >= _nextArrowNextFlipTime)
                {
                    _curNextArrowNextFlipTime -= _nextArrowNextFlipTime;
                    _nextArrowOn = !_nextArrowOn;
                }
            }
        }

        /// <summary>
        /// Layout is worked out in world coordinates anchored on the target entity, then turned
        /// into screen coordinates by subtracting screenGameFieldPosition. Every drawn position is
        /// truncated to whole pixels.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            Vector2 textSize = _font.MeasureString(_message);
            textSize.X = 249; //This is a little strange, but because of the way font rendering works, I only want the "maxWidth" of the message string displayed and to leave the remaining characters off the right side if it goes beyond this maximum.
            if (textSize.Y < 60f) //Makes it so the box doesn't collapse if there is a short string.
            {
                textSize.Y = 60f;
            }
            Vector2 targetEntityPosition = new Vector2(_targetEntity.X, _targetEntity.Y);
            // Centres the box horizontally on the entity. The total width is holder width + text
            // width + two buffers, and half of that is textSize.X/2 + _buffer + holder width/2,
            // where the last term uses integer division. The bottom edge sits 16 pixels above the
            // entity: with the minimum text height of 60, the top is at entity Y - 86 and the
            // bottom at entity Y - 16.
            Vector2 boxTopLeftCorner = new Vector2((int)(targetEntityPosition.X - textSize.X / 2f - _buffer - _portraitHolderBounds.Width / 2), (int)(targetEntityPosition.Y - _buffer - textSize.Y - _buffer - 16f));
            
            //Portrait Holder
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y - screenGameFieldPosition.Y)), _portraitHolderBounds, Color.White);
            //Portrait Holder Corners
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width + _buffer + textSize.X + _buffer - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y - screenGameFieldPosition.Y)), _topRightCornerBounds, Color.White);
            // The right corners sit at holder width + both buffers + text width from the left
            // edge. The bottom pieces sit both buffers + text height below the top.
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width + _buffer + textSize.X + _buffer - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer + textSize.Y + _buffer - screenGameFieldPosition.Y)), _bottomRightCornerBounds, Color.White);
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer + textSize.Y + _buffer - screenGameFieldPosition.Y)), _bottomLeftCornerBounds, Color.White);
            //Portrait Holder Sides
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y - screenGameFieldPosition.Y)), _topHorizBounds, Color.White, 0f, Vector2.Zero, new Vector2((float)(_buffer + textSize.X + _buffer), 1), SpriteEffects.None, 0);
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_bottomRightCornerBounds.Width - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer + textSize.Y + _buffer - screenGameFieldPosition.Y)), _bottomHorizBounds, Color.White, 0f, Vector2.Zero, new Vector2(_portraitHolderBounds.Width + _buffer + textSize.X + _buffer - _bottomRightCornerBounds.Width, 1), SpriteEffects.None, 0);
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + (float)_portraitHolderBounds.Height - screenGameFieldPosition.Y)), _leftVertBounds, Color.White, 0f, Vector2.Zero, new Vector2(1, _buffer + textSize.Y + _buffer - _portraitHolderBounds.Height), SpriteEffects.None, 0);
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + _portraitHolderBounds.Width + _buffer + textSize.X + _buffer + 1 - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _topRightCornerBounds.Height - screenGameFieldPosition.Y)), _rightVertBounds, Color.White, 0f, Vector2.Zero, new Vector2(1, _buffer + textSize.Y + _buffer - _bottomRightCornerBounds.Height), SpriteEffects.None, 0);
            //Background
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _topHorizBounds.Height - screenGameFieldPosition.Y)), _backgroundBounds, Color.White, 0f, Vector2.Zero, new Vector2(_buffer + textSize.X + _buffer + 1, _buffer + textSize.Y + _buffer - _bottomRightCornerBounds.Height), SpriteEffects.None, 0);
            // A second background fill covers the area under the portrait holder, inside the left
            // edge, so the box is solid there as well as behind the text.
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_leftVertBounds.Width - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + (float)_portraitHolderBounds.Height - screenGameFieldPosition.Y)), _backgroundBounds, Color.White, 0f, Vector2.Zero, new Vector2(_portraitHolderBounds.Width - _leftVertBounds.Width, _buffer + textSize.Y + _buffer - _portraitHolderBounds.Height), SpriteEffects.None, 0);

            //Draw portrait
            spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X - 48f - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y - 48f - screenGameFieldPosition.Y)), _portraitBounds, Color.White);

            //Draw Message
            StringUtils.DrawStrokedString(spriteBatch, _font, _message, new Vector2((int)(((float)_portraitHolderBounds.Width) + boxTopLeftCorner.X + _buffer - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer - screenGameFieldPosition.Y)), Color.Cyan);

            //Draw Portrait Name
            Vector2 textSize2 = _fontMedium.MeasureString(_portraitName);
            // The name is centred on the box's left X, with its bottom edge 42 pixels above the
            // box top, above the portrait, which is drawn 48 pixels up and left of the box corner.
            StringUtils.DrawStrokedString(spriteBatch, _fontMedium, _portraitName, new Vector2((int)(boxTopLeftCorner.X - textSize2.X / 2f - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y - 42f - textSize2.Y - screenGameFieldPosition.Y)), Color.Cyan);

            //Draw Next Arrow
            if (_curDialogueNode.HasNextNode())
            {
                // While more nodes follow, the arrow blinks 6 pixels in from the bottom-right
                // corner. On the last node, a steady END label is drawn there instead, 6 pixels
                // higher.
                if (_nextArrowOn)
                {
                    spriteBatch.Draw(_dialogueTexture, new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width + _buffer + textSize.X + _buffer - _nextArrowBounds.Width - 6 - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer + textSize.Y + _buffer - 6 - screenGameFieldPosition.Y)), _nextArrowBounds, Color.Cyan);
                }
            }
            else //If the end is near, write END under the next arrow...
            {
                StringUtils.DrawStrokedString(spriteBatch, _fontMedium, "END", new Vector2((int)(boxTopLeftCorner.X + (float)_portraitHolderBounds.Width + _buffer + textSize.X + _buffer - _nextArrowBounds.Width - 6 - screenGameFieldPosition.X), (int)(boxTopLeftCorner.Y + _buffer + textSize.Y + _buffer - 12 - screenGameFieldPosition.Y)), Color.Cyan);
            }

            //Calculate _bounds
            Vector2 boxTopLeftCornerActualBounds = new Vector2(targetEntityPosition.X - textSize.X / 2f - _buffer - _portraitHolderBounds.Width / 2 - 48, targetEntityPosition.Y - _buffer - textSize.Y - _buffer - 16f - 48);
            // The hit rectangle widens the frame by the 48-pixel portrait overhang at the top and
            // left, plus 3 pixels on the right and 12 at the bottom. With text 249 by 60 and a
            // buffer of 5, it is holder width + 310 wide and 130 tall.
            _bounds = new Rectangle((int)boxTopLeftCornerActualBounds.X, (int)boxTopLeftCornerActualBounds.Y, (int)(48 + _portraitHolderBounds.Width + _buffer + textSize.X + _buffer + 3), (int)(48 + _buffer + textSize.Y + _buffer + 12));
        }

        bool _isDead = false;
        /// <summary>
        /// Becomes true when Touched is called on a node that has no next node, or when it is set
        /// from outside.
        /// </summary>
        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }

        /// <summary>
        /// The comparisons are strict, so a point exactly on an edge of _bounds counts as outside.
        /// The result reflects the layout from the most recent Draw.
        /// </summary>
        public bool IsAtPoint(Vector2 globalPosition)
        {
            if (globalPosition.X > _bounds.X && globalPosition.X < _bounds.X + _bounds.Width && globalPosition.Y > _bounds.Y && globalPosition.Y < _bounds.Y + _bounds.Height)
            {
                return true;
            }
            return false;
        }

        //This method is called if the player taps on this character's dialogue box.
        public void Touched(Vector2 globalTouchPosition)
        {
            // Each tap advances by exactly one node.
            if (_curDialogueNode.HasNextNode())
            {
                int nextNodeID = _curDialogueNode.NextID;
                SetNode(_dialogueData.GetNode(nextNodeID));
                // A node without PortraitName keeps the current portrait. When a node has one,
                // only the picture changes and the displayed name stays the same.
                if (_curDialogueNode.PortraitName != null)
                {
                    SetPortrait(_curDialogueNode.PortraitName, _portraitName);
                }
                // The emotional state goes to the target when it is an AIEntity; otherwise it goes
                // to the AIEntity of the global player entity.
                if (_curDialogueNode.AIEmotionalStateType != AIEmotionalStateType.NULL)
                {
                    if (_targetEntity is AIEntity)
                    {
                        AIEntity targetAIEntity = _targetEntity as AIEntity;
                        targetAIEntity.SetEmotionalState(_curDialogueNode.AIEmotionalStateType);
                    }
                    else
                    {
                        SpaceGame._playerEntity.AIEntity.SetEmotionalState(_curDialogueNode.AIEmotionalStateType);
                    }
                }
            }
            else
            {
                // Tapping the last node ends the conversation by marking the box dead instead of
                // advancing.
                IsDead = true;
            }
        }
    }
}
