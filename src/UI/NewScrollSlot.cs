/*
 * A HUD slot that groups inventory items into SlotItem stacks for one category, tracks which item
 * is selected, and draws the slot with a slide and glow animation. Each frame Update moves the
 * glow alpha and the slide offset toward their selected or unselected targets, and Draw then
 * renders the holder, box, glow, label and selected item from those values. AddItem fills the
 * stacks, ScrollUp and ScrollDown cycle the selection with wraparound, and DetermineSelected
 * reconciles the selection with the player's inventory. Selecting a held item equips it on the
 * PlayerEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Items;
using SpaceGame.Containers;

namespace SpaceGame.UI
{
    class NewScrollSlot
    {
        /// <summary>
        /// One entry per stack; a new item merges into the first stackable entry with the same
        /// name, otherwise it gets its own entry.
        /// </summary>
        List<SlotItem> _slotItems = new List<SlotItem>();

        Vector2 _position;
        Vector2 boxPosition = new Vector2();
        Vector2 glowPosition = new Vector2();
        Vector2 labelPosition = new Vector2();

        /// <summary>
        /// Slide offset in pixels: it eases to 0 while this slot is selected and to 6 while it is
        /// not.
        /// </summary>
        float _expandedAmount;

        Rectangle _slotHolderBounds;
        Rectangle _slotBoxSelectedBounds;
        Rectangle _slotBoxUnSelectedBounds;
        Rectangle _selectedGlowBounds;

        /// <summary>
        /// The original source Y and height are kept so that each frame the holder bounds can be
        /// rebuilt from the offset without accumulating drift.
        /// </summary>
        int _startingSpriteBoundsY;
        int _startingSpriteBoundsHeight;

        string _label;
        string _category;
        Vector2 _labelBounds;
        /// <summary>
        /// Offset from the box's top-left corner to the point the label is centered on.
        /// </summary>
        Vector2 centerLabelFromBoxOffset = new Vector2(41,42);
        Vector2 itemDrawPosition = new Vector2();

        SpriteFont _font;

        InventoryItem _selectedItem;

        /// <summary>
        /// Glow opacity, kept in the range 0 to 1.
        /// </summary>
        float _selectedGlowAlpha;

        public NewScrollSlot(Rectangle slotHolderBounds, Rectangle slotBoxSelectedBounds,
            Rectangle slotBoxUnSelectedBounds, Rectangle selectedGlowBounds, string category,  string label, SpriteFont font)
        {
            _slotHolderBounds = slotHolderBounds;
            _startingSpriteBoundsY = slotHolderBounds.Y;
            _startingSpriteBoundsHeight = slotHolderBounds.Height;
            _slotBoxSelectedBounds = slotBoxSelectedBounds;
            _slotBoxUnSelectedBounds = slotBoxUnSelectedBounds;
            _selectedGlowBounds = selectedGlowBounds;
            _label = label;
            _category = category;
            _font = font;
            // The label is measured once here, and Draw reuses the size for centering.
            _labelBounds = _font.MeasureString(_label);

        }
        /// <summary>
        /// Glow fades at 6 units per second (0 to 1 in about 1/6 s) and the offset moves at 30 px
        /// per second (0 to 6 in 0.2 s); at a 16 ms frame that is 0.096 alpha and 0.48 px per step.
        /// </summary>
        public void Update(GameTime gameTime, NewScrollSlot selectedSlot)
        {
            if (this == selectedSlot)
            {
                if (_selectedGlowAlpha < 1f)
                {
                    _selectedGlowAlpha += (float) (gameTime.ElapsedGameTime.TotalMilliseconds/1000*6);
                }
                if (_selectedGlowAlpha > 1f)
                {
                    _selectedGlowAlpha = 1f;
                }
                if (ExpandedAmount > 0)
                {
                    float newExpandedAmount = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * 30);
                    ExpandedAmount -= newExpandedAmount;
                    if (ExpandedAmount <=0)
                    {
                        ExpandedAmount = 0;
                    }

                    // Moving the source Y down and shrinking the height by the same truncated
                    // amount draws only the lower part of the holder sprite, so an offset of 5.9
                    // crops 5 px.
                    _slotHolderBounds.Y = _startingSpriteBoundsY + (int)ExpandedAmount;
                    _slotHolderBounds.Height = _startingSpriteBoundsHeight - (int)ExpandedAmount;
                }
            }
            else
            {
                if (_selectedGlowAlpha > 0f)
                {
                    _selectedGlowAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * 6);
                }
                if (_selectedGlowAlpha < 0f)
                {
                    _selectedGlowAlpha = 0f;
                }

                // Unselected slots slide back toward the 6 px offset, and the bounds are rebuilt
                // the same way.
                if (ExpandedAmount < 6)
                {
                    float newExpandedAmount = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * 30);
                    ExpandedAmount += newExpandedAmount;
                    if (ExpandedAmount >= 6)
                    {
                        ExpandedAmount = 6;
                    }

                    _slotHolderBounds.Y = _startingSpriteBoundsY + (int)ExpandedAmount;
                    _slotHolderBounds.Height = _startingSpriteBoundsHeight - (int) ExpandedAmount;
                }
            }

            

        }
        /// <summary>
        /// Draws the holder sprite, then the item or box layers in an order that depends on whether
        /// this slot is the HUD's selected slot, and finally the label.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture, NewScrollSlot selectedSlot)
        {
            spriteBatch.Draw(texture, Position, _slotHolderBounds, Color.White);

            // The item is centered horizontally on the holder and sits 35 px down, raised by the
            // offset so it moves with the box.
            itemDrawPosition.X = (int) (X + (_slotHolderBounds.Width/2));
            itemDrawPosition.Y = (int) (Y + 35 - (int)ExpandedAmount);

            boxPosition.X = Position.X + 5;
            // The box sits 5 px right and 11 px down from the slot, raised by the offset.
            boxPosition.Y = Position.Y - (int)ExpandedAmount + 11;

            

            //Draw any selected item
            if (this != NewHUD.SelectedSlot)
            {
                // When this slot is not the HUD's selected slot, the item is drawn before the box
                // and label so they layer over it; this call also passes an extra 1f argument.
                if (_selectedItem != null)
                {
                    float scale = 1f;
                    // Items are scaled down to fit 42 px: for example width 84 gives 0.5. When
                    // both sides exceed 42 the height test runs last, so 84x63 uses 42/63, about
                    // 0.667.
                    if (_selectedItem.Width > 42)
                    {
                        scale = 42f/_selectedItem.Width;
                    }
                    if (_selectedItem.Height > 42)
                    {
                        scale = 42f/_selectedItem.Height;

                    }
                    _selectedItem.Draw(spriteBatch,itemDrawPosition.X,itemDrawPosition.Y, scale, 1f);
                }

            }
            



            // The selected and unselected states use different box sprites from the same texture.
            if (this == selectedSlot)
            {
                spriteBatch.Draw(texture, boxPosition, _slotBoxSelectedBounds, Color.White);
            }
            else
            {
                spriteBatch.Draw(texture, boxPosition, _slotBoxUnSelectedBounds, Color.White);   
            }

            // Multiplying white by alpha fades the glow in and out; it is skipped entirely once
            // fully faded.
            if (_selectedGlowAlpha > 0f)
            {
                //Glow
                glowPosition.X = boxPosition.X + 1f;
                glowPosition.Y = boxPosition.Y + 1f;
                // The glow is inset 1 px from the box.
                spriteBatch.Draw(texture, glowPosition, _selectedGlowBounds, Color.White*_selectedGlowAlpha);
            }



            // Centers the label on box + (41, 42): a 30x12 label lands at box.X + 26 and box.Y +
            // 36, truncated to whole pixels.
            labelPosition.X = (int)(boxPosition.X + centerLabelFromBoxOffset.X - (_labelBounds.X / 2));
            labelPosition.Y = (int)(boxPosition.Y + centerLabelFromBoxOffset.Y  - (_labelBounds.Y / 2));
            spriteBatch.DrawString(_font, _label, labelPosition, Color.Cyan);

            //Draw any selected item
            if (this == NewHUD.SelectedSlot)
            {
                // For the HUD's selected slot the item is drawn last so it sits above the box and
                // label.
                if (_selectedItem != null)
                {
                    float scale = 1f;
                    if (_selectedItem.Width > 42)
                    {
                        scale = 42f / _selectedItem.Width;
                    }
                    if (_selectedItem.Height > 42)
                    {
                        scale = 42f / _selectedItem.Height;
                    }
                    _selectedItem.Draw(spriteBatch, itemDrawPosition.X, itemDrawPosition.Y, scale);
                }

            }

        }

        /// <summary>
        /// Sets the instance-bound SelectedItem value to a valid item found in the list of SlotItems.
        /// Makes sure that if an item is added while it is not active, any held items added are not activated
        /// </summary>
        /// <param name="playerEntity"></param>
        public void DetermineSelected(PlayerEntity playerEntity)
        {
            // If the currently selected item is null and the slot has items in it, make it it's first item
            if (_selectedItem == null && _slotItems.Count() >= 1)
            {
                _selectedItem = _slotItems[0].CurrentItem;
            }

            // If the currently selected item is not null and is not an item found in the player's inventory
            if (_selectedItem != null)
            {
                // Reached when the inventory has no match for the selected item.
                if (playerEntity.GetInventory().FindMatchingItem(_selectedItem) == null)
                {

                    // Get some index for it
                    // This should work because _selectedItem has a valid reference and is in a bucket
                    var indexOfSlotItemInQuestion = GetItemIndex(_selectedItem);
                    // If for some reason it is not in a bucket
                    if (indexOfSlotItemInQuestion == -1)
                    {
                        // Set it to the first item in the bucket if the bucket has items else set selectedItem to null
                        if (_slotItems.Count() > 0)
                        {
                            // Falls back to the first stack and equips it only if this slot is the
                            // one the HUD has active.
                            _selectedItem = _slotItems[0].CurrentItem;
                            if (this == NewHUD.SelectedSlot)
                            {
                                ActivateSelectedItem(playerEntity);
                            }
                        }
                        else
                        {
                            _selectedItem = null;
                        }
                    }
                    else
                    {
                        // The item's stack still exists; its CurrentItem becomes the selection
                        // while the quantity is at least 1.
                        SlotItem thisSlot = _slotItems[indexOfSlotItemInQuestion];
                        if (thisSlot.Quantity >= 1)
                        {
                            _selectedItem = thisSlot.CurrentItem;
                            if (this == NewHUD.SelectedSlot &&
                                _selectedItem is Entities.HeldItems.HeldItem)
                            {
                                Entities.HeldItems.HeldItem heldItem = (Entities.HeldItems.HeldItem)_selectedItem;
                                // Equips only when the item differs from the one already held, so
                                // an unchanged selection is not re-equipped.
                                if (heldItem != playerEntity.HeldItem)
                                {
                                    playerEntity.EquipHeldItem(heldItem, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The match tests the existing entry's Stackable flag and name, so insertion order of
        /// first arrival sets the scroll order.
        /// </summary>
        public void AddItem(InventoryItem item)
        {
            foreach (SlotItem slotItem in _slotItems)
            {
                if (slotItem.Stackable && slotItem.Name == item.Name)
                {
                    slotItem.AddItem(item);
                    return;
                }
            }

            SlotItem newSlotItem = new SlotItem(item);
            _slotItems.Add(newSlotItem);
        }

        /// <summary>
        /// Iterates through the slot items to change the currently selected item
        /// </summary>
        /// <param name="playerEntity"></param>
        public void ScrollUp(PlayerEntity playerEntity)
        {
            int items = _slotItems.Count();
            if (items > 0)
            {
                // With nothing selected the index is -1, so newIndex becomes -2 and wraps to the
                // last stack; with 3 stacks, index 0 becomes 2.
                int index = GetItemIndex(_selectedItem);

                int newIndex = index - 1;

                if (newIndex < 0)
                {
                    newIndex = items-1;
                }
                _selectedItem = _slotItems[newIndex].CurrentItem;

                ActivateSelectedItem(playerEntity);
            }
        }

        /// <summary>
        /// /// Iterates through the slot items to change the currently selected item
        /// </summary>
        /// <param name="playerEntity"></param>
        public void ScrollDown(PlayerEntity playerEntity)
        {
            int items = _slotItems.Count();
            if (items > 0)
            {
                int index = GetItemIndex(_selectedItem);

                // With nothing selected, -1 + 1 selects the first stack; with 3 stacks, index 2
                // wraps to 0.
                int newIndex = index + 1;

                if (newIndex >= items)
                {
                    newIndex = 0;
                }

                _selectedItem = _slotItems[newIndex].CurrentItem;

                ActivateSelectedItem(playerEntity);
            }
        }
        /// <summary>
        /// Call when this slot is activated (when scrolled to/selected).
        /// handles equipping a held item.
        /// </summary>
        /// <param name="playerEntity"></param>
        public void ActivateSelectedItem(PlayerEntity playerEntity)
        {


            if (_selectedItem != null)
            {
                // Only held items affect the player; other kinds just change the selection.
                if (_selectedItem is Entities.HeldItems.HeldItem)
                {
                    Entities.HeldItems.HeldItem heldItem = (Entities.HeldItems.HeldItem)_selectedItem;
                    playerEntity.EquipHeldItem(heldItem, true);
                }
            }
        }

        /// <summary>
        /// Call when this slot is Deactivated (when not currently selected).
        /// handles unequipping a held item.
        /// </summary>
        /// <param name="playerEntity"></param>
        public void DeActivateSelectedItem(PlayerEntity playerEntity)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is Entities.HeldItems.HeldItem)
                {
                    // Passing null unequips whatever the player is holding.
                    playerEntity.EquipHeldItem(null, true);
                }
            }
        }

        /// <summary>
        /// Finds the index of the SlotItem containing the InventoryItem in question. Returns -1 if not found
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private int GetItemIndex(InventoryItem item)
        {
            if (item == null)
            {
                return -1;
            }
            
            int slotItemsCount = _slotItems.Count;
            for (int i = 0; i < slotItemsCount; i++)
            {
                // Stackable items match by name because a stack groups same-named items, while
                // non-stackable items must be in that entry's Contents.
                if (item.Stackable)
                {
                    if (_slotItems[i].Name == item.Name)
                    {
                        return i;
                    }
                }
                else
                {
                    if (_slotItems[i].Contents.Contains(item))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public bool IsAtPoint(float screenX, float screenY)
        {
            // Strict comparisons treat points on the edges as outside, and the height used is the
            // current one, which shrinks as the slot slides.
            if (screenX > Position.X && screenX <Position.X + _slotHolderBounds.Width)
            {
                if (screenY > Position.Y && screenY < Position.Y + _slotHolderBounds.Height)
                {
                    return true;
                }
            }
            return false;
        }

        #region public properties
        public float ExpandedAmount
        {
            get { return _expandedAmount; }
            set { _expandedAmount = value; }
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public float X
        {
            get { return _position.X; }
            set { _position.X = value; }
        }

        public float Y
        {
            get { return _position.Y; }
            set { _position.Y = value; }
        }

        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public List<SlotItem> Contents
        {
            get { return _slotItems; }
            set { _slotItems = value; }
        }

        public InventoryItem SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }

        public int Width
        {
            get { return _slotHolderBounds.Width; }
        }

        /// <summary>
        /// Returns the unslid height, so layout using it does not change as the slot animates.
        /// </summary>
        public int Height
        {
            get { return _startingSpriteBoundsHeight; }
        }
        #endregion


        /// <summary>
        /// Returns the total held in the stack that contains the selected item.
        /// </summary>
        public int GetTotalQuantity()
        {

            return _slotItems[GetItemIndex(SelectedItem)].GetTotalQuantity();
        }
    }
}
