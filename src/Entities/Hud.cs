/*
 * Keeps the game's on-screen windows in one ordered list and draws, hit-tests, updates and closes
 * them, along with item detail popups and a chat and debug overlay. The list order is also the
 * stacking order: Draw paints from first to last, the hit tests scan from last to first, and
 * MoveUIElementToTop or re-adding a temporary element moves it to the end so it is drawn last and
 * found first. SetPlayer must run before Update, because Update reads the player without a null
 * check; Draw returns early until a player is set. Each frame, Update runs the cursor blink timers
 * and updates the elements while a menu is open. Draw paints the windows, then the grabbed item,
 * then the detail popups, so the popups sit above everything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Containers;
using SpaceGame.UI;
using SpaceGame.Utils;
using SpaceGame.Crafting;
using SpaceGame.Entities.Items.Materials;

namespace SpaceGame.Entities
{
    class Hud
    {
        private static string _compiledTexturePath = "SpriteSheets/UISpriteSheet_new";
        private static string _textureMapPath = "SpriteSheets/UISpriteSheetMap_new";


        /// <summary>
        /// Sheet that supplies the one-pixel source rectangle used to fill the translucent chat and
        /// debug boxes.
        /// </summary>
        Texture2D _tileSheet;
        /// <summary>
        /// Static, so every Hud shares one font; the constructor sets it from ContentHandler, and
        /// DrawChat uses it to wrap and measure chat text.
        /// </summary>
        public static SpriteFont _spriteFont2;
        PlayerEntity _playerEntity;
        /// <summary>
        /// All managed elements in stacking order, with the last entry on top; AddUIElement keeps
        /// entries unique.
        /// </summary>
        public List<UIElement> _UIElements = new List<UIElement>();
        /// <summary>
        /// Subset of _UIElements that RemoveElement deletes outright instead of hiding, and that
        /// Update may close by distance.
        /// </summary>
        public List<UIElement> _tempUIElements = new List<UIElement>();
        /// <summary>
        /// A 1x1 source rectangle on the tile sheet; the chat and debug boxes scale it to their
        /// full width and height and tint it.
        /// </summary>
        Rectangle _whiteBoxBounds = new Rectangle(194, 4, 1, 1);

        public oldCraftingWindow _oldCraftingWindow;
        public EquipWindow _equipWindow;
        public GumpMEG _gumpMEG;
        public CraftingWindow _craftingWindow;
        public BuildWindow _buildWindow;
        /// <summary>
        /// Backs the GrabbedItem property; Draw takes the grabbed item from GameInput, not from
        /// this field.
        /// </summary>
        InventoryItem _grabbedItem;
        /// <summary>
        /// Set through HoveringOverItem and read only by Draw, which shows it in the primary popup,
        /// or in the secondary popup next to a clicked item.
        /// </summary>
        InventoryItem _hoveringOverItem;


        string _currentChatLine = "";
        bool _takingChatInput = false;
        string _chatLog = "";
        /// <summary>
        /// Static switch that stops DrawChat from drawing anything, whatever the chat input state.
        /// </summary>
        public static bool _hideChat = false;
        public ItemDetailPopup _scrollSlotItemDetailPopup;
        ItemDetailPopup _itemDetailPopup;
        ItemDetailPopup _secondaryItemDetailPopup;

        /// <summary>
        /// Cursor blink timers in milliseconds: the cursor shows while the visible time is above
        /// zero, and each timer reloads the other when it runs out; the *Val fields hold the reload
        /// amounts.
        /// </summary>
        int _lineThingVisibleTime = 200, _lineThingVisibleTimeVal = 200;
        int _lineDelayTime, _lineDelayTimeVal = 200;

        /// <summary>
        /// Pixel margins between the chat text and the bottom, left and right edges of the screen.
        /// </summary>
        int bottomBuffer = 10;
        int leftBuffer = 10;
        int rightBuffer = 10;

        /// <summary>
        /// Builds the four fixed windows hidden and registers them in this order: crafting, build,
        /// equip, gem/lens. SetPlayer adds the inventory after them, so it starts on top.
        /// </summary>
        public Hud()
        {
            _spriteFont2 = ContentHandler._spriteFont;
            _tileSheet = ContentHandler.GetTexture("tilesheet");

            // Places a 432x314 window 20 px from the right and bottom edges; on a 1280x720 screen
            // that is (1280-432-20, 720-314-20) = (828, 386).
            _craftingWindow = new CraftingWindow((SpaceGame.SCREEN_WIDTH - 432 - 20), (SpaceGame.SCREEN_HEIGHT - 314 - 20)); //432, 314
            AddUIElement(_craftingWindow);
            _craftingWindow.Hidden = true;

            _buildWindow = new BuildWindow((SpaceGame.SCREEN_WIDTH - 432 - 20), (SpaceGame.SCREEN_HEIGHT - 314 - 20)); //432, 314
            AddUIElement(_buildWindow);
            _buildWindow.Hidden = true;

            _equipWindow = new EquipWindow(20, 90);
            AddUIElement(_equipWindow);
            _equipWindow.Hidden = true;

            _gumpMEG = new GumpMEG(20, 90);
            AddUIElement(_gumpMEG);
            _gumpMEG.Hidden = true;

            // Popups start with no item; Draw fills in their Item each frame, based on hover and
            // click state.
            _itemDetailPopup = new ItemDetailPopup(null);
            _secondaryItemDetailPopup = new ItemDetailPopup(null);

            _scrollSlotItemDetailPopup = new ItemDetailPopup(null);
        }

        /// <summary>
        /// Returns the primary popup only when it holds an item, has been clicked to stay open, and
        /// contains the point; in every other case it returns null.
        /// </summary>
        public ItemDetailPopup GetItemDetailAtPoint(float mouseX, float mouseY, Hud hud, Map map)
        {
            if (_itemDetailPopup != null && _itemDetailPopup.Item != null && _itemDetailPopup.Clicked && _itemDetailPopup.IsAtPoint(mouseX, mouseY))
            {
                return _itemDetailPopup;
            }
            return null;
        }

        /// <summary>
        /// Fills the crafting window from Config's recipe list and then collapses all categories,
        /// so the window opens with every category closed. After that it adds each blueprint to the
        /// build window.
        /// </summary>
        public void LoadContent()
        {
            List<Recipe> recipes = Config.GetRecipes();
            foreach(Recipe recipe in recipes)
            {
                _craftingWindow.AddRecipe(recipe);
            }

            _craftingWindow.CollapseAllCategories();


            //BUILD RECIPES HERE
            {
                List<Blueprint> blueprints = Config.GetBlueprints();
                foreach (Blueprint blueprint in blueprints)
                {
                    _buildWindow.AddBlueprint(blueprint);
                }
            }

        }

        public ItemDetailPopup ItemDetailPopup
        {
            get
            {
                return _itemDetailPopup;
            }
            set
            {
                _itemDetailPopup = value;
            }
        }

        /// <summary>
        /// Expects SetPlayer to have run first, because _playerEntity is read at once; the
        /// playerEntity argument is not read.
        /// </summary>
        public void Update(GameTime gameTime, PlayerEntity playerEntity)
        {
            float entityGlobalX = _playerEntity.X + _playerEntity._animationOffsetX;
            float entityGlobalY = _playerEntity.Y + _playerEntity._animationOffsetY;

            // Cursor blink: with 16 ms frames, the 200 ms visible time drops below zero after 13
            // frames, is clamped to 0, and starts the 200 ms hidden delay. That delay is also
            // reduced in the same frame (to 184), because the second check runs right after.
            if (_takingChatInput)
            {
                if (_lineThingVisibleTime > 0)
                {
                    _lineThingVisibleTime -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_lineThingVisibleTime <= 0)
                    {
                        _lineThingVisibleTime = 0;
                        _lineDelayTime = _lineDelayTimeVal;
                    }
                }

                if (_lineDelayTime > 0)
                {
                    _lineDelayTime -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_lineDelayTime <= 0)
                    {
                        _lineDelayTime = 0;
                        _lineThingVisibleTime = _lineThingVisibleTimeVal;
                    }
                }
            }

            // Walks the list from the end so that removing the current dead element does not shift
            // the indexes still to be visited.
            if (_playerEntity.IsMenuOpen)
            {
                int elementCount = _UIElements.Count();
                for (int i = elementCount - 1; i >= 0; i--)
                {
                    UIElement element = _UIElements[i];
                    element.Update(gameTime, this);

                    if (element.IsDead)
                    {
                        RemoveTempUIElement(element);
                    }

                    // Temporary containers tied to an item lying in the world close on their own
                    // once the player walks away from that item.
                    if (IsTempUIElement(element) && element is Container)
                    {
                        Container ourContainer = (Container)element;
                        InventoryItem item = ourContainer.GetPhysicalItem();
                        if (item != null && item.IsInWorld)
                        {
                            float distToItem = GeomUtils.distance(entityGlobalX, entityGlobalY, item.CurGlobalCenter.X, item.CurGlobalCenter.Y);
                            // Distances within GrabRange of the full world width are reduced by
                            // that width, so an item near the opposite edge counts as close. For
                            // example, width 10000, range 100 and distance 9950 gives -50, which
                            // always passes the range check below.
                            if (distToItem > _playerEntity.Map.GetWorldBounds().Width - _playerEntity.GrabRange)
                            {
                                distToItem -= _playerEntity.Map.GetWorldBounds().Width;
                            }
                            // The item's larger side sets the extra reach; for a 40x20 item with
                            // GrabRange 100, the container closes beyond 100 + 40/2 = 120.
                            float itemDiameter;
                            if (item.Width > item.Height)
                            {
                                itemDiameter = (float)item.Width;
                            }
                            else
                            {
                                itemDiameter = (float)item.Height;
                            }

                            if (distToItem > _playerEntity.GrabRange + itemDiameter / 2)
                            {
                                ourContainer.Close(this);
                            }
                        }
                    }
                }
            }
            else
            {
                // When no menu is open, pinned popups are released, so they do not reappear as
                // clicked when a menu opens again.
                _itemDetailPopup.Clicked = false;
                _secondaryItemDetailPopup.Clicked = false;
            }


            // The primary popup is updated every frame, whether or not a menu is open.
            _itemDetailPopup.Update(gameTime);
        }

        public bool TakingChatInput
        {
            get
            {
                return _takingChatInput;
            }
            set
            {
                _takingChatInput = value;
            }
        }

        public string CurrentChatLine
        {
            get
            {
                return _currentChatLine;
            }
            set
            {
                _currentChatLine = value;
            }
        }

        public string ChatLog
        {
            get
            {
                return _chatLog;
            }
            set
            {
                _chatLog = value;
            }
        }

        /// <summary>
        /// Clears either popup whose item has the given ItemID, and also releases its pinned state,
        /// so a popup does not keep showing an item that has been removed.
        /// </summary>
        public void CloseDetailsIfItemIdSelected(int itemId)
        {
            if (_itemDetailPopup.Item != null && _itemDetailPopup.Item.ItemID == itemId)
            {
                _itemDetailPopup.Item = null;
                _itemDetailPopup.Clicked = false;
            }
            if (_secondaryItemDetailPopup.Item != null && _secondaryItemDetailPopup.Item.ItemID == itemId)
            {
                _secondaryItemDetailPopup.Item = null;
                _secondaryItemDetailPopup.Clicked = false;
            }
        }

        /// <summary>
        /// After every key press the cursor shows for 500 ms without blinking; once that runs out,
        /// the normal 200 ms delay and visible cycle resumes in Update.
        /// </summary>
        public void TypedKey(Keys key)
        {
            _lineThingVisibleTime = 500; // so we can see the '|' representing the cursor
            _lineDelayTime = 0;
        }

        /// <summary>
        /// spriteBatch must not be inside a Begin/End pair when this is called, because the grabbed
        /// item and chat sections call Begin and End themselves.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (_playerEntity == null)
            {
                return;
            }

            if (_playerEntity.IsMenuOpen)
            {
                InventoryItem grabbedItem = GameInput.GetGrabbedItem();

                // Drawing in list order means later elements cover earlier ones, which matches the
                // last-to-first order used by the hit tests.
                foreach (UIElement element in _UIElements)
                {
                    if (!element.Hidden)
                    {
                        element.Draw(spriteBatch, grabbedItem);
                    }
                }

                // An item held on the cursor (not in the world) is drawn at half opacity when the
                // drop would fail: the mouse is out of grab range, or the item, unless it attaches
                // to a wall, does not fit at its position.
                if (grabbedItem != null && !grabbedItem.IsInWorld)
                {
                    float mouseValidity = 1.0f;
                    // Adds the game field's screen offset to the mouse position so it can be
                    // compared with the player's global center.
                    Vector2 mouseGlobalPos = new Vector2(GameInput._currentMouseState.X + _playerEntity._map._screenGameFieldPosition.X, GameInput._currentMouseState.Y + _playerEntity._map._screenGameFieldPosition.Y);
                    float distFromEntityToMouse = GeomUtils.distance(mouseGlobalPos.X, mouseGlobalPos.Y, _playerEntity.CurGlobalCenter.X, _playerEntity.CurGlobalCenter.Y);
                    if (distFromEntityToMouse > _playerEntity.GrabRange)
                    {
                        mouseValidity = 0.5f;
                    }
                    else
                    {
                        // The item's position is its local offset inside the grabbed-item
                        // container, plus that container's position and the field offset.
                        Vector2 itemGlobalPos = new Vector2(grabbedItem.LocalX + GameInput.GetGrabbedItemContainer().X + _playerEntity._map._screenGameFieldPosition.X, grabbedItem.LocalY + GameInput.GetGrabbedItemContainer().Y + _playerEntity._map._screenGameFieldPosition.Y);

                        //walls must be placed away from other items
                        bool isWall = false;
                        if (grabbedItem is Placeable)
                        {
                            Placeable asPlaceable = (Placeable)grabbedItem;
                            if (asPlaceable.AttachedDirection != AttachDirection.NULL)
                            {
                                isWall = true;
                            }
                        }

                        if (!isWall && !_playerEntity._map.CanEntityFitPrecise(grabbedItem, itemGlobalPos))
                        {
                            mouseValidity = 0.5f;
                        }
                    }
                    spriteBatch.Begin();
                    GameInput.GetGrabbedItem().Draw(spriteBatch, GameInput.GetGrabbedItemContainer(), Color.White * mouseValidity);
                    spriteBatch.End();
                }

                //hack to coerce detail popup on top 
                {
                    //primary item
                    {
                        // Popups are drawn after all windows and the grabbed item, so they stay on
                        // top; each one is given an element that is passed to its Draw together
                        // with the player.
                        UIElement itemContainer = null;

                        if (_itemDetailPopup.Clicked)
                        {
                            // Items with no container are taken as equipped: gems and lenses go
                            // with the gem/lens window, and everything else goes with the equip
                            // window.
                            if (_itemDetailPopup.Item.getContainer() == null)
                            {
                                if (_itemDetailPopup.Item is SignsOfLife.Entities.Items.Materials.Minerals.Gems.Gem || _itemDetailPopup.Item is Lens)
                                {
                                    itemContainer = _gumpMEG;
                                }
                                else
                                {
                                    itemContainer = _equipWindow;
                                }
                            }
                            else
                            {
                                itemContainer = _itemDetailPopup.Item.getContainer();
                            }
                            // Cleared every frame, so the secondary popup only shows while another
                            // item is hovered next to a pinned one.
                            _secondaryItemDetailPopup.Item = null;

                            //display hovering item alongside clicked item
                            if (_hoveringOverItem != null && _hoveringOverItem != _itemDetailPopup.Item)
                            {
                                UIElement itemContainer2 = _hoveringOverItem.getContainer();

                                _secondaryItemDetailPopup.Item = _hoveringOverItem;
                                if (_secondaryItemDetailPopup.Item.getContainer() == null)
                                {
                                    if (_secondaryItemDetailPopup.Item is SignsOfLife.Entities.Items.Materials.Minerals.Gems.Gem || _secondaryItemDetailPopup.Item is Lens)
                                    {
                                        itemContainer2 = _gumpMEG;
                                    }
                                    else
                                    {
                                        itemContainer2 = _equipWindow;
                                    }
                                }
                                else
                                {
                                    itemContainer2 = _secondaryItemDetailPopup.Item.getContainer();
                                }

                                // For a hovered item with no container, IsEquipped decides between
                                // the two windows and overrides the type-based choice above; if
                                // neither window holds the item, the type-based choice stays.
                                if (_hoveringOverItem.getContainer() == null)
                                {
                                    if (_equipWindow.IsEquipped(_hoveringOverItem))
                                    {
                                        itemContainer2 = _equipWindow; ;
                                    }
                                    else if (_gumpMEG.IsEquipped(_hoveringOverItem))
                                    {
                                        itemContainer2 = _gumpMEG; ;
                                    }
                                }

                                _secondaryItemDetailPopup.Draw(spriteBatch, itemContainer2, _playerEntity);
                            }

                            _itemDetailPopup.Draw(spriteBatch, itemContainer, _playerEntity);
                        }
                        else
                        {
                            // Without a pinned popup, the primary popup just follows the hover. It
                            // is cleared every frame, and if no item is hovered nothing is drawn.
                            _itemDetailPopup.Item = null;
                            if (_hoveringOverItem != null)
                            {
                                itemContainer = _hoveringOverItem.getContainer();

                                _itemDetailPopup.Item = _hoveringOverItem;
                                // If the hovered item has no container and neither window reports
                                // it as equipped, itemContainer stays null when it is passed to
                                // Draw.
                                if (_hoveringOverItem.getContainer() == null)
                                {
                                    if (_equipWindow.IsEquipped(_hoveringOverItem))
                                    {
                                        itemContainer = _equipWindow; ;
                                    }
                                    else if (_gumpMEG.IsEquipped(_hoveringOverItem))
                                    {
                                        itemContainer = _gumpMEG; ;
                                    }
                                }
                                _itemDetailPopup.Draw(spriteBatch, itemContainer, _playerEntity);
                            }
                        }
                    }
                }
            }
            DrawChat(spriteBatch);
        }

        /// <summary>
        /// Draws only while chat input is active and _hideChat is off. It shows a fixed help box at
        /// the top left and, at the bottom, the typed line with the log stacked above it.
        /// </summary>
        private void DrawChat(SpriteBatch spriteBatch)
        {
            if (_hideChat)
            {
                return;
            }

            if (!_takingChatInput)
            {
                return;
            }
            spriteBatch.Begin();

            string debugCommands = "Debug Commands:\n\nTIME:\n/time (day/night)\n\nSPAWN MOB:\n/s spawn (mob name)\nMob Names:\nchicken, hog, buffmechington\ngeoguy, popper, puncher\nspitter, kangit, deer\nsheep, ant, springtail\ncrawler, dog";
            Vector2 debugCmdStart = new Vector2(32, 32);
            Vector2 debugCmdSize = Graphics.Font.MeasureString(debugCommands);

            // The box adds 10 px of padding on each side: it starts at (22, 22) and is the text
            // size plus 20 in each dimension.
            Rectangle debugBox = new Rectangle((int)(debugCmdStart.X - 10), (int)(debugCmdStart.Y - 10), (int)(debugCmdSize.X + 20), (int)(debugCmdSize.Y + 20));
            spriteBatch.Draw(_tileSheet, new Vector2(debugBox.X, debugBox.Y), _whiteBoxBounds, Color.Black * 0.5f, 0, Vector2.Zero, new Vector2(debugBox.Width, debugBox.Height), SpriteEffects.None, 0.0f);

            Graphics.DrawStrokedString(spriteBatch, debugCommands, debugCmdStart, Color.Cyan);

            if (_takingChatInput)
            {
                // The '|' cursor is added only during the visible half of the blink cycle that
                // Update runs.
                string line = _currentChatLine;
                if (_lineThingVisibleTime > 0)
                {
                    line += "|";
                }
                string wrappedUserLine = StringUtils.WrapText(_spriteFont2, line, SpaceGame.SCREEN_WIDTH - leftBuffer - rightBuffer);
                Vector2 userMsgStringSize = _spriteFont2.MeasureString(wrappedUserLine);

                string wrappedLog = StringUtils.WrapText(_spriteFont2, ChatLog, SpaceGame.SCREEN_WIDTH - leftBuffer - rightBuffer);
                Vector2 logStringSize = _spriteFont2.MeasureString(wrappedLog);

                // Anchors the input line to the bottom margin. For a 720 px screen and a 20 px
                // line: top = 720-10-20 = 690, the text is drawn at 694, and the background runs
                // from 694 with height 720-690 = 30.
                int userTextTop = (int)(SpaceGame.SCREEN_HEIGHT - bottomBuffer - userMsgStringSize.Y);

                Rectangle chatBgRect = new Rectangle(0, userTextTop + 4, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT - userTextTop);
                spriteBatch.Draw(_tileSheet, new Vector2(chatBgRect.X, chatBgRect.Y), _whiteBoxBounds, Color.Black * 0.5f, 0, Vector2.Zero, new Vector2(chatBgRect.Width, chatBgRect.Height), SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(_spriteFont2, wrappedUserLine, new Vector2(leftBuffer, userTextTop + 4), Color.White);

                // The log sits directly above the input line: its top is the screen height minus
                // the margin, the input height and the log height, so a longer log grows upward.
                int logTextTop = (int)(SpaceGame.SCREEN_HEIGHT - bottomBuffer - userMsgStringSize.Y - logStringSize.Y);
                spriteBatch.DrawString(_spriteFont2, wrappedLog, new Vector2(leftBuffer, logTextTop + 4), Color.White);
            }
            else
            {
                string text = StringUtils.WrapText(_spriteFont2, ChatLog, SpaceGame.SCREEN_WIDTH - leftBuffer - rightBuffer);
                Vector2 stringSize = _spriteFont2.MeasureString(text);
                int textTop = (int)(SpaceGame.SCREEN_HEIGHT - bottomBuffer - stringSize.Y);
                spriteBatch.DrawString(_spriteFont2, text, new Vector2(leftBuffer, textTop + 4), Color.White);
            }

            spriteBatch.End();
        }

        public InventoryItem GrabbedItem
        {
            get
            {
                return _grabbedItem;
            }
            set
            {
                _grabbedItem = value;
            }
        }

        /// <summary>
        /// Adds the player's inventory to the element list without the duplicate check that
        /// AddUIElement does, so calling this twice lists the inventory twice.
        /// </summary>
        public void SetPlayer(PlayerEntity playerEntity)
        {
            _playerEntity = playerEntity;

            _UIElements.Add(_playerEntity._inventory);
        }

        /// <summary>
        /// Re-adding an element that is already temporary first removes it from both lists, so it
        /// ends up at the end of _UIElements and is drawn on top.
        /// </summary>
        public void AddTempUIElement(UIElement uiElement)
        {
            if (_tempUIElements.Contains(uiElement))
            {
                RemoveTempUIElement(uiElement);
            }
            _tempUIElements.Add(uiElement);
            AddUIElement(uiElement);
        }

        public void RemoveTempUIElement(UIElement uiElement)
        {
            _tempUIElements.Remove(uiElement);
            RemoveUIElement(uiElement);
        }

        /// <summary>
        /// Drops every temporary element from both lists at once; it does not hide or close them.
        /// </summary>
        public void RemoveAllTempUIElements()
        {
            foreach (UIElement element in _tempUIElements)
            {
                _UIElements.Remove(element);
            }
            _tempUIElements.Clear();
        }

        public bool IsTempUIElement(UIElement uiElement)
        {
            if (_tempUIElements.Contains(uiElement))
            {
                return true;
            }
            return false;
        }

        public void AddUIElement(UIElement uiElement)
        {
            if (!_UIElements.Contains(uiElement))
            {
                _UIElements.Add(uiElement);
            }
        }

        public void RemoveUIElement(UIElement uiElement)
        {
            _UIElements.Remove(uiElement);
        }        

        /// <summary>
        /// Elements marked Permanent are left visible.
        /// </summary>
        public void hideUIElement(UIElement uiElement)
        {
            if (!uiElement.Permanent)
                uiElement.Hidden = true;
        }

        public void MoveUIElementToTop(UIElement uiElement)
        {
            _UIElements.Remove(uiElement);
            _UIElements.Add(uiElement);
        }

        /// <summary>
        /// Scans from the top element down and returns the first visible, draggable one that passes
        /// both tests. The bounding-box test is strict, so points on an element's edge miss;
        /// IsAtPoint then makes the finer check.
        /// </summary>
        public UIElement getDraggableUIElementAtPoint(int x, int y)
        {
            int containerCount = _UIElements.Count();
            for (int i = 0; i < containerCount; i++)
            {
                UIElement element = _UIElements[containerCount - i - 1];

                if (element.Draggable && !element.Hidden)
                {
                    if (x > element.X && x < element.X + element.Width && y > element.Y && y < element.Y + element.Height)
                    {
                        if (element.IsAtPoint(x, y))
                        {
                            return element;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same top-down scan as getDraggableUIElementAtPoint, but any visible element can match.
        /// </summary>
        public UIElement getUIElementAtPoint(int x, int y)
        {
            int elementCount = _UIElements.Count();
            for (int i = 0; i < elementCount; i++)
            {
                UIElement element = _UIElements[elementCount - i - 1];

                if (!element.Hidden)
                {
                    if (x > element.X && x < element.X + element.Width && y > element.Y && y < element.Y + element.Height)
                    {
                        if (element.IsAtPoint(x, y))
                        {
                            return element;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Temporary elements are deleted from both lists; the others are only hidden, and
        /// Permanent ones stay visible.
        /// </summary>
        public void RemoveElement(UIElement uiElement)
        {
            if (IsTempUIElement(uiElement))
            {
                RemoveTempUIElement(uiElement);
            }
            else
            {
                hideUIElement(uiElement);
            }
        }

        public EquipWindow getEquipWindow()
        {
            return _equipWindow;
        }

        public GumpMEG GetMegWindow()
        {
            return _gumpMEG;
        }
        public void HoveringOverItem(InventoryItem item)
        {
            _hoveringOverItem = item;
        }

    }
}
