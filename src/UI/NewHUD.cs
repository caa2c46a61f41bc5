using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Entities.Items.HeldItems;
using SpaceGame.Items;

namespace SpaceGame.UI
{
    /// <summary>
    /// The in-play bar across the top of the screen, beside the window HUD (Hud): one scroll slot
    /// per kind of held item, picked with the number keys, whose items the mouse wheel steps
    /// through, and quick slots for items that work alongside the held one (a wrist light, a flare
    /// gun), used with their keys. Picking a slot equips its item; the quick slot items in use are
    /// handed to the player as its active quick slot items. It also draws the screen effects, such
    /// as the red flash when the player is hurt. Everything is static, as there is one local
    /// player; the keys and the mouse are read from GameInput, which reads them earlier in the
    /// frame.
    /// </summary>
    static class NewHUD
    {
        private static string _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
        private static string _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";

        /// <summary>
        /// Scroll slot categories, in order, with the number key that picks each.
        /// </summary>
        private static string[] _slotCategories = { "Tools", "Weapons", "Blocks", "Consumables" };
        private static Keys[] _slotKeys = { Keys.D1, Keys.D2, Keys.D3, Keys.D4 };
        private static Keys[] _quickSlotKeys = { Keys.Q, Keys.E, Keys.R };

        private static int _slotSpacing = 4;
        private static int _quickSlotGap = 16;

        private static Texture2D _hudTexture;
        private static Texture2D _whiteSquare;
        private static SpriteFont _font;
        private static Rectangle _quickSlotBounds;
        private static Rectangle _quickSlotSelectedBounds;

        private static PlayerEntity _activePlayer;

        private static List<NewScrollSlot> _scrollSlots = new List<NewScrollSlot>();
        private static NewScrollSlot _selectedSlot;
        private static List<QuickSlot> _quickSlots = new List<QuickSlot>();
        private static List<HeldItem> _activeQuickSlotItems = new List<HeldItem>();

        private static ScreenEffectType _screenEffectType = ScreenEffectType.NULL;
        private static float _screenEffectDelay;
        private static float _screenEffectDuration;
        private static float _screenEffectTimeLeft;
        private static float _screenEffectIntensity;

        /// <summary>
        /// Runs once when the game starts, before any content exists.
        /// </summary>
        public static void Initialize()
        {
            _scrollSlots = new List<NewScrollSlot>();
            _quickSlots = new List<QuickSlot>();
            _activeQuickSlotItems = new List<HeldItem>();
            _selectedSlot = null;
            _activePlayer = null;
            ClearScreenFX();
        }

