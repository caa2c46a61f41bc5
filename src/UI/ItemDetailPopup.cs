using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.HeldItems.Guns;
using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Entities.Items.Weapons.Bows;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.UI
{
    /// <summary>
    /// One instance serves one item at a time, but Item can be reassigned, and reassigning resets
    /// the split slider to zero. All layout is recomputed on every draw from the item's current
    /// position and the holder element, so no size or position is cached between frames except the
    /// hit rectangles and slider range written by the drawing methods.
    /// </summary>
    internal class ItemDetailPopup
    {
        /// <summary>
        /// _compiledTexturePath names the sprite sheet every piece is drawn from. _textureMapPath
        /// names the map that ContentHandler.GetCompiledRectangle uses to turn region names such as
        /// "topLeftCorner" into source rectangles on that sheet.
        /// </summary>
        private static string _compiledTexturePath = "SpriteSheets/UISpriteSheet_new";
        private static string _textureMapPath = "SpriteSheets/UISpriteSheetMap_new";

        private Texture2D _texture;

        /// <summary>
        /// Three nine-slice frame sets follow: these plain pieces are used by drawBox, the selected
        /// set by DrawSelectedBox for highlights, and the background set by DrawBoxWithBackground,
        /// which also fills the interior.
        /// </summary>
        private Rectangle _topLeftCornerBounds;
        private Rectangle _topRightCornerBounds;
        private Rectangle _bottomLeftCornerBounds;
        private Rectangle _bottomRightCornerBounds;

        private Rectangle _leftVertBounds;
        private Rectangle _rightVertBounds;
        private Rectangle _topHorizBounds;
        private Rectangle _bottomHorizBounds;

        private Rectangle _rightCircleBounds;
        private Rectangle _lineBarBounds;
        private Rectangle _slider;

        private Rectangle _selectedTopLeftCornerBounds;
        private Rectangle _selectedTopRightCornerBounds;
        private Rectangle _selectedBottomLeftCornerBounds;
        private Rectangle _selectedBottomRightCornerBounds;

        private Rectangle _selectedLeftVertBounds;
        private Rectangle _selectedRightVertBounds;
        private Rectangle _selectedTopHorizBounds;
        private Rectangle _selectedBottomHorizBounds;

        /// <summary>
        /// _ammoBounds and _ammoTypes are parallel lists: the hit rectangle at index i selects the
        /// ammo type at the same index in Touch. Both are appended to only while an ammo column is
        /// drawn, so their counts always match.
        /// </summary>
        private readonly List<Rectangle> _ammoBounds = new List<Rectangle>();
        private readonly List<InventoryItemType> _ammoTypes = new List<InventoryItemType>();
        /// <summary>
        /// _buttonBounds and _buttonLabels are parallel lists filled by drawButton. Touch reads the
        /// label at the hit index and matches it against "Trash", "Flip", "Rotate", "Split" and
        /// "Use", so a label string typed differently in a draw call gives a button that does
        /// nothing.
        /// </summary>
        private readonly List<Rectangle> _buttonBounds = new List<Rectangle>();
        private readonly List<string> _buttonLabels = new List<string>();

        private Rectangle _backgroundTopLeftCornerBounds;
        private Rectangle _backgroundTopRightCornerBounds;
        private Rectangle _backgroundBottomLeftCornerBounds;
        private Rectangle _backgroundBottomRightCornerBounds;

        private Rectangle _backgroundLeftVertBounds;
        private Rectangle _backgroundRightVertBounds;
        private Rectangle _backgroundTopHorizBounds;
        private Rectangle _backgroundBottomHorizBounds;

        private Rectangle _backgroundSquareBounds;
        private Rectangle _connectingLineBounds;
        private Rectangle _connectingLineVertBounds;
        private InventoryItem _item;
        /// <summary>
        /// While _clicked is false the popup draws only a plain frame around the item, and
        /// IsAtPoint and Touch both return false without testing any bounds.
        /// </summary>
        private bool _clicked;

        private SpriteFont _spriteFont;

        private Rectangle _splitIconBounds;
        private Rectangle _dropIconBounds;
        private Rectangle _useIconBounds;
        private Rectangle _rotateIconBounds;
        private Rectangle _flipIconBounds;
        private Rectangle _trashIconBounds;

        /// <summary>
        /// _lastDetailBounds is the detail panel rectangle written by whichever layout method drew
        /// last. IsAtPoint treats it as part of the popup, and Touch requires a press inside it
        /// before testing ammo rows.
        /// </summary>
        private Rectangle _lastDetailBounds;
        /// <summary>
        /// _lastSplitButtonBounds starts as a zero-size rectangle at the origin. Touch's strict
        /// comparisons (mouseX &gt; 0 and mouseX &lt; 0) can never both hold, so no drag can start
        /// before DrawSplitBox has placed the slider thumb.
        /// </summary>
        private Rectangle _lastSplitButtonBounds = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// _splitBounds covers the whole split strip set by DrawSplitBox. Touch consumes any press
        /// inside it, whether or not the press hits the thumb.
        /// </summary>
        private Rectangle _splitBounds;
        /// <summary>
        /// _draggingSplit is set by Touch when a press lands on the slider thumb and cleared only
        /// by MouseReleased; MouseMoved moves the slider only while it and Clicked are both true.
        /// </summary>
        private bool _draggingSplit;

        /// <summary>
        /// _lastSliderMin and _lastSliderMax are the screen X range of the slider thumb's centre,
        /// saved by DrawSplitBox so MouseMoved can map a mouse X onto 0..1 without repeating the
        /// layout maths.
        /// </summary>
        private float _lastSliderMin;
        private float _lastSliderMax;
        /// <summary>
        /// _splitPercent is the slider position, always from 0 to 1, because MouseMoved clamps it
        /// at both ends. It survives between frames and is reset to 0 only when Item is assigned.
        /// </summary>
        private float _splitPercent;
        /// <summary>
        /// _curSplitAmount is computed during drawing from _splitPercent and the stack size, so the
        /// Split button acts on the number the player last saw in the number box.
        /// </summary>
        private int _curSplitAmount;

        /// <summary>
        /// _curRelevantCombinedAmmo is stored by drawWeaponDetails just before FindStatString runs,
        /// which lets a gun's stat text include the damage of its current ammo. The scroll-slot and
        /// quick-slot layouts do not assign it, so there it holds whatever the last weapon layout
        /// stored, or null.
        /// </summary>
        private List<CombinedAmmo> _curRelevantCombinedAmmo;

        /// <summary>
        /// Loads the font, the sprite sheet and every region up front, so drawing never touches
        /// ContentHandler. The item may be null; Draw, DrawScrollSlot and DrawQuickSlot all check
        /// for that before laying anything out.
        /// </summary>
        public ItemDetailPopup(InventoryItem item)
        {
            _spriteFont = ContentHandler.GetFont("Fonts/PFTempestaFive");
            this._item = item;

            _texture = ContentHandler.GetTexture(_compiledTexturePath);

            _topLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "topLeftCorner");
            _topRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "topRightCorner");
            _bottomLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "bottomLeftCorner");
            _bottomRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "bottomRightCorner");

            // Each stretched edge strip has one pixel trimmed from both ends along the axis it is
            // scaled on (Y and Height for vertical strips, X and Width for horizontal ones), so
            // only the strip's inner pixels are sampled when it is stretched.
            _leftVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "leftVert");
            _leftVertBounds.Y++;
            _leftVertBounds.Height -= 2;
            _rightVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "rightVert");
            _rightVertBounds.Y++;
            _rightVertBounds.Height -= 2;
            _topHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "topHoriz");
            _topHorizBounds.X++;
            _topHorizBounds.Width -= 2;
            _bottomHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "bottomHoriz");
            _bottomHorizBounds.X++;
            _bottomHorizBounds.Width -= 2;

            _selectedTopLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedTopLeftCorner");
            _selectedTopRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedTopRightCorner");
            _selectedBottomLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedBottomLeftCorner");
            _selectedBottomRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedBottomRightCorner");

            _selectedLeftVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedLeftVert");
            _selectedLeftVertBounds.Y++;
            _selectedLeftVertBounds.Height -= 2;
            _selectedRightVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedRightVert");
            _selectedRightVertBounds.Y ++;
            _selectedRightVertBounds.Height -= 2;
            _selectedTopHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedTopHoriz");
            _selectedTopHorizBounds.X++;
            _selectedTopHorizBounds.Width -= 2;
            _selectedBottomHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "selectedBottomHoriz");
            _selectedBottomHorizBounds.X++;
            _selectedBottomHorizBounds.Width -= 2;

            _backgroundTopLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundTopLeftCorner");
            _backgroundTopRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundTopRightCorner");
            _backgroundBottomLeftCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundBottomLeftCorner");
            _backgroundBottomRightCornerBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundBottomRightCorner");

            _backgroundLeftVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundLeftVert");
            _backgroundLeftVertBounds.Y ++;
            _backgroundLeftVertBounds.Height -= 2;
            _backgroundRightVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundRightVert");
            _backgroundRightVertBounds.Y ++;
            _backgroundRightVertBounds.Height -= 2;
            _backgroundTopHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundTopHoriz");
            _backgroundTopHorizBounds.X ++;
            _backgroundTopHorizBounds.Width -= 2;
            _backgroundBottomHorizBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundBottomHoriz");
            _backgroundBottomHorizBounds.X ++;
            _backgroundBottomHorizBounds.Width -= 2;

            // The background fill is scaled in both directions by DrawBoxWithBackground, so it is
            // trimmed by one pixel on all four sides rather than on one axis.
            _backgroundSquareBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "backgroundSquare");
            _backgroundSquareBounds.X++;
            _backgroundSquareBounds.Width -= 2;
            _backgroundSquareBounds.Y++;
            _backgroundSquareBounds.Height -= 2;

            _connectingLineBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "connectingLine");
            _connectingLineBounds.X++;
            _connectingLineBounds.Width -= 2;
            _connectingLineVertBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "connectingLineVert");
            _connectingLineVertBounds.Y++;
            _connectingLineVertBounds.Height -= 2;

            // The line bar is stretched horizontally by DrawRoundedLine, so it gets the same
            // one-pixel trim on X as the horizontal edges.
            _lineBarBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "lineBar");
            _lineBarBounds.X++;
            _lineBarBounds.Width -= 2;
            // This single end-cap region serves both ends of the slider track: DrawRoundedLine
            // draws it mirrored horizontally at the left end and unmirrored at the right end, and
            // DrawSplitBox uses its width to keep the thumb's range off the caps.
            _rightCircleBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "leftCircle");
            _slider = ContentHandler.GetCompiledRectangle(_textureMapPath, "slider");

            // The icon regions serve as button images in drawButton, and their heights feed the
            // minimum panel heights each layout computes, so that a stacked column of buttons
            // always fits.
            _splitIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "splitIcon");
            _dropIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "dropIcon");
            _useIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "useIcon");
            _rotateIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "rotateIcon");
            _flipIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "flipIcon");
            _trashIconBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "trashIcon");
        }

        /// <summary>
        /// Ends a slider drag; _splitPercent keeps the last dragged value, so the number box and
        /// the next Split press use it.
        /// </summary>
        public void MouseReleased()
        {
            _draggingSplit = false;
        }

        /// <summary>
        /// Maps the mouse X onto the slider while a drag is active; mouseY is ignored, so vertical
        /// movement off the strip does not end the drag. For example, with the thumb range
        /// 112..256, mouse X 148 gives (148 - 112) / 144 = 0.25, X 90 clamps to 0 and X 300 clamps
        /// to 1.
        /// </summary>
        public void MouseMoved(float mouseX, float mouseY)
        {

            if (Clicked && _draggingSplit)
            {
                if (mouseX <= _lastSliderMin)
                {
                    _splitPercent = 0;
                }
                else if (mouseX >= _lastSliderMax)
                {
                    _splitPercent = 1;
                }
                else
                {
                    // This branch runs only when mouseX lies strictly between min and max, which
                    // requires max > min, so the width is never zero here.
                    var width = (_lastSliderMax - _lastSliderMin);

                    var clickOnSlider = (mouseX - _lastSliderMin);
                    _splitPercent = clickOnSlider / width;
                }
            }
        }

        /// <summary>
        /// Reports whether a point lies over the expanded popup: its detail panel, its split strip
        /// or any recorded button. The detail panel test includes its left and top edges, while the
        /// split and button tests use strict comparisons, so a point on their border counts as
        /// outside.
        /// </summary>
        public bool IsAtPoint(float mouseX, float mouseY)
        {
            if (Clicked)
            {
                if (mouseX >= _lastDetailBounds.X && mouseX < _lastDetailBounds.X + _lastDetailBounds.Width && mouseY >= _lastDetailBounds.Y && mouseY < _lastDetailBounds.Y + _lastDetailBounds.Height)
                {
                    return true;
                }

                if (mouseX > _splitBounds.X && mouseX < _splitBounds.X + _splitBounds.Width && mouseY > _splitBounds.Y && mouseY < _splitBounds.Y + _splitBounds.Height)
                {
                    return true;
                }

                var buttonCount = _buttonBounds.Count();
                for (var i = 0; i < buttonCount; i++)
                {
                    var buttonBounds = _buttonBounds[i];
                    if (mouseX > buttonBounds.X && mouseX < buttonBounds.X + buttonBounds.Width && mouseY > buttonBounds.Y && mouseY < buttonBounds.Y + buttonBounds.Height)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a press in a fixed order: split strip first, then ammo rows for held items, then
        /// buttons, and the first match ends the call. It returns true after a press that leaves
        /// the item as it was shown (slider press, ammo pick, Rotate, Flip, held-item Use, a split
        /// with an amount out of range). It returns false when nothing was hit and after Trash,
        /// armor Use or a split that was carried out or requested.
        /// </summary>
        public bool Touch(float mouseX, float mouseY, PlayerEntity playerEntity, Hud hud, Map map)
        {
            if (Clicked)
            {
                // A press anywhere on the split strip is consumed and returns true; a drag starts
                // only when the press also lands inside the thumb rectangle from the last draw.
                if (mouseX > _splitBounds.X && mouseX < _splitBounds.X + _splitBounds.Width && mouseY > _splitBounds.Y && mouseY < _splitBounds.Y + _splitBounds.Height)
                {
                    if (mouseX > _lastSplitButtonBounds.X && mouseX < _lastSplitButtonBounds.X + _lastSplitButtonBounds.Width && mouseY > _lastSplitButtonBounds.Y && mouseY < _lastSplitButtonBounds.Y + _lastSplitButtonBounds.Height)
                    {
                        _draggingSplit = true;
                    }
                    return true;
                }
                // Ammo rows are tested only for held items and only when the press is inside the
                // detail panel, since the recorded ammo rectangles lie within it.
                if (mouseX >= _lastDetailBounds.X && mouseX < _lastDetailBounds.X + _lastDetailBounds.Width && mouseY >= _lastDetailBounds.Y && mouseY < _lastDetailBounds.Y + _lastDetailBounds.Height
                    && _item != null && _item is HeldItem)
                {
                    var item = (HeldItem)_item;
                    var ammoTypeCount = _ammoBounds.Count();
                    for (var i = 0; i < ammoTypeCount; i++)
                    {
                        if (mouseX > _ammoBounds[i].X && mouseX < _ammoBounds[i].X + _ammoBounds[i].Width && mouseY > _ammoBounds[i].Y && mouseY < _ammoBounds[i].Y + _ammoBounds[i].Height)
                        {
                            // Uses the type at the same index as the hit rectangle; the two lists
                            // were filled together in the same draw, so the index lines up.
                            item.SetAmmo(_ammoTypes[i]);
                            return true;
                        }
                    }
                }
                // Buttons are tested in the order they were drawn, and the first one containing
                // the point decides the action.
                var buttonCount = _buttonBounds.Count();
                for (var i = 0; i < buttonCount; i++)
                {
                    var buttonBounds = _buttonBounds[i];
                    var buttonLabel = _buttonLabels[i];
                    //check if the point is on this element
                    if (mouseX > buttonBounds.X && mouseX < buttonBounds.X + buttonBounds.Width && mouseY > buttonBounds.Y && mouseY < buttonBounds.Y + buttonBounds.Height)
                    {
                        // The item's root container decides whether an action is applied directly
                        // to local data or sent to the server as a request.
                        var container = _item.GetRootContainer();

                        switch (buttonLabel)
                        {
                            case "Trash":
                                // Trash sends a server request unless the root container is the
                                // player inventory, bank, build window, crafting window or
                                // creative container. In every case the item is then removed from
                                // its own container at once, and false is returned.
                                if (container != SpaceGame._playerEntity.GetInventory() && container != SpaceGame._bank && container != SpaceGame._hud._buildWindow && container != SpaceGame._hud._craftingWindow
                                    && container != SpaceGame._creativeContainer)
                                {
                                    SpaceGame._client.SendPlayerTrashItemInContainer(_item, _item.getContainer());
                                }
                                _item.getContainer().RemoveItem(_item);
                                return false;
                            case "Flip":
                                // Block items flip only when CanFlip is set: inside the player
                                // inventory or bank the flag is toggled directly, anywhere else a
                                // flip request is sent and nothing changes locally. Other items
                                // toggle isFlipped locally when IsFlippable, whatever their
                                // container.
                                if (_item is BlockItem)
                                {
                                    var blockItem = (BlockItem)_item;
                                    if (blockItem.CanFlip)
                                    {
                                        if (container == SpaceGame._playerEntity.GetInventory() || container == SpaceGame._bank)
                                        {
                                            if (blockItem.CanFlip)
                                            {
                                                blockItem._tileFlipped = !blockItem._tileFlipped;
                                                return true;
                                            }
                                        }
                                        else
                                        {
                                            SpaceGame._client.SendFlipItem(blockItem);
                                            return true;
                                        }
                                    }
                                }
                                else if (_item.IsFlippable)
                                {
                                    _item.isFlipped = !_item.isFlipped;
                                    return true;
                                }
                                // A Flip that applies to nothing breaks out of the switch; "Flip"
                                // matches none of the later label checks, so the loop moves on to
                                // the next button.
                                break;
                            case "Rotate":

                                if (_item is BlockItem)
                                {
                                    var blockItem = (BlockItem)_item;
                                    if (blockItem.CanRotate)
                                    {
                                        if (container == SpaceGame._playerEntity.GetInventory() || container == SpaceGame._bank)
                                        {
                                            // Rotation cycles through four steps 0, 1, 2, 3 and
                                            // wraps: a byte of 3 becomes 4, which is reset to 0.
                                            byte newRot = blockItem.GetRotByte();
                                            newRot++;
                                            if (newRot > 3)
                                            {
                                                newRot = 0;
                                            }
                                            blockItem.SetRotByte(newRot);
                                            return true;
                                        }
                                        // Outside the player inventory and bank the rotation is
                                        // only requested from the server, and the item's rotation
                                        // is left unchanged here.
                                        SpaceGame._client.SendRotateItem(blockItem);
                                        return true;
                                    }
                                }
                                break;

                        }
                        // Split acts on _curSplitAmount as last drawn in the number box, not on a
                        // value recomputed from the slider at press time.
                        if (buttonLabel == "Split")
                        {
                            var result = SplitStack(_item, _curSplitAmount);
                            return result;
                        }
                        // Use on a held item equips it on the given player and keeps the popup's
                        // state.
                        if (_item is HeldItem)
                        {
                            var item = (HeldItem)_item;
                            if (buttonLabel == "Use")
                            {
                                playerEntity.EquipHeldItem(item, true);
                                return true;
                            }
                        }
                        else if (_item is ArmorItem)
                        {
                            var item = (ArmorItem)_item;
                            if (buttonLabel == "Use")
                            {
                                item.Use(playerEntity, hud, map);
                                //need to close detail popup, so we dont crash the game when removing slots
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits splitAmount off the item's stack when 0 &lt; splitAmount &lt; Amount, so the
        /// original always keeps at least one. In the player inventory or bank it is done locally:
        /// for Amount 10 and splitAmount 4 the original becomes 6 and a new item of the same type
        /// with 4 is added to the same container. Anywhere else only a server request carrying the
        /// ItemID is sent. It returns false once a split is done or requested, and true when the
        /// amount is out of range (for example 0 with the slider at its left end).
        /// </summary>
        private bool SplitStack(InventoryItem item, int splitAmount)
        {
            var root = item.GetRootContainer();

            if (splitAmount > 0 && item.Amount > splitAmount)
            {
                if (root == SpaceGame._bank || root == SpaceGame._playerEntity.GetInventory())
                {

                    item.Amount -= splitAmount;
                    // The new stack is created fresh from the item type, so only the amount, the
                    // position and, for block items, the tile data are carried over from the
                    // source.
                    InventoryItem newItem = InventoryItemHandler.GetNewItemByItemType(item.NewInventoryItemType);
                    newItem.Amount = splitAmount;
                    if (newItem is BlockItem)
                    {
                        var blockItem = (BlockItem)newItem;
                        // Tile data is copied only when both the new item and the source are block
                        // items.
                        if (item is BlockItem)
                        {
                            var curItem = (BlockItem)item;
                            blockItem.SetTileData(curItem.TileData);
                        }
                    }

                    // Offsetting the new stack by 5 pixels on each axis keeps it from sitting
                    // exactly on top of the original.
                    newItem.LocalX = item.LocalX + 5;
                    newItem.LocalY = item.LocalY + 5;
                    item.getContainer().AddItem(newItem);
                }
                else
                {
                    SpaceGame._client.SendSplitStack(item.ItemID, splitAmount);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set by the owner when the item is selected, and forced to true by DrawScrollSlot and
        /// DrawQuickSlot; it gates the detailed drawing and all input handling.
        /// </summary>
        public bool Clicked
        {
            get { return _clicked; }
            set { _clicked = value; }
        }

        public InventoryItem Item
        {
            get { return _item; }
            // Switching items resets the slider so that a stale percentage from the previous stack
            // is never applied to the new one.
            set
            {
                _item = value;
                _splitPercent = 0;
            }
        }

        /// <summary>
        /// Empties the per-frame hit lists. The detail layouts reached through Draw only append to
        /// them, so this must run before each frame's Draw, or hit rectangles from earlier frames
        /// pile up and old positions stay clickable.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            _buttonBounds.Clear();
            _buttonLabels.Clear();
            _ammoBounds.Clear();
            _ammoTypes.Clear();
        }

        /// <summary>
        /// Opens and closes its own SpriteBatch pair, so it must be called outside any other
        /// Begin/End on the same batch. The frame is 5 pixels larger than the item on every side: a
        /// 32x32 item at local (10, 20) in a holder at (100, 200) gets a frame at (105, 215) sized
        /// 42x42. The selected frame and full details appear only when Clicked is true.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            spriteBatch.Begin();

            if (_item != null && holderElement != null)
            {
                if (Clicked)
                {
                    DrawSelectedBox(spriteBatch, (int)(_item.LocalX + holderElement.X - 5), (int)(_item.LocalY + holderElement.Y - 5), _item.Width + 10, _item.Height + 10);
                    drawDetails(spriteBatch, holderElement, playerEntity);
                }
                else
                {
                    drawBox(spriteBatch, (int)(_item.LocalX + holderElement.X - 5), (int)(_item.LocalY + holderElement.Y - 5), _item.Width + 10, _item.Height + 10);
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Unlike Draw, this neither begins nor ends the batch, so the caller must already have one
        /// open. It clears the hit lists itself before laying out, and it sets Clicked so that the
        /// next IsAtPoint and Touch calls respond to the popup just drawn.
        /// </summary>
        public void DrawScrollSlot(SpriteBatch spriteBatch, NewScrollSlot scrollSlot, SpriteFont spriteFont)
        {
            if (_item != null)
            {
                _ammoBounds.Clear();
                _ammoTypes.Clear();
                _buttonBounds.Clear();
                _buttonLabels.Clear();
                drawScrollSlotDetails(spriteBatch, scrollSlot);
                Clicked = true;
            }
        }

        /// <summary>
        /// Same contract as DrawScrollSlot, anchored to a quick slot instead: the caller owns the
        /// batch, the hit lists are rebuilt here and Clicked is forced on.
        /// </summary>
        public void DrawQuickSlot(SpriteBatch spriteBatch, QuickSlot quickSlot, SpriteFont spriteFont)
        {
            if (_item != null)
            {
                _ammoBounds.Clear();
                _ammoTypes.Clear();
                _buttonBounds.Clear();
                _buttonLabels.Clear();
                drawQuickSlotDetails(spriteBatch, quickSlot);
                Clicked = true;
            }
        }


        /// <summary>
        /// Lays out a fixed 250-pixel popup under an expanded scroll slot: a title bar, then a
        /// detail panel with stats and description on the left, an ammo column on the right for
        /// guns, bows and crossbows, a weight box at the bottom right, and an extra button column
        /// to the left for block items that can rotate or flip.
        /// </summary>
        private void drawScrollSlotDetails(SpriteBatch spriteBatch, NewScrollSlot scrollSlot)
        {
            var popupWidth = 250;
            var buffer = 5;
            var detailBuffer = 10;
            var halfBuffer = buffer;
            var needExtraButtons = 0;
            // extraHeight is the minimum panel height for the extra button column: 10 pixels of
            // padding plus icon height and 5 for each Rotate or Flip button; needExtraButtons
            // counts those buttons to decide whether the column is drawn.
            var extraHeight = halfBuffer * 2;

            if (_item is BlockItem)
            {
                var blockItem = (BlockItem)_item;
                if (blockItem.CanRotate)
                {
                    extraHeight += _rotateIconBounds.Height + halfBuffer;
                    needExtraButtons++;
                }
                if (blockItem.CanFlip)
                {
                    extraHeight += _flipIconBounds.Height + halfBuffer;
                    needExtraButtons++;
                }
            }

            var ammoTitleHeight = (int)_spriteFont.MeasureString("Ammo").Y;

            // Centres the popup on the slot: a slot at X 400 that is 40 wide gives 400 + 20 - 125
            // = 295.
            var popupStartX = (int)Math.Floor((float)(scrollSlot.X + (scrollSlot.Width / 2) - (popupWidth / 2)));
            // The top sits 5 pixels below the slot's visible bottom, which is its height less 6
            // and less the amount it is currently expanded.
            var popupStartY = (int)(scrollSlot.Y + (scrollSlot.Height - 6) - (int)scrollSlot.ExpandedAmount + buffer);

            // Only the right edge is kept on screen: with SCREEN_WIDTH 1280 a start of 1100 fails
            // (1100 + 250 + 10 = 1360) and becomes 1280 - 10 - 250 = 1020.
            if (popupStartX + popupWidth + detailBuffer > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = SpaceGame.SCREEN_WIDTH - detailBuffer - popupWidth;
            }

            var titleHeight = DrawTitle(spriteBatch, halfBuffer, popupStartX, popupStartY, popupWidth);

            // Draws a 7-pixel connector from the slot's horizontal centre down to the title bar,
            // starting one pixel above the slot's visible bottom.
            DrawVertLineCentered(spriteBatch, (int)Math.Floor((float)(scrollSlot.X + (scrollSlot.Width / 2))), (int)Math.Floor((float)(scrollSlot.Y + (scrollSlot.Height - 6) - (int)scrollSlot.ExpandedAmount - 1)), buffer + 2);

            var statString = FindStatString();
            var statMeasure = _spriteFont.MeasureString(statString);

            // The 20-pixel gap between stats and description is added only when the stat text
            // measures taller than zero, so items with no stats start their description right
            // under the top padding.
            var descHeightBuffer = 0;
            if (statMeasure.Y > 0)
            {
                descHeightBuffer = 20;
            }

            var statWidth = 0;
            var statHeight = 0;
            List<CombinedAmmo> relevantAmmo = null;

            var ammoCount = 0;
            // Ammo choices come from the player's own inventory, matched against this held item,
            // regardless of which slot the item is shown from.
            if (_item is HeldItem)
            {
                relevantAmmo = SpaceGame._playerEntity.GetInventory().GetMatchingCombinedAmmo(_item as HeldItem);
                ammoCount = relevantAmmo.Count;
            }

            var ammoBoxWidth = 0;
            var ammoBoxHeight = 0;
            var ammoBoxStatHeight = 0;
            // The ammo column's size depends on the weapon. Its height is one row per ammo type
            // plus a title band of padding, text and padding: a gun with 3 types and a 12-pixel
            // title gives 3 * 40 + 5 + 12 + 5 = 142.
            if (_item is Gun)
            {
                ammoBoxWidth = 40;
                ammoBoxHeight = 40;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;
            }
            else if (_item is Bow)
            {
                ammoBoxWidth = 70;
                ammoBoxHeight = 30;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;
            }
            else if (_item is Crossbow)
            {
                ammoBoxWidth = 50;
                ammoBoxHeight = 30;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;

            }

            // With no ammo, the column holds only the "Ammo" and "None" lines, which is padding,
            // two text heights and three gaps, for example 5 + 12 + 5 + 12 + 5 = 39 with 12-pixel
            // text.
            if (ammoCount == 0)
            {
                statHeight = halfBuffer + ammoTitleHeight + halfBuffer + ammoTitleHeight + halfBuffer;
            }

            const int detailTextButtonSize = 50;
            const int detailTextButtonHeight = 20;
            var detailTextWidth = 0;
            // When there is an ammo column, the description is narrowed by the wider of it and the
            // 50-pixel weight box: a gun (40) reserves 50, a bow reserves 70.
            if (statWidth > 0)
            {
                detailTextWidth = detailTextButtonSize;
                if (detailTextWidth < statWidth)
                {
                    detailTextWidth = statWidth;
                }
            }

            string descString;
            if (detailTextWidth > 0)
            {
                descString = StringUtils.WrapText(_spriteFont, _item.Description, popupWidth - halfBuffer * 2 - detailTextWidth);
            }
            else
            {
                descString = StringUtils.WrapText(_spriteFont, _item.Description, popupWidth - halfBuffer * 2);

            }
            var descMeasure = _spriteFont.MeasureString(descString);

            int detailTextHeight;
            // With an ammo column the weight box sits under that column, beside the narrowed text,
            // so no height is added for it. Without one, the text spans the full width, so 20
            // pixels are added to keep it clear of the weight box.
            if (detailTextWidth > 0)
            {
                detailTextHeight = (int)Math.Floor(halfBuffer + statMeasure.Y + descHeightBuffer + descMeasure.Y + (float)halfBuffer);
            }
            else
            {
                detailTextHeight = (int)Math.Floor(halfBuffer + statMeasure.Y + descHeightBuffer + descMeasure.Y + (float)halfBuffer + detailTextButtonHeight);
            }

            // The panel is then grown to fit the extra button column and to fit the ammo column
            // with the 20-pixel weight box below it, whichever is taller.
            if (detailTextHeight < extraHeight)
            {
                detailTextHeight = extraHeight;
            }
            if (detailTextHeight < ammoBoxStatHeight + detailTextButtonHeight)
            {
                detailTextHeight = ammoBoxStatHeight + detailTextButtonHeight;
            }

            var detailStartY = popupStartY + titleHeight;
            DrawBoxWithBackground(spriteBatch, popupStartX, detailStartY, popupWidth, detailTextHeight);

            DrawStrokedString(spriteBatch, _spriteFont, statString, new Vector2(halfBuffer + popupStartX, halfBuffer + detailStartY),
                Color.Cyan);

            DrawStrokedString(spriteBatch, _spriteFont, descString, new Vector2(halfBuffer + popupStartX, halfBuffer + detailStartY + statMeasure.Y + descHeightBuffer),
            Color.Cyan);

            // The ammo column is right-aligned inside the detail panel, starting at its top edge,
            // and its title band is drawn with the selected frame.
            if (_item is Gun || _item is Bow || _item is Crossbow)
            {
                var ammoX = popupStartX + popupWidth - statWidth;
                var ammoY = detailStartY;
                drawBox(spriteBatch, ammoX, ammoY, statWidth, statHeight);
                if (ammoCount == 0)
                {
                    var ammoMeasure = _spriteFont.MeasureString("Ammo");
                    var noneMeasure = _spriteFont.MeasureString("None");
                    DrawSelectedBox(spriteBatch, ammoX, ammoY, statWidth, halfBuffer + ammoTitleHeight + halfBuffer);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2((int)(ammoX + statWidth / 2 - ammoMeasure.X / 2), ammoY + halfBuffer),
                        Color.Cyan);
                    DrawStrokedString(spriteBatch, _spriteFont, "None", new Vector2((int)(ammoX + statWidth / 2 - noneMeasure.X / 2), (int)(ammoY + halfBuffer + ammoMeasure.Y + halfBuffer)),
                        Color.Red);
                }
                else
                {
                    var item = (HeldItem)_item;
                    var ammoMeasure = _spriteFont.MeasureString("Ammo");

                    DrawSelectedBox(spriteBatch, ammoX, ammoY, statWidth, halfBuffer + ammoTitleHeight + halfBuffer);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2((int)(ammoX + statWidth / 2 - ammoMeasure.X / 2), ammoY + halfBuffer),
                        Color.Cyan);

                    // Ammo rows start right under the title band and are stacked with no gap, each
                    // ammoBoxHeight tall.
                    var firstTop = ammoY + halfBuffer + ammoTitleHeight + halfBuffer;

                    for (var i = 0; i < ammoCount; i++)
                    {
                        // The hit rectangle and ammo type are added together for each row so that
                        // Touch can map a row index back to its type.
                        _ammoBounds.Add(new Rectangle(ammoX, firstTop + ammoBoxHeight * i, ammoBoxWidth, ammoBoxHeight));
                        _ammoTypes.Add(relevantAmmo[i].InventoryItemType);

                        // The row for the weapon's current ammo is drawn with the selected frame.
                        if (item.CurAmmoType == _ammoTypes[i])
                        {
                            DrawSelectedBox(spriteBatch, ammoX, firstTop + ammoBoxHeight * i, ammoBoxWidth, ammoBoxHeight);
                        }

                        var sampleAmmoItem = relevantAmmo[i].GetItem();
                        var ammo = (Ammo)sampleAmmoItem;

                        // The amount is the combined quantity across the player's stacks of that
                        // ammo, drawn in the row's lower right corner, and the sample ammo item's
                        // sprite is drawn centred in the row.
                        var amountString = "x" + relevantAmmo[i].TotalQuantity;
                        var amountMeasure = _spriteFont.MeasureString(amountString);
                        if (_item is Bow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                        if (_item is Gun)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                        if (_item is Crossbow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                    }
                }
            }

            var weightString = _item.Weight + " Lbs.";
            var weightMeasure = _spriteFont.MeasureString(weightString);
            // The weight box is 50x20 in the panel's bottom right corner, with the weight text
            // centred in it on both axes.
            drawBox(spriteBatch, popupStartX + popupWidth - detailTextButtonSize, detailStartY + detailTextHeight - detailTextButtonHeight, detailTextButtonSize, detailTextButtonHeight);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Weight + " Lbs.",
                new Vector2((int)(popupStartX + popupWidth - detailTextButtonSize / 2 - weightMeasure.X / 2), (int)(detailStartY + detailTextHeight - detailTextButtonHeight / 2 - weightMeasure.Y / 2)),
                Color.Cyan);

            _lastDetailBounds = new Rectangle(popupStartX, popupStartY, popupWidth, detailTextHeight);

            // The extra column is 34 pixels wide, sits flush against the popup's left edge and
            // spans the title and detail panels together. Its buttons are stacked from 10 pixels
            // below the top, in the same Rotate then Flip order used to size extraHeight.
            if (needExtraButtons > 0)
            {
                var extraButtonSize = 34;
                var extraBoxHeight = titleHeight + detailTextHeight;
                var extraBoxX = popupStartX - extraButtonSize;
                _lastDetailBounds = new Rectangle(extraBoxX, popupStartY, popupWidth, detailTextHeight);
                DrawBoxWithBackground(spriteBatch, extraBoxX, popupStartY, extraButtonSize, extraBoxHeight);
                var extraButtonY = popupStartY + buffer * 2;
                if (_item is BlockItem)
                {
                    var blockItem = (BlockItem)_item;
                    if (blockItem.CanRotate)
                    {
                        drawButton(spriteBatch, extraBoxX + extraButtonSize / 2, extraButtonY, "Rotate", _rotateIconBounds);
                        extraButtonY += _rotateIconBounds.Height + halfBuffer;
                    }
                    if (blockItem.CanFlip)
                    {
                        drawButton(spriteBatch, extraBoxX + extraButtonSize / 2, extraButtonY, "Flip", _flipIconBounds);
                        extraButtonY += _flipIconBounds.Height + halfBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the same 250-pixel popup as the scroll-slot version, anchored to the bottom of
        /// a quick slot instead of an expandable slot; the sizing of the title, stats, ammo column,
        /// weight box and extra column is the same.
        /// </summary>
        private void drawQuickSlotDetails(SpriteBatch spriteBatch, QuickSlot quickSlot)
        {
            var popupWidth = 250;
            var buffer = 5;
            var detailBuffer = 10;
            var halfBuffer = buffer;
            var needExtraButtons = 0;
            var extraHeight = halfBuffer * 2;

            if (_item is BlockItem)
            {
                var blockItem = (BlockItem)_item;
                if (blockItem.CanRotate)
                {
                    extraHeight += _rotateIconBounds.Height + halfBuffer;
                    needExtraButtons++;
                }
                if (blockItem.CanFlip)
                {
                    extraHeight += _flipIconBounds.Height + halfBuffer;
                    needExtraButtons++;
                }
            }

            var ammoTitleHeight = (int)_spriteFont.MeasureString("Ammo").Y;

            var popupStartX = (int)Math.Floor((float)(quickSlot.X + (quickSlot.Width / 2) - (popupWidth / 2)));
            // The title bar starts 5 pixels below the quick slot's bottom edge.
            var popupStartY = (int)(quickSlot.Y + quickSlot.Height + buffer);

            // As with scroll slots, only overflow past the right edge of the screen is corrected,
            // by pulling the popup left so that a 10-pixel margin remains.
            if (popupStartX + popupWidth + detailBuffer > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = SpaceGame.SCREEN_WIDTH - detailBuffer - popupWidth;
            }

            var titleHeight = DrawTitle(spriteBatch, halfBuffer, popupStartX, popupStartY, popupWidth);

            // The 7-pixel connector starts on the slot's last pixel row and runs down into the gap
            // above the title bar.
            DrawVertLineCentered(spriteBatch, (int)Math.Floor((float)(quickSlot.X + (quickSlot.Width / 2))), (int)Math.Floor((float)(quickSlot.Y + (quickSlot.Height - 1))), buffer + 2);

            var statString = FindStatString();
            var statMeasure = _spriteFont.MeasureString(statString);

            var descHeightBuffer = 0;
            if (statMeasure.Y > 0)
            {
                descHeightBuffer = 20;
            }

            var statWidth = 0;
            var statHeight = 0;
            List<CombinedAmmo> relevantAmmo = null;

            var ammoCount = 0;
            if (_item is HeldItem)
            {
                relevantAmmo = SpaceGame._playerEntity.GetInventory().GetMatchingCombinedAmmo(_item as HeldItem);
                ammoCount = relevantAmmo.Count;
            }

            var ammoBoxWidth = 0;
            var ammoBoxHeight = 0;
            var ammoBoxStatHeight = 0;
            // Box sizes per weapon: guns use 40x40 rows, bows 70x30 and crossbows 50x30. A
            // crossbow with 2 ammo types and 12-pixel text gives 2 * 30 + 22 = 82 pixels of column
            // height.
            if (_item is Gun)
            {
                ammoBoxWidth = 40;
                ammoBoxHeight = 40;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;
            }
            else if (_item is Bow)
            {
                ammoBoxWidth = 70;
                ammoBoxHeight = 30;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;
            }
            else if (_item is Crossbow)
            {
                ammoBoxWidth = 50;
                ammoBoxHeight = 30;
                ammoBoxStatHeight = ammoCount * ammoBoxHeight + halfBuffer + ammoTitleHeight + halfBuffer;
                statWidth = ammoBoxWidth;
                statHeight = ammoBoxStatHeight;

            }

            if (ammoCount == 0)
            {
                statHeight = halfBuffer + ammoTitleHeight + halfBuffer + ammoTitleHeight + halfBuffer;
            }

            const int detailTextButtonSize = 50;
            const int detailTextButtonHeight = 20;
            var detailTextWidth = 0;
            if (statWidth > 0)
            {
                detailTextWidth = detailTextButtonSize;
                if (detailTextWidth < statWidth)
                {
                    detailTextWidth = statWidth;
                }
            }

            string descString;
            if (detailTextWidth > 0)
            {
                descString = StringUtils.WrapText(_spriteFont, _item.Description, popupWidth - halfBuffer * 2 - detailTextWidth);
            }
            else
            {
                descString = StringUtils.WrapText(_spriteFont, _item.Description, popupWidth - halfBuffer * 2);

            }
            var descMeasure = _spriteFont.MeasureString(descString);

            // For a bow with 70-pixel rows and no stats gap, the text height is padding, stats,
            // description and padding, with no extra 20 because the ammo column takes the weight
            // box's place.
            int detailTextHeight;
            if (detailTextWidth > 0)
            {
                detailTextHeight = (int)Math.Floor(halfBuffer + statMeasure.Y + descHeightBuffer + descMeasure.Y + (float)halfBuffer);
            }
            else
            {
                detailTextHeight = (int)Math.Floor(halfBuffer + statMeasure.Y + descHeightBuffer + descMeasure.Y + (float)halfBuffer + detailTextButtonHeight);
            }

            if (detailTextHeight < extraHeight)
            {
                detailTextHeight = extraHeight;
            }
            // This keeps the ammo column plus the 20-pixel weight box inside the panel, so a long
            // ammo list makes the panel taller than its text needs.
            if (detailTextHeight < ammoBoxStatHeight + detailTextButtonHeight)
            {
                detailTextHeight = ammoBoxStatHeight + detailTextButtonHeight;
            }

            var detailStartY = popupStartY + titleHeight;
            DrawBoxWithBackground(spriteBatch, popupStartX, detailStartY, popupWidth, detailTextHeight);

            DrawStrokedString(spriteBatch, _spriteFont, statString, new Vector2(halfBuffer + popupStartX, halfBuffer + detailStartY),
                Color.Cyan);

            DrawStrokedString(spriteBatch, _spriteFont, descString, new Vector2(halfBuffer + popupStartX, halfBuffer + detailStartY + statMeasure.Y + descHeightBuffer),
            Color.Cyan);

            // The ammo column is drawn over the panel's right side, after the text, so its frame
            // and rows appear above the panel background.
            if (_item is Gun || _item is Bow || _item is Crossbow)
            {
                var ammoX = popupStartX + popupWidth - statWidth;
                var ammoY = detailStartY;
                drawBox(spriteBatch, ammoX, ammoY, statWidth, statHeight);
                if (ammoCount == 0)
                {
                    var ammoMeasure = _spriteFont.MeasureString("Ammo");
                    var noneMeasure = _spriteFont.MeasureString("None");
                    DrawSelectedBox(spriteBatch, ammoX, ammoY, statWidth, halfBuffer + ammoTitleHeight + halfBuffer);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2((int)(ammoX + statWidth / 2 - ammoMeasure.X / 2), ammoY + halfBuffer),
                        Color.Cyan);
                    DrawStrokedString(spriteBatch, _spriteFont, "None", new Vector2((int)(ammoX + statWidth / 2 - noneMeasure.X / 2), (int)(ammoY + halfBuffer + ammoMeasure.Y + halfBuffer)),
                        Color.Red);
                }
                else
                {
                    var item = (HeldItem)_item;
                    var ammoMeasure = _spriteFont.MeasureString("Ammo");

                    DrawSelectedBox(spriteBatch, ammoX, ammoY, statWidth, halfBuffer + ammoTitleHeight + halfBuffer);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2((int)(ammoX + statWidth / 2 - ammoMeasure.X / 2), ammoY + halfBuffer),
                        Color.Cyan);

                    var firstTop = ammoY + halfBuffer + ammoTitleHeight + halfBuffer;

                    // Each row is recorded into _ammoBounds and _ammoTypes at the same index while
                    // it is drawn.
                    for (var i = 0; i < ammoCount; i++)
                    {
                        _ammoBounds.Add(new Rectangle(ammoX, firstTop + ammoBoxHeight * i, ammoBoxWidth, ammoBoxHeight));
                        _ammoTypes.Add(relevantAmmo[i].InventoryItemType);

                        if (item.CurAmmoType == _ammoTypes[i])
                        {
                            DrawSelectedBox(spriteBatch, ammoX, firstTop + ammoBoxHeight * i, ammoBoxWidth, ammoBoxHeight);
                        }

                        var sampleAmmoItem = relevantAmmo[i].GetItem();
                        var ammo = (Ammo)sampleAmmoItem;

                        var amountString = "x" + relevantAmmo[i].TotalQuantity;
                        var amountMeasure = _spriteFont.MeasureString(amountString);
                        if (_item is Bow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                        if (_item is Gun)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                        if (_item is Crossbow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2((int)(ammoX + ammoBoxWidth - amountMeasure.X - halfBuffer), firstTop + ammoBoxHeight * i + ammoBoxHeight - ammoTitleHeight - 2),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, ammoX + ammoBoxWidth / 2, firstTop + ammoBoxHeight * i + ammoBoxHeight / 2, 1);

                        }
                    }
                }
            }

            // The weight label is measured once to centre it inside the 50x20 box at the panel's
            // bottom right.
            var weightString = _item.Weight + " Lbs.";
            var weightMeasure = _spriteFont.MeasureString(weightString);
            drawBox(spriteBatch, popupStartX + popupWidth - detailTextButtonSize, detailStartY + detailTextHeight - detailTextButtonHeight, detailTextButtonSize, detailTextButtonHeight);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Weight + " Lbs.",
                new Vector2((int)(popupStartX + popupWidth - detailTextButtonSize / 2 - weightMeasure.X / 2), (int)(detailStartY + detailTextHeight - detailTextButtonHeight / 2 - weightMeasure.Y / 2)),
                Color.Cyan);

            _lastDetailBounds = new Rectangle(popupStartX, popupStartY, popupWidth, detailTextHeight);

            // The side column for Rotate and Flip is drawn only for block items that support at
            // least one of them.
            if (needExtraButtons > 0)
            {
                var extraButtonSize = 34;
                var extraBoxHeight = titleHeight + detailTextHeight;
                var extraBoxX = popupStartX - extraButtonSize;
                _lastDetailBounds = new Rectangle(extraBoxX, popupStartY, popupWidth, detailTextHeight);
                DrawBoxWithBackground(spriteBatch, extraBoxX, popupStartY, extraButtonSize, extraBoxHeight);
                var extraButtonY = popupStartY + buffer * 2;
                if (_item is BlockItem)
                {
                    var blockItem = (BlockItem)_item;
                    if (blockItem.CanRotate)
                    {
                        drawButton(spriteBatch, extraBoxX + extraButtonSize / 2, extraButtonY, "Rotate", _rotateIconBounds);
                        extraButtonY += _rotateIconBounds.Height + halfBuffer;
                    }
                    if (blockItem.CanFlip)
                    {
                        drawButton(spriteBatch, extraBoxX + extraButtonSize / 2, extraButtonY, "Flip", _flipIconBounds);
                        extraButtonY += _flipIconBounds.Height + halfBuffer;
                    }
                }
            }
        }

        private int FindPopupHeight()
        {
            return 100;
        }

        /// <summary>
        /// Draws the title bar and returns its height so the caller can place the detail panel
        /// right under it. The height is the taller of the name and category text plus padding top
        /// and bottom, for example 12 + 10 = 22. The name is left-aligned and the category
        /// right-aligned, both inset by buffer.
        /// </summary>
        private int DrawTitle(SpriteBatch spriteBatch, int buffer, int popupStartX, int popupStartY, int popupWidth)
        {
            var title = _item.Name;
            var nameMeasure = _spriteFont.MeasureString(title);

            var category = _item.Category;
            var categoryMeasure = _spriteFont.MeasureString(category);

            var popupHeight = (int)Math.Floor(Math.Max(nameMeasure.Y, categoryMeasure.Y) + buffer * 2);

            DrawBoxWithBackground(spriteBatch, popupStartX, popupStartY, popupWidth, popupHeight);
            DrawStrokedString(spriteBatch, _spriteFont, title, new Vector2(popupStartX + buffer, popupStartY + buffer), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, category, new Vector2(popupStartX + popupWidth - categoryMeasure.X - buffer, popupStartY + buffer), Color.Cyan);

            return popupHeight;
        }

        /// <summary>
        /// Stretches the vertical connector piece to the given height. With the position at locX -
        /// 1 and an origin of (1, 0), the piece's left edge lands at locX - 2.
        /// </summary>
        private void DrawVertLineCentered(SpriteBatch spriteBatch, int locX, int startY, int height)
        {
            spriteBatch.Draw(_texture, new Vector2(locX - 1, startY), _connectingLineVertBounds, Color.White, 0, new Vector2(1, 0), new Vector2(1, height), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Builds multi-line stat text for the weapon kinds it knows; the first matching type test
        /// wins, and any other item gets an empty string. Spread is shown as the value times 100,
        /// truncated: 0.25 shows as 25.
        /// </summary>
        private string FindStatString()
        {

            var statString = "";
            if (_item == null)
            {
                return statString;
            }

            if (_item is EnergyWeapon)
            {
                var item = _item as EnergyWeapon;
                statString += "Damage: " + item.MinDamage + " - " + item.MaxDamage + Environment.NewLine;
                statString += "Rate of Fire: " + item.RateOfFire + "/sec" + Environment.NewLine;
                // Energy weapons show reload as ReloadSpeed times 100, truncated, so 0.75 shows as
                // 75.
                statString += "Reload Speed: " + (int)(item.ReloadSpeed * 100) + " seconds" + Environment.NewLine;
                statString += "Spread: " + (int)(item.Spread * 100);
            }
            else if (_item is Gun)
            {
                var item = (Gun)_item;
                // A gun's damage line comes from the projectile of its current ammo, and appears
                // only when the stored ammo list holds an entry of that type whose ammo has a
                // projectile.
                if (_curRelevantCombinedAmmo != null)
                {
                    foreach (var combinedAmmo in _curRelevantCombinedAmmo)
                    {
                        if (combinedAmmo.InventoryItemType == item.CurAmmoType)
                        {
                            var newAmmo = (Ammo)combinedAmmo.GetItem();
                            if (newAmmo.Projectile != null)
                            {
                                statString += "Ammo Damage: " + newAmmo.Projectile.MinDamage + " - " + newAmmo.Projectile.MaxDamage + Environment.NewLine;
                            }
                        }
                    }
                }
                statString += "Rate of Fire: " + item.RateOfFire + "/sec" + Environment.NewLine;
                // For guns, reload is the raw ReloadSpeed truncated to a whole number, not scaled
                // by 100.
                statString += "Reload Speed: " + (int)item.ReloadSpeed + " seconds" + Environment.NewLine;
                statString += "Spread: " + (int)(item.Spread * 100);
            }
            else if (_item is Bow)
            {
                var item = (Bow)_item;
                statString += "Damage: " + item.Damage + Environment.NewLine;
                statString += "Rate of Fire: " + item.RateOfFire + "/sec" + Environment.NewLine;
                statString += "Reload Speed: " + (int)(item.ReloadSpeed * 100) + Environment.NewLine;
                statString += "Spread: " + (int)(item.Spread * 100);
            }
            else if (_item is MeleeWeapon)
            {
                var item = (MeleeWeapon)_item;
                statString += "Damage: " + item.MinDamage + " - " + item.MaxDamage + Environment.NewLine;
                statString += "Attack Speed: " + item.AttackSpeed;
            }
            else if (_item is Crossbow)
            {
                var item = (Crossbow)_item;
                statString += "Damage: " + item.Damage + Environment.NewLine;
                statString += "Reload Speed: " + (int)(item.ReloadSpeed * 100) + Environment.NewLine;
                statString += "Spread: " + (int)(item.Spread * 100);
            }
            return statString;
        }


        /// <summary>
        /// Picks the layout by item kind in a fixed order (block, held, armor, then a generic
        /// fallback), so an item matching more than one test uses the earliest branch.
        /// </summary>
        private void drawDetails(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            if (_item is BlockItem)
            {
                drawBlockItemDetails(spriteBatch, holderElement, playerEntity);
            }
            else if (_item is HeldItem)
            {
                drawWeaponDetails(spriteBatch, holderElement, playerEntity);
            }
            else if (_item is ArmorItem)
            {
                drawArmorDetails(spriteBatch, holderElement, playerEntity);
            }
            else
            {
                drawSimpleDetails(spriteBatch, holderElement, playerEntity);
            }
        }

        /// <summary>
        /// Draws the generic layout: a title bar beside the item, a detail panel with the wrapped
        /// description and weight, and, unless the holder is a crafting window, a side column with
        /// Trash (and Flip when flippable) plus a split strip for stacks of more than one. The
        /// popup opens to the right of the item and moves to its left when that would cross the
        /// screen's right edge.
        /// </summary>
        private void drawSimpleDetails(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            var curWindow = true;
            if (holderElement is CraftingWindow)
            {
                curWindow = false;
            }

            var buffer = 5;
            var halfBuffer = buffer;
            // The minimum panel height fits the trash icon with 10 pixels above and below, plus
            // the flip icon with 5 on each side when the item can flip.
            var minExtraButtonHeight = halfBuffer * 2 + _trashIconBounds.Height + halfBuffer * 2;// makes enough room for the trash icon button
            if (_item.IsFlippable)
            {
                minExtraButtonHeight += halfBuffer + _flipIconBounds.Height + halfBuffer;
            }
            int extraButtonSize;
            if (curWindow)
            {
                extraButtonSize = 32;
            }
            else
            {
                extraButtonSize = 0;
            }

            // The popup clears the item's right edge, the side column and 10 pixels of gap: holder
            // X 100, item local X 20 and width 32 give 100 + 20 + 32 + 32 + 10 = 194.
            var popupStartX = (int)(_item.LocalX + holderElement.X + _item.Width + extraButtonSize + halfBuffer * 2);

            var rightMargin = 30;
            var nameWidth = (int)_spriteFont.MeasureString(_item.Name).X;
            var nameHeight = (int)_spriteFont.MeasureString(_item.Name).Y;
            var categoryWidth = (int)_spriteFont.MeasureString(_item.Category).X;
            var weightWidth = (int)_spriteFont.MeasureString(_item.Weight + " Lbs.").X;
            // The width fits the name and category with a 30-pixel gap and 5-pixel insets, but is
            // never under 200.
            var popupWidth = nameWidth + rightMargin + categoryWidth + halfBuffer * 2;
            if (popupWidth < 200)
            {
                popupWidth = 200;
            }

            var popupHeight = nameHeight + halfBuffer * 2;
            var leftSide = false;
            // On overflow the popup is mirrored to the item's left, keeping the same column width
            // and gap; leftSide then decides where the connector and side column go.
            if (popupStartX + popupWidth > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = (int)(_item.LocalX + holderElement.X - extraButtonSize - halfBuffer * 2 - popupWidth);
                leftSide = true;
            }

            var detailWidth = popupWidth;
            var desc = StringUtils.WrapText(_spriteFont, _item.Description, detailWidth - halfBuffer * 2);
            // The detail height is the wrapped description plus 10 of padding plus 20 for the
            // weight box row.
            var detailHeight = (int)(_spriteFont.MeasureString(desc).Y + halfBuffer * 2 + 20);

            // The title bar is centred vertically on the item.
            var popupStartY = (int)(_item.LocalY + holderElement.Y + _item.Height / 2 - popupHeight / 2);

            var detailX = popupStartX;
            var detailY = popupStartY + popupHeight;
            if (detailHeight < minExtraButtonHeight)
            {
                detailHeight = minExtraButtonHeight;
            }
            var extra = 0;
            if (_item.Stackable && _item.Amount > 1)
            {
                extra = 34;
            }
            // If the panel and a possible 34-pixel split strip would run past the bottom of the
            // screen, the panel is drawn above the title bar instead, raised another 34 pixels for
            // stackable items so the split strip fits under it.
            if (detailY + detailHeight + extra > SpaceGame.SCREEN_HEIGHT)
            {
                detailY = popupStartY - detailHeight;
                if (_item.Stackable)
                {
                    detailY -= 34;
                }
            }

            DrawBoxWithBackground(spriteBatch, popupStartX, popupStartY, popupWidth, popupHeight);

            // The connector bar runs horizontally from just past the item's edge across the side
            // column to the popup, stretched to the column width plus 7.
            if (!leftSide)
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + _item.Width + holderElement.X + halfBuffer - 1, _item.LocalY + holderElement.Y + _item.Height / 2 - _connectingLineBounds.Height + 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + holderElement.X - halfBuffer - (extraButtonSize + 6), _item.LocalY + holderElement.Y + _item.Height / 2 - _connectingLineBounds.Height + 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }

            DrawStrokedString(spriteBatch, _spriteFont, _item.Name, new Vector2(popupStartX + halfBuffer, popupStartY + buffer - 2), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Category, new Vector2(popupStartX + popupWidth - (categoryWidth + halfBuffer), popupStartY + buffer - 2), Color.Cyan);

            // Only the detail panel becomes the hit area here; the title bar does not count as
            // part of the popup for IsAtPoint.
            _lastDetailBounds = new Rectangle(detailX, detailY, detailWidth, detailHeight);
            DrawBoxWithBackground(spriteBatch, detailX, detailY, detailWidth, detailHeight);
            DrawStrokedString(spriteBatch, _spriteFont, desc, new Vector2(detailX + halfBuffer, detailY + halfBuffer - 2), Color.Cyan);

            const int weightButtonSize = 50;
            var weightOffset = 15;

            // The weight box is 50x20 in the panel's bottom right; its text is drawn 17 pixels
            // above the panel's bottom edge and centred horizontally in the box.
            drawBox(spriteBatch, detailX + detailWidth - weightButtonSize, detailY + detailHeight - 20, weightButtonSize, 20);

            DrawStrokedString(spriteBatch, _spriteFont, _item.Weight + " Lbs.",
                new Vector2((int)(detailX + detailWidth - weightButtonSize / 2 - weightWidth / 2), detailY + detailHeight - weightOffset - 2),
                Color.Cyan);

            if (curWindow)
            {
                // The 34-pixel button column always sits on the item's side of the panel: to the
                // left of the panel normally, and to its right when the popup has moved to the
                // item's left.
                var extraPopupStartX = detailX - 34;
                var extraPopupStartY = detailY;
                var extraButtonHeight = 34;
                if (leftSide)
                {
                    extraPopupStartX = detailX + detailWidth;
                }

                var extraButtonY = detailY + halfBuffer * 2;
                DrawBoxWithBackground(spriteBatch, extraPopupStartX, extraPopupStartY, 34, detailHeight);

                drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraButtonY, "Trash", _trashIconBounds);
                if (_item.IsFlippable)
                {
                    extraButtonY += _trashIconBounds.Height + halfBuffer;
                    drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraButtonY, "Flip", _flipIconBounds);
                }

                // The split strip is shown only for stackable items with at least two units, as a
                // square Split button under the side column and the slider box under the detail
                // panel.
                if (_item.Stackable && _item.Amount > 1)
                {
                    DrawSplitIconBox(spriteBatch, extraPopupStartX, detailY + detailHeight, extraButtonHeight, extraButtonHeight);
                    DrawSplitBox(spriteBatch, detailX, detailY + detailHeight, detailWidth, extraButtonHeight);
                }
            }
        }
        /// <summary>
        /// Draws a framed square and centres the Split button in it vertically and horizontally;
        /// drawButton registers the button for Touch.
        /// </summary>
        private void DrawSplitIconBox(SpriteBatch spriteBatch, int startX, int startY, int width, int height)
        {
            DrawBoxWithBackground(spriteBatch, startX, startY, width, height);
            var centerX = startX + width / 2;
            var centerY = startY + height / 2;

            drawButton(spriteBatch, centerX, centerY - _splitIconBounds.Height / 2, "Split", _splitIconBounds);
        }

        /// <summary>
        /// Draws the split strip and saves everything the slider needs for input: _splitBounds for
        /// the whole strip, the thumb's screen range in _lastSliderMin and _lastSliderMax, and the
        /// thumb rectangle in _lastSplitButtonBounds. It also computes _curSplitAmount, which the
        /// Split button later uses.
        /// </summary>
        private void DrawSplitBox(SpriteBatch spriteBatch, int startX, int startY, int width, int height)
        {
            DrawBoxWithBackground(spriteBatch, startX, startY, width, height);
            _splitBounds = new Rectangle(startX, startY, width, height);
            var numberBoxWidth = 24;
            var numberBoxHeight = 22;

            var buffer = 8;



            // The track leaves room for the 24-pixel number box and three 8-pixel gaps: a
            // 220-pixel strip gives 220 - 24 - 24 = 172.
            var lineWidth = width - numberBoxWidth - buffer * 3;
            DrawRoundedLine(spriteBatch, startX + buffer, startY + 12, lineWidth);

            var numberBoxStartX = startX + width - numberBoxWidth - buffer;
            var numberBoxStartY = startY + 6;
            drawBox(spriteBatch, numberBoxStartX, numberBoxStartY, numberBoxWidth, numberBoxHeight);

            // The amount is rounded up from (Amount - 1) times the slider position, so it runs
            // from 0 to Amount - 1 and never takes the whole stack. A stack of 10 at 0.5 gives
            // ceil(4.5) = 5, and at 1 it gives 9.
            var splitAmount = (int)Math.Ceiling((float)((_item.Amount - 1) * _splitPercent));
            _curSplitAmount = splitAmount;
            var splitAmountString = "" + splitAmount;
            var splitAmountStringSize = _spriteFont.MeasureString(splitAmountString);

            var numberBoxCenterX = numberBoxStartX + numberBoxWidth / 2;
            var numberBoxCenterY = numberBoxStartY + numberBoxHeight / 2;

            DrawStrokedString(spriteBatch, _spriteFont, splitAmountString, new Vector2((float)Math.Floor(numberBoxCenterX - splitAmountStringSize.X / 2) + 1, (float)Math.Floor(numberBoxCenterY - splitAmountStringSize.Y / 2)),
                Color.Cyan);

            // The thumb's range runs between the end caps: with startX 100, cap width 4 and track
            // width 172 it is 112..276, which MouseMoved maps back to 0..1.
            var lineMin = startX + buffer + _rightCircleBounds.Width;
            _lastSliderMin = lineMin;
            var lineMax = lineMin + lineWidth - _rightCircleBounds.Width * 2;
            _lastSliderMax = lineMax;
            var lineDist = lineMax - lineMin;

            // The thumb centre is floored to a whole pixel: a 164-pixel range at 0.5 puts it at
            // 112 + 82 = 194, and the thumb rectangle is centred on that X.
            var splitButtonCenterXExact = lineMin + ((float)Math.Floor((float)(lineDist * _splitPercent)));

            _lastSplitButtonBounds.X = (int)(splitButtonCenterXExact) - _slider.Width / 2;
            // The thumb sits 3 pixels above the track line drawn at startY + 12, and its recorded
            // rectangle uses the slider region's full size, so Touch's thumb test matches what is
            // drawn.
            _lastSplitButtonBounds.Y = startY + 12 - 3;
            _lastSplitButtonBounds.Width = _slider.Width;
            _lastSplitButtonBounds.Height = _slider.Height;

            spriteBatch.Draw(_texture, new Vector2(_lastSplitButtonBounds.X, _lastSplitButtonBounds.Y), _slider, Color.White);
        }

        /// <summary>
        /// Draws a track of the given total width: the end cap mirrored at the left, the bar
        /// stretched over the width less both caps, and the cap unmirrored at the right.
        /// </summary>
        private void DrawRoundedLine(SpriteBatch spriteBatch, int startX, int startY, int width)
        {
            spriteBatch.Draw(_texture, new Vector2(startX, startY), _rightCircleBounds, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
            spriteBatch.Draw(_texture, new Vector2(startX + _rightCircleBounds.Width, startY), _lineBarBounds, Color.White, 0, Vector2.Zero, new Vector2(width - _rightCircleBounds.Width * 2, 1), SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(startX + width - _rightCircleBounds.Width, startY), _rightCircleBounds, Color.White);
        }


        private void drawButtonCenteredOnLabel(SpriteBatch spriteBatch, float centerX, float centerY, int buffer, string label, Rectangle buttonBounds)
        {
            var labelSize = _spriteFont.MeasureString(label);
            var totalHeight = buttonBounds.Height + buffer + labelSize.Y;
            float halfHeight = totalHeight / 2;
            DrawStrokedString(spriteBatch, _spriteFont, label, new Vector2((float)Math.Floor(centerX - labelSize.X / 2) + 1, (float)Math.Floor(centerY - labelSize.Y / 2)), Color.Cyan);

            spriteBatch.Draw(_texture, new Vector2((float)Math.Floor(centerX - buttonBounds.Width / 2), (float)Math.Floor(centerY + labelSize.Y / 2)), buttonBounds, Color.White);

            _buttonBounds.Add(new Rectangle((int)(centerX - labelSize.X / 2), (int)(centerY - labelSize.Y / 2), (int)labelSize.X, (int)(labelSize.Y + buffer + buttonBounds.Height)));
            _buttonLabels.Add(label);
        }

        /// <summary>
        /// Draws an icon horizontally centred on centerX with its top at drawY and records the same
        /// rectangle and label for Touch. The drawn X is floored while the recorded X is truncated,
        /// and the two differ only for negative positions.
        /// </summary>
        private void drawButton(SpriteBatch spriteBatch, float centerX, float drawY, string label, Rectangle buttonBounds)
        {
            var halfWidth = buttonBounds.Width / 2;

            var drawX = centerX - halfWidth;

            spriteBatch.Draw(_texture, new Vector2((float)Math.Floor(drawX), drawY), buttonBounds, Color.White);

            _buttonBounds.Add(new Rectangle((int)drawX, (int)(drawY), buttonBounds.Width, buttonBounds.Height));
            _buttonLabels.Add(label);
        }

        /// <summary>
        /// Draws the block-item layout. It is shaped like the generic one, but with a 220-pixel
        /// minimum width and the title aligned to the item's top edge instead of its centre.
        /// Outside a crafting window the side column holds Use, then Rotate and Flip when allowed,
        /// then Trash.
        /// </summary>
        private void drawBlockItemDetails(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            var curWindow = true;
            if (holderElement is CraftingWindow)
            {
                curWindow = false;
            }

            var item = (BlockItem)_item;
            var buffer = 5;
            var halfBuffer = buffer;


            // The minimum height adds up the side column: 10 top padding, Use plus 5, Flip plus 5
            // and Rotate plus 5 when allowed, Trash plus 10, and 10 more for outer padding.
            var minButtonsHeight = halfBuffer * 2 + _useIconBounds.Height + halfBuffer;

            if (item.CanFlip)
            {
                minButtonsHeight += _flipIconBounds.Height + halfBuffer;
            }

            if (item.CanRotate)
            {
                minButtonsHeight += _rotateIconBounds.Height + halfBuffer;
            }

            minButtonsHeight += _trashIconBounds.Height + halfBuffer * 2;
            minButtonsHeight += buffer * 2; // Top and bottom "padding"


            var extraButtonSize = 0;
            if (curWindow)
            {
                extraButtonSize = 32;
            }

            var popupStartX = (int)(_item.LocalX + holderElement.X + _item.Width + extraButtonSize + halfBuffer * 2);

            var rightMargin = 30;
            var nameWidth = (int)_spriteFont.MeasureString(_item.Name).X;
            var nameHeight = (int)_spriteFont.MeasureString(_item.Name).Y;
            var categoryWidth = (int)_spriteFont.MeasureString(_item.Category).X;
            var weightSize = _spriteFont.MeasureString(_item.Weight + " Lbs.");
            var weightWidth = (int)weightSize.X;

            var popupWidth = nameWidth + rightMargin + categoryWidth + halfBuffer * 2;
            if (popupWidth < 220)
            {
                popupWidth = 220;
            }

            var popupHeight = nameHeight + halfBuffer * 2;
            var leftSide = false;
            if (popupStartX + popupWidth > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = (int)(_item.LocalX + holderElement.X - extraButtonSize - halfBuffer * 2 - popupWidth);
                leftSide = true;
            }

            var detailWidth = popupWidth;

            // The description wraps 55 pixels narrower than the panel, leaving room for the weight
            // box on the right.
            var desc = StringUtils.WrapText(_spriteFont, item.Description, detailWidth - 50 - halfBuffer);


            const int detailPaddingX2 = 10;
            // The panel gets 2 pixels of slack over the description plus 10 of padding, and is
            // raised to at least 20 and then to the button column's height.
            var detailHeightBeforePadding = (int)(_spriteFont.MeasureString(desc).Y + 2);
            var detailHeight = detailHeightBeforePadding + detailPaddingX2;
            if (detailHeight < 20)
            {
                detailHeight = 20;
            }
            if (detailHeight < minButtonsHeight)
            {
                detailHeight = minButtonsHeight;
            }
            var popupStartY = (int)(_item.LocalY + holderElement.Y) - buffer;

            var detailX = popupStartX;
            var totalDetailStartY = popupStartY + popupHeight;

            // On bottom overflow the title bar is aligned to the item's bottom instead, and the
            // panel is drawn above it; stackable items lift it 34 more so the split strip
            // underneath stays between panel and title.
            if (totalDetailStartY + detailHeight > SpaceGame.SCREEN_HEIGHT)
            {
                popupStartY = (int)(_item.LocalY + holderElement.Y + _item.Height) - popupHeight + buffer;
                totalDetailStartY = popupStartY - detailHeight;
                if (_item.Stackable)
                {
                    totalDetailStartY -= 34;
                }
            }

            DrawBoxWithBackground(spriteBatch, popupStartX, popupStartY, popupWidth, popupHeight);
            if (!leftSide)
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + _item.Width + holderElement.X + halfBuffer - 1, popupStartY + popupHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + holderElement.X - halfBuffer - (extraButtonSize + 6), popupStartY + popupHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }

            DrawStrokedString(spriteBatch, _spriteFont, _item.Name, new Vector2(popupStartX + halfBuffer, popupStartY + buffer - 2), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Category, new Vector2(popupStartX + popupWidth - (categoryWidth + halfBuffer), popupStartY + buffer - 2), Color.Cyan);

            // The hit bounds cover only the detail panel, as in the other layouts.
            _lastDetailBounds = new Rectangle(detailX, totalDetailStartY, detailWidth, detailHeight);
            DrawBoxWithBackground(spriteBatch, detailX, totalDetailStartY, detailWidth, detailHeight);
            DrawStrokedString(spriteBatch, _spriteFont, desc, new Vector2(detailX + halfBuffer, totalDetailStartY + (halfBuffer + 2)), Color.Cyan);

            // Here the weight box is sized to the weight text plus 5 of padding on each side,
            // rather than a fixed 50x20.
            var weightSizeX2 = (int)weightSize.X + buffer * 2;
            var weightSizeY2 = (int)weightSize.Y + buffer * 2;
            drawBox(spriteBatch, detailX + detailWidth - weightSizeX2, totalDetailStartY + detailHeight - weightSizeY2, weightSizeX2, weightSizeY2);

            DrawStrokedString(spriteBatch, _spriteFont, item.Weight + " Lbs.",
                new Vector2(detailX + detailWidth - weightSizeX2 / 2 - weightWidth / 2, (int)(totalDetailStartY + detailHeight - weightSizeY2 / 2 - weightSize.Y / 2)),
                Color.Cyan);

            if (curWindow)
            {
                var extraPopupStartX = detailX - 34;
                var extraPopupStartY = totalDetailStartY;
                var iconButtonHeight = 34;
                if (leftSide)
                {
                    extraPopupStartX = detailX + detailWidth;
                }
                var extraYLoc = totalDetailStartY + halfBuffer * 2;

                DrawBoxWithBackground(spriteBatch, extraPopupStartX, extraPopupStartY, iconButtonHeight, detailHeight);
                // Buttons stack from 10 pixels below the panel top in Use, Rotate, Flip, Trash
                // order, each step being the icon height plus 5; the recorded order fixes the
                // button indices Touch sees.
                drawButton(spriteBatch, extraPopupStartX + iconButtonHeight / 2, extraYLoc, "Use", _useIconBounds);
                extraYLoc += _useIconBounds.Height + halfBuffer;
                if (item.CanRotate)
                {
                    drawButton(spriteBatch, extraPopupStartX + iconButtonHeight / 2, extraYLoc, "Rotate", _rotateIconBounds);
                    extraYLoc += _rotateIconBounds.Height + halfBuffer;
                }
                if (item.CanFlip)
                {
                    drawButton(spriteBatch, extraPopupStartX + iconButtonHeight / 2, extraYLoc, "Flip", _flipIconBounds);
                    extraYLoc += _flipIconBounds.Height + halfBuffer;
                }
                drawButton(spriteBatch, extraPopupStartX + iconButtonHeight / 2, extraYLoc, "Trash", _trashIconBounds);

                if (_item.Stackable && _item.Amount > 1)
                {
                    DrawSplitIconBox(spriteBatch, extraPopupStartX, totalDetailStartY + detailHeight, iconButtonHeight, iconButtonHeight);
                    DrawSplitBox(spriteBatch, detailX, totalDetailStartY + detailHeight, detailWidth, iconButtonHeight);
                }
            }
        }

        /// <summary>
        /// Draws the held-item layout: stats from FindStatString, the wrapped description, an ammo
        /// column for guns, bows and crossbows, a fixed 50x20 weight box, and outside a crafting
        /// window a side column with Use and Trash plus a split strip for stacks.
        /// </summary>
        private void drawWeaponDetails(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            var curWindow = true;
            if (holderElement is CraftingWindow)
            {
                curWindow = false;
            }
            var isGun = false;
            if (_item is Gun || _item is Bow || _item is Crossbow)
            {
                isGun = true;
            }

            var buffer = 5;
            // The minimum height fits the Use and Trash buttons: 10 + Use + 5 + Trash + 10.
            var minHeight = buffer * 2 + _useIconBounds.Height + buffer + _trashIconBounds.Height + buffer * 2;

            var item = (HeldItem)_item;
            Gun thisGun = null;
            Bow thisBow = null;
            Crossbow thisCrossbow = null;

            if (_item is Gun)
            {
                thisGun = (Gun)_item;
            }
            if (_item is Bow)
            {
                thisBow = (Bow)_item;
            }
            if (_item is Crossbow)
            {
                thisCrossbow = (Crossbow)_item;
            }

            var ammoCount = 0;
            var ammoBoxWidth = 0;
            var ammoBoxHeight = 0;

            // These are separate checks rather than an else chain, so if an item matched more than
            // one type the last match would set the box size.
            if (_item is Gun)
            {
                ammoBoxWidth = 40;
                ammoBoxHeight = 40;
            }
            if (_item is Bow)
            {
                ammoBoxWidth = 70;
                ammoBoxHeight = 30;

            }
            if (_item is Crossbow)
            {
                ammoBoxWidth = 50;
                ammoBoxHeight = 30;
            }



            var extraButtonSize = 0;
            if (curWindow)
            {
                extraButtonSize = 32;
            }

            var popupStartX = (int)(_item.LocalX + holderElement.X + _item.Width + extraButtonSize + buffer * 2);

            var rightMargin = 30;
            var nameWidth = (int)_spriteFont.MeasureString(_item.Name).X;
            var nameHeight = (int)_spriteFont.MeasureString(_item.Name).Y;
            var categoryWidth = (int)_spriteFont.MeasureString(_item.Category).X;
            var weightWidth = (int)_spriteFont.MeasureString(_item.Weight + " Lbs.").X;
            var topBoxWidth = nameWidth + rightMargin + categoryWidth + buffer * 2;
            if (topBoxWidth < 220)
            {
                topBoxWidth = 220;
            }

            var topBoxHeight = nameHeight + buffer * 2;
            var leftSide = false;
            if (popupStartX + topBoxWidth > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = (int)(_item.LocalX + holderElement.X - extraButtonSize - buffer * 2 - topBoxWidth);
                leftSide = true;
            }

            var detailWidth = topBoxWidth;


            // The description normally leaves 55 pixels for the weight box and ammo column; bows
            // and crossbows leave their ammo box width plus 5 instead (75 and 55).
            var desc = StringUtils.WrapText(_spriteFont, item.Description, detailWidth - 50 - buffer);
            if (_item is Bow || _item is Crossbow)
            {
                desc = StringUtils.WrapText(_spriteFont, item.Description, detailWidth - ammoBoxWidth - buffer);
            }


            var ammoAreaHeight = 0;
            List<CombinedAmmo> relevantAmmo = null;

            if (isGun)
            {
                relevantAmmo = SpaceGame._playerEntity.GetInventory().GetMatchingCombinedAmmo(_item as HeldItem);
                ammoCount = relevantAmmo.Count;
                // The ammo area is one row per ammo type plus a 17-pixel header, at least 30: a
                // gun with 2 types gives 2 * 40 + 17 = 97, and none gives 30.
                ammoAreaHeight = ammoCount * ammoBoxHeight + 17;
                if (ammoAreaHeight < 30)
                {
                    ammoAreaHeight = 30;
                }
            }
            // Stored before FindStatString so that a gun's stat text can look up its current
            // ammo's damage in this list.
            _curRelevantCombinedAmmo = relevantAmmo;
            var statString = FindStatString();
            var statMeasure = _spriteFont.MeasureString(statString);
            var textHeight = (int)statMeasure.Y + buffer * 2;
            textHeight += (int)(_spriteFont.MeasureString(desc).Y + buffer);

            // The panel is the tallest of: the ammo area plus 20 for the weight box, the stats and
            // description text, and the button minimum.
            var detailHeight = ammoAreaHeight + 20;
            if (detailHeight < textHeight)
            {
                detailHeight = textHeight;
            }
            if (detailHeight < minHeight)
            {
                detailHeight = minHeight;
            }
            var topBoxStartY = (int)(_item.LocalY + holderElement.Y) - buffer;

            var detailX = popupStartX;

            var detailStartY = topBoxStartY + topBoxHeight;

            // On bottom overflow the title bar is aligned to the item's bottom and the panel is
            // drawn directly above it; unlike the block and generic layouts, no extra 34 pixels
            // are added for the split strip.
            if (detailStartY + detailHeight > SpaceGame.SCREEN_HEIGHT)
            {
                topBoxStartY = (int)(_item.LocalY + holderElement.Y + _item.Height) - topBoxHeight + buffer;
                detailStartY = topBoxStartY - detailHeight;
            }


            DrawBoxWithBackground(spriteBatch, popupStartX, topBoxStartY, topBoxWidth, topBoxHeight);
            if (!leftSide)
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + _item.Width + holderElement.X + buffer - 1, topBoxStartY + topBoxHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + holderElement.X - buffer - (extraButtonSize + 6), topBoxStartY + topBoxHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }

            DrawStrokedString(spriteBatch, _spriteFont, _item.Name, new Vector2(popupStartX + buffer, topBoxStartY + buffer - 2), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Category, new Vector2(popupStartX + topBoxWidth - (categoryWidth + buffer), topBoxStartY + buffer - 2), Color.Cyan);

            _lastDetailBounds = new Rectangle(detailX, detailStartY, detailWidth, detailHeight);
            DrawBoxWithBackground(spriteBatch, detailX, detailStartY, detailWidth, detailHeight);
            DrawStrokedString(spriteBatch, _spriteFont, statString, new Vector2(detailX + buffer, detailStartY + (buffer)), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, desc, new Vector2(detailX + buffer, detailStartY + (int)statMeasure.Y + buffer * 2), Color.Cyan);

            if (isGun)
            {
                drawBox(spriteBatch, detailX + detailWidth - ammoBoxWidth, detailStartY, ammoBoxWidth, ammoAreaHeight);
                // The header band is a fixed 18 pixels tall and the "Ammo" and "None" text sit at
                // fixed offsets from the panel's right edge, rather than being centred from
                // measured sizes.
                if (ammoCount == 0)
                {
                    DrawSelectedBox(spriteBatch, detailX + detailWidth - ammoBoxWidth, detailStartY, ammoBoxWidth, 18);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2(detailX + detailWidth - 34, detailStartY + 2), Color.Cyan);
                    DrawStrokedString(spriteBatch, _spriteFont, "None", new Vector2(detailX + detailWidth - 32, detailStartY + 2 + 14), Color.Red);
                }
                else
                {
                    DrawSelectedBox(spriteBatch, detailX + detailWidth - ammoBoxWidth, detailStartY, ammoBoxWidth, 18);
                    DrawStrokedString(spriteBatch, _spriteFont, "Ammo", new Vector2(detailX + detailWidth - ((int)(ammoBoxWidth / 2) + 14), detailStartY + 2), Color.Cyan);
                    for (var i = 0; i < ammoCount; i++)
                    {
                        // Ammo rows start 17 pixels below the panel top, matching the header
                        // allowance in the ammo area height.
                        _ammoBounds.Add(new Rectangle(detailX + detailWidth - ammoBoxWidth, detailStartY + 17 + i * ammoBoxHeight, ammoBoxWidth, ammoBoxHeight));
                        _ammoTypes.Add(relevantAmmo[i].InventoryItemType);

                        if (item.CurAmmoType == _ammoTypes[i])
                        {
                            DrawSelectedBox(spriteBatch, detailX + detailWidth - ammoBoxWidth, detailStartY + 17 + i * ammoBoxHeight, ammoBoxWidth, ammoBoxHeight);
                        }

                        var sampleAmmoItem = relevantAmmo[i].GetItem();
                        var ammo = (Ammo)sampleAmmoItem;

                        // The count shown is the Amount of the sample item returned by GetItem for
                        // that ammo entry.
                        var amountString = "x" + ammo.Amount;
                        Vector2 amountMeasure = _spriteFont.MeasureString(amountString);
                        if (_item is Bow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2(detailX + detailWidth - amountMeasure.X - buffer, detailStartY + ammoBoxHeight * i + 32),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, detailX + detailWidth - ammoBoxWidth / 2, detailStartY + ammoBoxHeight * i + ammoBoxHeight / 2 + 15, 1);
                        }
                        if (_item is Gun)
                        {
                            // Gun rows use a literal 40-pixel step, which equals the gun's
                            // ammoBoxHeight; the sprite is centred 20 pixels in from the right
                            // edge, half the 40-pixel box width.
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2(detailX + detailWidth - amountMeasure.X - buffer, detailStartY + 40 * i + 42),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, detailX + detailWidth - 20, detailStartY + 40 * i + 17 + 15, 1);
                        }
                        if (_item is Crossbow)
                        {
                            DrawStrokedString(spriteBatch, _spriteFont, amountString, new Vector2(detailX + detailWidth - amountMeasure.X - buffer, detailStartY + ammoBoxHeight * i + 32),
                                Color.Cyan);

                            sampleAmmoItem.Draw(spriteBatch, detailX + detailWidth - ammoBoxWidth / 2, detailStartY + ammoBoxHeight * i + ammoBoxHeight / 2 + 15, 1);
                        }
                    }
                }
            }

            drawBox(spriteBatch, detailX + detailWidth - 50, detailStartY + detailHeight - 20, 50, 20);

            DrawStrokedString(spriteBatch, _spriteFont, item.Weight + " Lbs.",
                new Vector2((detailX + detailWidth - 25 - weightWidth / 2), (int)(detailStartY + detailHeight - 15) - 2),
                Color.Cyan);

            // The side column here holds Use and Trash only; held items get no Rotate or Flip
            // buttons.
            if (curWindow)
            {
                var extraPopupStartX = detailX - 34;
                var extraPopupStartY = detailStartY;
                var extraButtonHeight = 34;
                if (leftSide)
                {
                    extraPopupStartX = detailX + detailWidth;
                }
                var extraYLoc = detailStartY + buffer * 2;
                DrawBoxWithBackground(spriteBatch, extraPopupStartX, extraPopupStartY, extraButtonHeight, detailHeight);
                drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraYLoc, "Use", _useIconBounds);
                extraYLoc += _useIconBounds.Height + buffer;
                drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraYLoc, "Trash", _trashIconBounds);


                if (_item.Stackable && _item.Amount > 1)
                {
                    DrawSplitIconBox(spriteBatch, extraPopupStartX, detailStartY + detailHeight, extraButtonHeight, extraButtonHeight);
                    DrawSplitBox(spriteBatch, detailX, detailStartY + detailHeight, detailWidth, extraButtonHeight);
                }
            }
        }

        /// <summary>
        /// Draws the armor layout: defense, modification slot boxes when the armor has slots, the
        /// wrapped description, and for set pieces a right-hand box naming the set and each piece,
        /// with each piece's name shown in cyan when the player's inventory holds a match. Outside
        /// a crafting window a side column offers Use and Trash; there is no split strip.
        /// </summary>
        private void drawArmorDetails(SpriteBatch spriteBatch, UIElement holderElement, PlayerEntity playerEntity)
        {
            var curWindow = true;
            if (holderElement is CraftingWindow)
            {
                curWindow = false;
            }

            var buffer = 5;
            var minHeight = buffer * 2 + _useIconBounds.Height + buffer + _trashIconBounds.Height + buffer * 2;

            var item = (ArmorItem)_item;

            var extraButtonSize = 0;
            if (curWindow)
            {
                extraButtonSize = 32;
            }

            var popupStartX = (int)(_item.LocalX + holderElement.X + _item.Width + extraButtonSize + buffer * 2);

            var rightMargin = 30;
            var nameWidth = (int)_spriteFont.MeasureString(_item.Name).X;
            var nameHeight = (int)_spriteFont.MeasureString(_item.Name).Y;
            var categoryWidth = (int)_spriteFont.MeasureString(_item.Category).X;
            var weightWidth = (int)_spriteFont.MeasureString(_item.Weight + " Lbs.").X;
            var popupWidth = nameWidth + rightMargin + categoryWidth + buffer * 2;
            if (popupWidth < 250)
            {
                popupWidth = 250;
            }

            var popupHeight = nameHeight + buffer * 2;
            var leftSide = false;
            if (popupStartX + popupWidth > SpaceGame.SCREEN_WIDTH)
            {
                popupStartX = (int)(_item.LocalX + holderElement.X - extraButtonSize - buffer * 2 - popupWidth);
                leftSide = true;
            }

            var detailWidth = popupWidth;


            string setString = null;
            var setMeasure = new Vector2(0, 0);
            string helmetString = null;
            var helmetMeasure = new Vector2(0, 0);
            string torsoString = null;
            var torsoMeasure = new Vector2(0, 0);
            string legsString = null;
            var legsMeasure = new Vector2(0, 0);
            string glovesString = null;
            var glovesMeasure = new Vector2(0, 0);
            string bootsString = null;
            var bootsMeasure = new Vector2(0, 0);
            string armsString = null;
            var armsMeasure = new Vector2(0, 0);
            string backString = null;
            var backMeasure = new Vector2(0, 0);


            var setWidth = 0;
            var setHeight = 0;
            var setSpacing = 2;

            List<string> setWords = new List<string>();
            List<Vector2> setMeasures = new List<Vector2>();
            // Each piece name the set config provides adds its text height plus 2 to the set box,
            // and the box takes the widest name, rounded up. The box is then padded by 10 in width
            // and 9 in height: two 12-pixel names with the widest at 61.3 give 62 + 10 = 72 wide
            // and 28 + 9 = 37 tall.
            if (item.IsInSet())
            {
                setString = item.SetString;
                setMeasure = _spriteFont.MeasureString(setString);

                var sd = Config.GetArmorSetConfigData(setString);
                if (sd.HelmetString != null)
                {
                    helmetString = sd.HelmetString;
                    helmetMeasure = _spriteFont.MeasureString(helmetString);
                    setHeight += (int)(helmetMeasure.Y + setSpacing);
                    if (setWidth < helmetMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(helmetMeasure.X);
                    }
                    setWords.Add(helmetString);
                    setMeasures.Add(helmetMeasure);
                }
                if (sd.TorsoString != null)
                {
                    torsoString = sd.TorsoString;
                    torsoMeasure = _spriteFont.MeasureString(torsoString);
                    setHeight += (int)(torsoMeasure.Y + setSpacing);
                    if (setWidth < torsoMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(torsoMeasure.X);
                    }
                    setWords.Add(torsoString);
                    setMeasures.Add(torsoMeasure);
                }
                if (sd.LegsString != null)
                {
                    legsString = sd.LegsString;
                    legsMeasure = _spriteFont.MeasureString(legsString);
                    setHeight += (int)(legsMeasure.Y + setSpacing);
                    if (setWidth < legsMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(legsMeasure.X);
                    }
                    setWords.Add(legsString);
                    setMeasures.Add(legsMeasure);
                }
                if (sd.GlovesString != null)
                {
                    glovesString = sd.GlovesString;
                    glovesMeasure = _spriteFont.MeasureString(glovesString);
                    setHeight += (int)(glovesMeasure.Y + setSpacing);
                    if (setWidth < glovesMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(glovesMeasure.X);
                    }
                    setWords.Add(glovesString);
                    setMeasures.Add(glovesMeasure);
                }
                if (sd.BootsString != null)
                {
                    bootsString = sd.BootsString;
                    bootsMeasure = _spriteFont.MeasureString(bootsString);
                    setHeight += (int)(bootsMeasure.Y + setSpacing);
                    if (setWidth < bootsMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(bootsMeasure.X);
                    }
                    setWords.Add(bootsString);
                    setMeasures.Add(bootsMeasure);
                }
                if (sd.ArmsString != null)
                {
                    armsString = sd.ArmsString;
                    armsMeasure = _spriteFont.MeasureString(armsString);
                    setHeight += (int)(armsMeasure.Y + setSpacing);
                    if (setWidth < armsMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(armsMeasure.X);
                    }
                    setWords.Add(armsString);
                    setMeasures.Add(armsMeasure);
                }
                if (sd.BackString != null)
                {
                    backString = sd.BackString;
                    backMeasure = _spriteFont.MeasureString(backString);
                    setHeight += (int)(backMeasure.Y + setSpacing);
                    if (setWidth < backMeasure.X)
                    {
                        setWidth = (int)Math.Ceiling(backMeasure.X);
                    }
                    setWords.Add(backString);
                    setMeasures.Add(backMeasure);
                }
                setWidth += buffer * 2;
                setHeight += 4 + buffer;
            }


            // The description reserves at least 50 pixels on the right for the weight box, or the
            // full set box width when that is wider.
            var detailTextWidth = 50;
            if (setWidth > 0 && setWidth > detailTextWidth)
            {
                detailTextWidth = setWidth;
            }

            var desc = StringUtils.WrapText(_spriteFont, item.Description, detailWidth - detailTextWidth - buffer);
            var defenseString = "Defense:  " + item.Defense;
            var modificationsString = "Modifications:";
            var defenseHeight = (int)(_spriteFont.MeasureString(defenseString).Y + 2);
            var textHeight = defenseHeight;
            textHeight += (int)(_spriteFont.MeasureString(desc).Y + 2);


            const int slotWidth = 25;
            const int slotHeight = 25;
            const int slotSpacing = 5;
            var modificationsY = 0;
            // With slots, room is added for the "Modifications:" header and one 25-pixel row of
            // slot boxes plus 10, and the description moves down by 30. Without slots only 15
            // pixels are added.
            if (item.NumSlots > 0)
            {
                textHeight += (int)_spriteFont.MeasureString(modificationsString).Y;
                textHeight += slotHeight + buffer * 2;
                modificationsY = slotHeight + buffer;
            }
            else
            {
                const int noModsSpacing = 10;
                textHeight += noModsSpacing + buffer;
            }
            // The panel is the tallest of: the set box plus the slot offset plus 20 for the weight
            // box, the stacked text, and the Use and Trash button minimum.
            var detailTextHeight = setHeight + modificationsY + 20;
            if (detailTextHeight < textHeight)
            {
                detailTextHeight = textHeight;
            }
            if (detailTextHeight < minHeight)
            {
                detailTextHeight = minHeight;
            }

            var topBoxStartY = (int)(_item.LocalY + holderElement.Y) - buffer;

            var detailX = popupStartX;

            var detailY = topBoxStartY + popupHeight;

            // On bottom overflow the title bar moves to the item's bottom edge and the panel is
            // drawn directly above it.
            if (detailY + detailTextHeight > SpaceGame.SCREEN_HEIGHT)
            {
                topBoxStartY = (int)(_item.LocalY + holderElement.Y + _item.Height) - popupHeight + buffer;
                detailY = topBoxStartY - detailTextHeight;
            }

            var truePopupStartX = popupStartX;
            DrawBoxWithBackground(spriteBatch, truePopupStartX, topBoxStartY, popupWidth, popupHeight);
            if (!leftSide)
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + _item.Width + holderElement.X + buffer - 1, topBoxStartY + popupHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(_item.LocalX + holderElement.X - buffer - (extraButtonSize + 6), topBoxStartY + popupHeight / 2 - _connectingLineBounds.Height / 2), _connectingLineBounds, Color.White, 0, Vector2.Zero, new Vector2(extraButtonSize + 7, 1), SpriteEffects.None, 0);
            }

            DrawStrokedString(spriteBatch, _spriteFont, _item.Name, new Vector2(truePopupStartX + buffer, topBoxStartY + buffer - 2), Color.Cyan);
            DrawStrokedString(spriteBatch, _spriteFont, _item.Category, new Vector2(truePopupStartX + popupWidth - (categoryWidth + buffer), topBoxStartY + buffer - 2), Color.Cyan);

            _lastDetailBounds = new Rectangle(detailX, detailY, detailWidth, detailTextHeight);
            DrawBoxWithBackground(spriteBatch, detailX, detailY, detailWidth, detailTextHeight);

            DrawStrokedString(spriteBatch, _spriteFont, defenseString, new Vector2(detailX + buffer, detailY + buffer - 2), Color.Cyan);
            if (item.NumSlots > 0)
            {
                DrawStrokedString(spriteBatch, _spriteFont, modificationsString, new Vector2(detailX + buffer, detailY + buffer - 2 + defenseHeight),
                    Color.Cyan);
                // Slot boxes are 25x25 in a single row spaced 30 pixels apart, starting 5 in from
                // the panel's left edge, so a wide slot count can run past the panel.
                for (var i = 0; i < item.NumSlots; i++)
                {
                    drawBox(spriteBatch, detailX + buffer + i * (slotWidth + slotSpacing), detailY + buffer + defenseHeight + 12,
                        slotWidth, slotHeight);
                }
            }

            DrawStrokedString(spriteBatch, _spriteFont, desc, new Vector2(detailX + buffer, detailY + defenseHeight + modificationsY + (buffer * 2 + 2)), Color.Cyan);

            if (item.IsInSet())
            {
                // The set box is right-aligned at the panel top, with a 17-pixel selected band for
                // the set name.
                drawBox(spriteBatch, detailX + detailWidth - setWidth, detailY, setWidth, setHeight);
                DrawSelectedBox(spriteBatch, detailX + detailWidth - setWidth, detailY, setWidth, 12 + buffer);
                DrawStrokedString(spriteBatch, _spriteFont, setString, new Vector2((int)(detailX + detailWidth - (int)(setWidth / 2) - setMeasure.X / 2), detailY + 2),
                    Color.Cyan);
                var wordCount = setWords.Count();
                for (var i = 0; i < wordCount; i++)
                {
                    var mes = setMeasures[i];
                    var col = Color.White;
                    // A piece name turns cyan when the player's inventory finds a matching item
                    // for it, and stays white otherwise.
                    var fittingItems = playerEntity.GetInventory().FindMatchingItem(setWords[i]);
                    if (fittingItems != null)
                    {
                        col = Color.Cyan;
                    }
                    // Piece names are centred in the set box, and each sits 12 pixels below the
                    // previous one, starting 16 below the panel top.
                    DrawStrokedString(spriteBatch, _spriteFont, setWords[i], new Vector2((float)Math.Floor(detailX + detailWidth - (int)(setWidth / 2) - mes.X / 2), (float)Math.Floor((float)(detailY + 2)) + i * (12) + 14), col);
                }
            }

            drawBox(spriteBatch, detailX + detailWidth - 50, detailY + detailTextHeight - 20, 50, 20);
            DrawStrokedString(spriteBatch, _spriteFont, item.Weight + " Lbs.",
                new Vector2((detailX + detailWidth - 25 - weightWidth / 2), (int)(detailY + detailTextHeight - 15) - 2),
                Color.Cyan);

            if (curWindow)
            {
                var extraPopupStartX = detailX - 34;
                var extraPopupStartY = detailY;
                var extraButtonHeight = 34;
                if (leftSide)
                {
                    extraPopupStartX = detailX + detailWidth;
                }
                var extraYLoc = detailY + buffer * 2;

                DrawBoxWithBackground(spriteBatch, extraPopupStartX, extraPopupStartY, extraButtonHeight, detailTextHeight);
                drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraYLoc, "Use", _useIconBounds);
                extraYLoc += _useIconBounds.Height + buffer;
                drawButton(spriteBatch, extraPopupStartX + extraButtonHeight / 2, extraYLoc, "Trash", _trashIconBounds);
            }
        }

        /// <summary>
        /// Draws an unfilled nine-slice frame: the corners at native size, and the edge strips
        /// stretched through the scale argument to fill the gaps. A 100-pixel-wide box with 4-pixel
        /// corners stretches each horizontal edge by 92.
        /// </summary>
        private void drawBox(SpriteBatch spriteBatch, int x, int y, int width, int height)
        {
            spriteBatch.Draw(_texture, new Vector2(x, y), _topLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _topRightCornerBounds.Width, y), _topRightCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x, y + height - _bottomLeftCornerBounds.Height), _bottomLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _bottomRightCornerBounds.Width, y + height - _bottomRightCornerBounds.Height), _bottomRightCornerBounds, Color.White);


            spriteBatch.Draw(_texture, new Vector2(x + _topLeftCornerBounds.Width, y), _topHorizBounds,
                Color.White, 0, Vector2.Zero, new Vector2(width - _topLeftCornerBounds.Width - _topRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + _topLeftCornerBounds.Width, y + height - _bottomHorizBounds.Height), _bottomHorizBounds, Color.White, 0, Vector2.Zero, new Vector2(width - _topLeftCornerBounds.Width - _topRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);

            spriteBatch.Draw(_texture, new Vector2(x, y + _topLeftCornerBounds.Height), _leftVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _topLeftCornerBounds.Height - _bottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + width - _rightVertBounds.Width, y + _topLeftCornerBounds.Height), _rightVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _topLeftCornerBounds.Height - _bottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
        }

        /// <summary>
        /// Same nine-slice frame built from the selected pieces; layouts draw it over a plain frame
        /// or panel area to mark the title band of a column or the chosen ammo row.
        /// </summary>
        private void DrawSelectedBox(SpriteBatch spriteBatch, int x, int y, int width, int height)
        {
            spriteBatch.Draw(_texture, new Vector2(x, y), _selectedTopLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _selectedTopRightCornerBounds.Width, y), _selectedTopRightCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x, y + height - _selectedBottomLeftCornerBounds.Height), _selectedBottomLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _selectedBottomRightCornerBounds.Width, y + height - _selectedBottomRightCornerBounds.Height), _selectedBottomRightCornerBounds, Color.White);


            spriteBatch.Draw(_texture, new Vector2(x + _selectedTopLeftCornerBounds.Width, y), _selectedTopHorizBounds, Color.White, 0, Vector2.Zero, new Vector2(width - _selectedTopLeftCornerBounds.Width - _selectedTopRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + _selectedTopLeftCornerBounds.Width, y + height - _selectedBottomHorizBounds.Height), _selectedBottomHorizBounds, Color.White, 0, Vector2.Zero, new Vector2(width - _selectedTopLeftCornerBounds.Width - _selectedTopRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);

            spriteBatch.Draw(_texture, new Vector2(x, y + _selectedTopLeftCornerBounds.Height), _selectedLeftVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _selectedTopLeftCornerBounds.Height - _selectedBottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + width - _selectedRightVertBounds.Width, y + _selectedTopLeftCornerBounds.Height), _selectedRightVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _selectedTopLeftCornerBounds.Height - _selectedBottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the scaled interior fill first and the frame after it, so that under the default
        /// sort mode, which draws in call order, the frame edges cover the fill's borders.
        /// </summary>
        private void DrawBoxWithBackground(SpriteBatch spriteBatch, int x, int y, int width, int height)
        {
            //backgroundSquare
            spriteBatch.Draw(_texture, new Vector2(x + _backgroundTopLeftCornerBounds.Width, y + _backgroundTopLeftCornerBounds.Height), _backgroundSquareBounds,
                Color.White, 0, Vector2.Zero, new Vector2(width - _backgroundTopLeftCornerBounds.Width - _backgroundTopRightCornerBounds.Width, height - _backgroundTopLeftCornerBounds.Height - _backgroundBottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);


            spriteBatch.Draw(_texture, new Vector2(x, y), _backgroundTopLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _backgroundTopRightCornerBounds.Width, y), _backgroundTopRightCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x, y + height - _backgroundBottomLeftCornerBounds.Height), _backgroundBottomLeftCornerBounds, Color.White);
            spriteBatch.Draw(_texture, new Vector2(x + width - _backgroundBottomRightCornerBounds.Width, y + height - _backgroundBottomRightCornerBounds.Height), _backgroundBottomRightCornerBounds, Color.White);


            spriteBatch.Draw(_texture, new Vector2(x + _backgroundTopLeftCornerBounds.Width, y), _backgroundTopHorizBounds,
                Color.White, 0, Vector2.Zero, new Vector2(width - _backgroundTopLeftCornerBounds.Width - _backgroundTopRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + _backgroundTopLeftCornerBounds.Width, y + height - _backgroundBottomHorizBounds.Height), _backgroundBottomHorizBounds, Color.White, 0, Vector2.Zero, new Vector2(width - _backgroundTopLeftCornerBounds.Width - _backgroundTopRightCornerBounds.Width, 1),
                SpriteEffects.None, 0);

            spriteBatch.Draw(_texture, new Vector2(x, y + _backgroundTopLeftCornerBounds.Height), _backgroundLeftVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _backgroundTopLeftCornerBounds.Height - _backgroundBottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Vector2(x + width - _backgroundRightVertBounds.Width, y + _backgroundTopLeftCornerBounds.Height), _backgroundRightVertBounds, Color.White, 0, Vector2.Zero, new Vector2(1, height - _backgroundTopLeftCornerBounds.Height - _backgroundBottomLeftCornerBounds.Height),
                SpriteEffects.None, 0);
        }

        /// <summary>
        /// Fakes an outline by drawing the text in black one pixel left, right, above and below,
        /// then drawing it in the requested color on top; each call costs five DrawString calls.
        /// </summary>
        private void DrawStrokedString(SpriteBatch spriteBatch, SpriteFont spriteFont, string message, Vector2 position, Color color)
        {

            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X - 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X + 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y - 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y + 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, position, color);
        }
    }
}