        /// <summary>
        /// Builds the slots; GameState calls it each time a game is loaded.
        /// </summary>
        public static void LoadContent()
        {
            _hudTexture = ContentHandler.GetTexture(_hudSpriteSheetPath);
            _whiteSquare = ContentHandler.GetTexture("Sprites/whiteSquare");
            _font = ContentHandler._spriteFont;

            Rectangle slotHolderBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "scrollSlotHolder");
            Rectangle slotBoxSelectedBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "scrollSlotBoxSelected");
            Rectangle slotBoxUnSelectedBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "scrollSlotBoxUnselected");
            Rectangle selectedGlowBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "scrollSlotSelectedGlow");
            _quickSlotBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "quickSlot");
            _quickSlotSelectedBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "quickSlotSelected");

            _scrollSlots = new List<NewScrollSlot>();
            for (int i = 0; i < _slotCategories.Length; i++)
            {
                // The label is the slot's number key.
                _scrollSlots.Add(new NewScrollSlot(slotHolderBounds, slotBoxSelectedBounds, slotBoxUnSelectedBounds, selectedGlowBounds,
                    _slotCategories[i], (i + 1).ToString(), _font));
            }

            _quickSlots = new List<QuickSlot>();
            LayOutSlots(SpaceGame.SCREEN_WIDTH);
        }

        /// <summary>
        /// A new game starts with no slot picked and no effect showing.
        /// </summary>
        public static void BeginGame()
        {
            _selectedSlot = null;
            _activeQuickSlotItems.Clear();
            ClearScreenFX();
        }

        /// <summary>
        /// The player whose items fill the slots; it gets the HUD's list of quick slot items in
        /// use as its own.
        /// </summary>
        public static void SetActivePlayer(PlayerEntity playerEntity)
        {
            _activePlayer = playerEntity;
            if (_activePlayer != null)
            {
                _activePlayer.ActiveQuickSlotHeldItems = _activeQuickSlotItems;
            }
            CalculateSlots();
        }

        /// <summary>
        /// Refills the slots from the player's inventory and built-in held items: each held item
        /// goes to the quick slots if it can, else to the scroll slot of its kind. Called whenever
        /// the inventory changes; does nothing before a game has begun.
        /// </summary>
        public static void CalculateSlots()
        {
            if (_activePlayer == null || _scrollSlots.Count == 0 || _activePlayer.GetInventory() == null)
            {
                return;
            }

            foreach (NewScrollSlot slot in _scrollSlots)
            {
                slot.Contents = new List<SlotItem>();
            }

            List<HeldItem> quickItems = new List<HeldItem>();
            List<InventoryItem> items = new List<InventoryItem>(_activePlayer.getDerivedWeapons());
            items.AddRange(_activePlayer.GetInventory().Contents);

            foreach (InventoryItem item in items)
            {
                HeldItem heldItem = item as HeldItem;
                if (heldItem == null)
                {
                    continue;
                }

                if (heldItem.CanGoInQuickSlot)
                {
                    quickItems.Add(heldItem);
                }
                else
                {
                    _scrollSlots[GetSlotIndex(heldItem)].AddItem(heldItem);
                }
            }

            foreach (NewScrollSlot slot in _scrollSlots)
            {
                slot.DetermineSelected(_activePlayer);
            }

            for (int i = 0; i < _quickSlots.Count; i++)
            {
                _quickSlots[i].SetItem(i < quickItems.Count ? quickItems[i] : null);
            }

            // Items that left the quick slots stop being in use.
            _activeQuickSlotItems.RemoveAll(hi => !quickItems.Contains(hi));
        }

        /// <summary>
        /// Built-in items and build tools are tools; then blocks, seeds and potions; every other
        /// held item is a weapon.
        /// </summary>
        private static int GetSlotIndex(HeldItem heldItem)
        {
            if (_activePlayer.getDerivedWeapons().Contains(heldItem) || heldItem is BuildUtilityTool)
            {
                return 0;
            }
            if (heldItem is BlockItem)
            {
                return 2;
            }
            if (heldItem is Seed || heldItem is Potion)
            {
                return 3;
            }
            return 1;
        }

        public static void Update(GameTime gameTime)
        {
            UpdateScreenEffect(gameTime);

            if (_activePlayer == null)
            {
                return;
            }

            // Keys type text while chatting and work the pause menu while it is open.
            bool typing = SpaceGame._hud != null && SpaceGame._hud.TakingChatInput;
            if (!typing && !SpaceGame._inGameMenuOpen)
            {
                for (int i = 0; i < _slotKeys.Length && i < _scrollSlots.Count; i++)
                {
                    if (WasKeyPressed(_slotKeys[i]))
                    {
                        SelectSlot(_scrollSlots[i]);
                    }
                }

                for (int i = 0; i < _quickSlots.Count; i++)
                {
                    if (WasKeyPressed(_quickSlotKeys[i]))
                    {
                        UseQuickSlot(_quickSlots[i], gameTime);
                    }
                }

                // One notch of the wheel steps the picked slot one item on: up for the previous
                // item, down for the next.
                int wheelDelta = GameInput._currentMouseState.ScrollWheelValue - GameInput._oldMouseState.ScrollWheelValue;
                if (_selectedSlot != null && wheelDelta != 0)
                {
                    if (wheelDelta > 0)
                    {
                        _selectedSlot.ScrollUp(_activePlayer);
                    }
                    else
                    {
                        _selectedSlot.ScrollDown(_activePlayer);
                    }
                }
            }

            foreach (NewScrollSlot slot in _scrollSlots)
            {
                slot.Update(gameTime, _selectedSlot);
            }

            _activeQuickSlotItems.Clear();
            foreach (QuickSlot quickSlot in _quickSlots)
            {
                HeldItem heldItem = quickSlot.GetItem();
                quickSlot.Active = heldItem != null && heldItem.QuickUsing;
                if (quickSlot.Active)
                {
                    _activeQuickSlotItems.Add(heldItem);
                }
            }
        }

        /// <summary>
        /// Picking the picked slot again puts its item away; picking another one swaps the held
        /// item for that slot's item.
        /// </summary>
        private static void SelectSlot(NewScrollSlot slot)
        {
            if (_selectedSlot != null)
            {
                _selectedSlot.DeActivateSelectedItem(_activePlayer);
            }

            if (_selectedSlot == slot)
            {
                _selectedSlot = null;
                return;
            }

            _selectedSlot = slot;
            _selectedSlot.ActivateSelectedItem(_activePlayer);
        }

        /// <summary>
        /// A toggling item is switched on or off; any other is used once.
        /// </summary>
        private static void UseQuickSlot(QuickSlot quickSlot, GameTime gameTime)
        {
            HeldItem heldItem = quickSlot.GetItem();
            if (heldItem == null)
            {
                return;
            }

            quickSlot.PressedDateTime = DateTime.Now;
            heldItem.CurPlayerEntity = _activePlayer;
            if (heldItem.QuickSlotToggles)
            {
                heldItem.QuickToggle();
            }
            else
            {
                heldItem.QuickUse(gameTime);
            }
        }

        private static bool WasKeyPressed(Keys key)
        {
            return GameInput._currentKeyboardState.IsKeyDown(key) && !GameInput._oldKeyboardState.IsKeyDown(key);
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            if (_hudTexture == null)
            {
                return;
            }

            spriteBatch.Begin();

            // The effect is drawn first, so it tints the game but not the slots.
            if (_screenEffectType == ScreenEffectType.DAMAGE && _screenEffectDelay <= 0 && _screenEffectTimeLeft > 0)
            {
                float alpha = _screenEffectIntensity * (_screenEffectTimeLeft / _screenEffectDuration);
                spriteBatch.Draw(_whiteSquare, Vector2.Zero, new Rectangle(1, 1, 1, 1), Color.Red * alpha * 0.5f, 0, Vector2.Zero,
                    new Vector2(SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT), SpriteEffects.None, 0);
            }

            foreach (NewScrollSlot slot in _scrollSlots)
            {
                slot.Draw(spriteBatch, _hudTexture, _selectedSlot);
            }

            foreach (QuickSlot quickSlot in _quickSlots)
            {
                quickSlot.Draw(spriteBatch, _hudTexture);
            }

            // With the menu open, the slot under the mouse shows its item's details, which stay
            // while the mouse is over them, so that their ammo boxes can be pressed.
            if (_activePlayer != null && _activePlayer.IsMenuOpen && SpaceGame._hud != null)
            {
                ItemDetailPopup popup = SpaceGame._hud._scrollSlotItemDetailPopup;
                float mouseX = GameInput._currentMouseState.X;
                float mouseY = GameInput._currentMouseState.Y;
                InventoryItem shown = popup.IsAtPoint(mouseX, mouseY) ? popup.Item : null;
                popup.Clicked = false;
                foreach (NewScrollSlot slot in _scrollSlots)
                {
                    if (slot.SelectedItem != null && (slot.IsAtPoint(mouseX, mouseY) || slot.SelectedItem == shown))
                    {
                        popup.Item = slot.SelectedItem;
                        popup.DrawScrollSlot(spriteBatch, slot, _font);
                    }
                }
                foreach (QuickSlot quickSlot in _quickSlots)
                {
                    if (quickSlot.GetItem() != null && (quickSlot.IsAtPoint(mouseX, mouseY) || quickSlot.GetItem() == shown))
                    {
                        popup.Item = quickSlot.GetItem();
                        popup.DrawQuickSlot(spriteBatch, quickSlot, _font);
                    }
                }
            }

            spriteBatch.End();
        }

        public static void ChangeResolution(int width, int height)
        {
            if (_font == null)
            {
                return;
            }
            LayOutSlots(width);
        }

        /// <summary>
        /// The scroll slots, then the quick slots after a gap, as one row centred at the top of
        /// the screen.
        /// </summary>
        private static void LayOutSlots(int screenWidth)
        {
            int totalWidth = 0;
            foreach (NewScrollSlot slot in _scrollSlots)
            {
                totalWidth += slot.Width + _slotSpacing;
            }
            totalWidth += _quickSlotGap + _quickSlotKeys.Length * (_quickSlotBounds.Width + _slotSpacing);

            int x = screenWidth / 2 - totalWidth / 2;
            foreach (NewScrollSlot slot in _scrollSlots)
            {
                slot.Position = new Vector2(x, 0);
                x += slot.Width + _slotSpacing;
            }
            x += _quickSlotGap;

            // QuickSlot works out its label and item places from its position when it is made,
            // so the quick slots are made anew at their places, keeping their items.
            List<QuickSlot> placedQuickSlots = new List<QuickSlot>();
            for (int i = 0; i < _quickSlotKeys.Length; i++)
            {
                QuickSlot placed = new QuickSlot(_font, _quickSlotBounds, _quickSlotSelectedBounds, new Vector2(x, 0), _quickSlotKeys[i].ToString());
                if (i < _quickSlots.Count)
                {
                    placed.SetItem(_quickSlots[i].GetItem());
                    placed.Active = _quickSlots[i].Active;
                }
                placedQuickSlots.Add(placed);
                x += _quickSlotBounds.Width + _slotSpacing;
            }
            _quickSlots = placedQuickSlots;
        }

        /// <summary>
        /// Starts a screen effect after the delay, fading out over the duration (both in seconds).
        /// A weaker effect does not cut a stronger one short.
        /// </summary>
        public static void TriggerScreenEffect(ScreenEffectType screenEffectType, float durationSeconds, float delaySeconds, float intensity)
        {
            if (_screenEffectType == screenEffectType && _screenEffectTimeLeft > 0 &&
                _screenEffectIntensity * (_screenEffectTimeLeft / _screenEffectDuration) > intensity)
            {
                return;
            }

            _screenEffectType = screenEffectType;
            _screenEffectDuration = durationSeconds;
            _screenEffectTimeLeft = durationSeconds;
            _screenEffectDelay = delaySeconds;
            _screenEffectIntensity = intensity;
        }

        public static void ClearScreenFX()
        {
            _screenEffectType = ScreenEffectType.NULL;
            _screenEffectTimeLeft = 0;
            _screenEffectDelay = 0;
            _screenEffectIntensity = 0;
        }

        private static void UpdateScreenEffect(GameTime gameTime)
        {
            if (_screenEffectType == ScreenEffectType.NULL)
            {
                return;
            }

            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_screenEffectDelay > 0)
            {
                _screenEffectDelay -= seconds;
                return;
            }

            _screenEffectTimeLeft -= seconds;
            if (_screenEffectTimeLeft <= 0)
            {
                ClearScreenFX();
            }
        }

        public static NewScrollSlot SelectedSlot
        {
            get { return _selectedSlot; }
        }

        /// <summary>
        /// The quick slot items in use this frame.
        /// </summary>
        public static List<HeldItem> ActiveQuickSlotItems
        {
            get { return _activeQuickSlotItems; }
        }
    }
}
