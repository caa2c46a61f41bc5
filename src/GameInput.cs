using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Containers;
using SpaceGame.Dialogue;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.UI;
using SpaceGame.UI.Gumps;
using SpaceGame.Utils;

namespace SpaceGame
{
    /// <summary>
    /// In-game keyboard and mouse. GameState calls update for the keys, then HandleMouse, once a
    /// frame. The keys set the local player's input flags (which HandleState turns into movement
    /// and attacks), show or hide the HUD's windows and set the display switches below; typed
    /// characters come from EventInput while the chat is open. With the menu open the mouse works
    /// the HUD: windows are dragged, items are grabbed from containers (a worn piece is taken off
    /// into the bag) and dropped into other containers, the equip window or the world, items in the
    /// world are picked up, and a right-click uses an item in a container, or opens the window of a
    /// container item. The HUD shows the details of the item under the mouse; a click on an item
    /// pins them, and presses on pinned details (or the hotbar's) work their buttons. Moves into
    /// and out of a container lying in the world are told to the host. Otherwise the buttons go to
    /// the player, a right-click on a static prefab reaches the prefab, one on an item in reach
    /// uses the item or opens its window, and a left-click on a dialogue box moves its conversation
    /// on. While a prefab from the build window is being placed, a left-click puts it where it
    /// fits.
    /// </summary>
    class GameInput
    {
        // Display and debug switches, toggled by the keys listed in GameState's key overlay.
        public static bool goodLighting = true;
        public static bool lightingBlur = true;
        public static bool doShadows = true;
        public static bool displayKeys = false;
        public static bool _miniMap = false;
        public static bool _fancyWater = true;

        /// <summary>
        /// Debug switch that makes puncher-like creatures follow a scripted walk instead of their
        /// AI; the boss walks right until its centre passes _buffStopX.
        /// </summary>
        public static bool _allowPuncherAI = false;
        public static float _buffStopX = 0;

        public static MouseState _currentMouseState;
        public static MouseState _oldMouseState;
        public static KeyboardState _currentKeyboardState;
        public static KeyboardState _oldKeyboardState;

        private static InputState _inputState = InputState.NORMAL;
        private static StaticPrefab _placingPrefab;

        private static InventoryItem _grabbedItem;
        private static Container _grabbedItemContainer;
        /// <summary>
        /// Where the item was grabbed, from its top-left corner; its place before the grab.
        /// </summary>
        private static Vector2 _grabOffset;
        private static IntPoint _grabStartLocal;

        /// <summary>
        /// Where the grabbed item was pressed, on the screen; let go there, it was clicked.
        /// </summary>
        private static Vector2 _pressPoint;

        private static UIElement _draggedElement;
        private static bool _leftDownOnDialogue;
        private static bool _leftDownOnPopup;
        private static Vector2 _dragOffset;

        private static Hud _chatHud;

        public GameInput(GameWindow gameWindow)
        {
            EventInput.Initialize(gameWindow);
            EventInput.CharEntered -= CharEntered;
            EventInput.CharEntered += CharEntered;
            EventInput.KeyDown -= KeyDown;
            EventInput.KeyDown += KeyDown;
            _inputState = InputState.NORMAL;
        }

        #region keyboard
        public void update(GameTime gameTime, PlayerEntity playerEntity, Hud hud)
        {
            _oldKeyboardState = _currentKeyboardState;
            _currentKeyboardState = Keyboard.GetState();
            _chatHud = hud;

            // While chatting, the keys type text (through EventInput) and the player stands.
            if (hud.TakingChatInput)
            {
                playerEntity.MovingLeft = false;
                playerEntity.MovingRight = false;
                playerEntity.HoldingSpace = false;
                playerEntity.HoldingRun = false;
                playerEntity.HoldingCrouch = false;
                playerEntity.HoldingDown = false;
                return;
            }

            playerEntity.MovingLeft = IsKeyDown(Keys.A) || IsKeyDown(Keys.Left);
            playerEntity.MovingRight = IsKeyDown(Keys.D) || IsKeyDown(Keys.Right);
            playerEntity.HoldingSpace = IsKeyDown(Keys.Space);
            playerEntity.HoldingRun = IsKeyDown(Keys.LeftShift);
            playerEntity.HoldingCrouch = IsKeyDown(Keys.LeftControl);
            playerEntity.HoldingDown = IsKeyDown(Keys.S) || IsKeyDown(Keys.Down);

            if (WasKeyPressed(Keys.Tab))
            {
                toggleMenu(playerEntity);
            }
            if (WasKeyPressed(Keys.T))
            {
                hud.TakingChatInput = true;
                hud.CurrentChatLine = "";
            }
            if (WasKeyPressed(Keys.H))
            {
                playerEntity.EquipHeldItem(null, true);
            }
            if (WasKeyPressed(Keys.C)) { ToggleWindow(playerEntity, hud._craftingWindow); }
            if (WasKeyPressed(Keys.B)) { ToggleWindow(playerEntity, hud._buildWindow); }
            if (WasKeyPressed(Keys.I)) { ToggleWindow(playerEntity, hud._equipWindow); }
            if (WasKeyPressed(Keys.K)) { ToggleWindow(playerEntity, hud._gumpMEG); }
            if (WasKeyPressed(Keys.O)) { ToggleWindow(playerEntity, SpaceGame._creativeContainer); }

            if (WasKeyPressed(Keys.F1)) { displayKeys = !displayKeys; }
            if (WasKeyPressed(Keys.F2)) { goodLighting = !goodLighting; }
            if (WasKeyPressed(Keys.F3)) { lightingBlur = !lightingBlur; }
            if (WasKeyPressed(Keys.F)) { _fancyWater = !_fancyWater; }
            if (WasKeyPressed(Keys.M)) { doShadows = !doShadows; }
            if (WasKeyPressed(Keys.L)) { _miniMap = !_miniMap; }
        }

        private static bool IsKeyDown(Keys key)
        {
            return _currentKeyboardState.IsKeyDown(key);
        }

        private static bool WasKeyPressed(Keys key)
        {
            return _currentKeyboardState.IsKeyDown(key) && !_oldKeyboardState.IsKeyDown(key);
        }

        private static void CharEntered(object sender, CharacterEventArgs e)
        {
            if (_chatHud == null || !_chatHud.TakingChatInput || char.IsControl(e.Character))
            {
                return;
            }
            _chatHud.CurrentChatLine += e.Character;
        }

        /// <summary>
        /// Chat editing: Enter sends the line, Escape drops it, Backspace deletes. Out of the chat,
        /// Escape opens the pause menu.
        /// </summary>
        private static void KeyDown(object sender, KeyEventArgs e)
        {
            if (_chatHud == null || !_chatHud.TakingChatInput)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    SpaceGame._inGameMenuOpen = true;
                }
                return;
            }
            _chatHud.TypedKey(e.KeyCode);
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    if (_chatHud.CurrentChatLine.Length > 0)
                    {
                        SpaceGame._client.SendChat(_chatHud.CurrentChatLine);
                    }
                    _chatHud.CurrentChatLine = "";
                    _chatHud.TakingChatInput = false;
                    break;
                case Keys.Escape:
                    _chatHud.CurrentChatLine = "";
                    _chatHud.TakingChatInput = false;
                    break;
                case Keys.Back:
                    string line = _chatHud.CurrentChatLine;
                    if (line.Length > 0)
                    {
                        _chatHud.CurrentChatLine = line.Substring(0, line.Length - 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens or closes the menu. Closing puts a grabbed item back and shuts the windows of
        /// items in the world.
        /// </summary>
        public static void toggleMenu(PlayerEntity playerEntity)
        {
            playerEntity.IsMenuOpen = !playerEntity.IsMenuOpen;
            if (!playerEntity.IsMenuOpen)
            {
                ReturnGrabbedItem();
                _draggedElement = null;
                if (SpaceGame._hud != null)
                {
                    SpaceGame._hud.RemoveAllTempUIElements();
                }
            }
        }

        /// <summary>
        /// Shows a HUD window, on top and with the menu opened, or hides it again; the windows
        /// start hidden and their minimize buttons hide them.
        /// </summary>
        public static void ToggleWindow(PlayerEntity playerEntity, UIElement window)
        {
            window.Hidden = !window.Hidden;
            if (!window.Hidden)
            {
                SpaceGame._hud.MoveUIElementToTop(window);
                if (!playerEntity.IsMenuOpen)
                {
                    toggleMenu(playerEntity);
                }
            }
        }
        #endregion

        #region mouse
        public void HandleMouse(PlayerEntity playerEntity, GameTime gameTime, Hud hud)
        {
            _oldMouseState = _currentMouseState;
            _currentMouseState = Mouse.GetState();
            HandleMouse(playerEntity, hud);
        }

        /// <summary>
        /// What the mouse does, from this frame's state and the last one's.
        /// </summary>
        public static void HandleMouse(PlayerEntity playerEntity, Hud hud)
        {
            int mouseX = _currentMouseState.X;
            int mouseY = _currentMouseState.Y;
            Map map = playerEntity._map;
            Vector2 globalMouse = new Vector2(mouseX + map._screenGameFieldPosition.X, mouseY + map._screenGameFieldPosition.Y);
            bool leftDown = _currentMouseState.LeftButton == ButtonState.Pressed;
            bool leftPressed = leftDown && _oldMouseState.LeftButton == ButtonState.Released;
            bool leftReleased = !leftDown && _oldMouseState.LeftButton == ButtonState.Pressed;
            bool rightDown = _currentMouseState.RightButton == ButtonState.Pressed;
            bool rightPressed = rightDown && _oldMouseState.RightButton == ButtonState.Released;

            if (_inputState == InputState.PLACING_PREFAB)
            {
                playerEntity.LeftMouseDown = false;
                playerEntity.RightMouseDown = false;
                if (leftPressed)
                {
                    IntPoint startTile = GetPlacingStartTile(globalMouse);
                    if (CanPlacePrefab(map, _placingPrefab, startTile))
                    {
                        map.AddStaticPrefab(_placingPrefab, startTile);
                        _placingPrefab = null;
                        _inputState = InputState.NORMAL;
                    }
                }
                return;
            }

            if (playerEntity.IsMenuOpen)
            {
                UIElement elementAtMouse = hud.getUIElementAtPoint(mouseX, mouseY);
                InventoryItem itemAtMouse = null;
                if (elementAtMouse is Container)
                {
                    itemAtMouse = ((Container)elementAtMouse).getInventoryItemAtPoint(mouseX, mouseY);
                }
                else if (elementAtMouse is EquipWindow)
                {
                    itemAtMouse = ((EquipWindow)elementAtMouse).GetHoveringItem(mouseX, mouseY);
                }
                hud.HoveringOverItem(itemAtMouse);
                if (leftPressed)
                {
                    _leftDownOnPopup = TouchItemDetails(playerEntity, hud, mouseX, mouseY);
                }
                if (_leftDownOnPopup)
                {
                    // A press on a popup grabs nothing under it; its split slider follows the
                    // mouse until the release.
                    playerEntity.LeftMouseDown = false;
                    playerEntity.RightMouseDown = false;
                    hud.ItemDetailPopup.MouseMoved(mouseX, mouseY);
                    if (!leftDown)
                    {
                        hud.ItemDetailPopup.MouseReleased();
                        _leftDownOnPopup = false;
                    }
                    return;
                }
                if (_grabbedItem != null || _draggedElement != null || elementAtMouse != null)
                {
                    // The HUD takes the mouse; the player does not attack through a window.
                    playerEntity.LeftMouseDown = false;
                    playerEntity.RightMouseDown = false;
                    if (rightPressed && elementAtMouse is Container && itemAtMouse != null)
                    {
                        UseOrOpen(playerEntity, hud, itemAtMouse);
                    }
                    HandleMenuMouse(playerEntity, hud, elementAtMouse, mouseX, mouseY, globalMouse, leftPressed, leftDown, leftReleased);
                    return;
                }
                InventoryItem worldItem = leftPressed ? GetWorldItemInReach(playerEntity, globalMouse) : null;
                if (worldItem != null)
                {
                    SpaceGame._client.PickUpItemFromWorld(worldItem);
                    return;
                }
            }

            // A left-click on a dialogue box moves its conversation on; the held item gets none of
            // that click, even once the box is gone.
            if (leftPressed)
            {
                DialogueBox dialogueBox = DialogueHandler.GetDialogueBoxAtPoint(globalMouse);
                _leftDownOnDialogue = dialogueBox != null;
                if (dialogueBox != null)
                {
                    dialogueBox.Touched(globalMouse);
                }
            }
            playerEntity.LeftMouseDown = leftDown && !_leftDownOnDialogue;
            playerEntity.RightMouseDown = rightDown;

            // An item within reach is used before the static prefab whose box it lies in.
            if (rightPressed)
            {
                InventoryItem worldItem = GetWorldItemInReach(playerEntity, globalMouse);
                StaticPrefab staticPrefab = map.GetStaticPrefabAtPoint(globalMouse.X, globalMouse.Y);
                if (worldItem != null)
                {
                    UseOrOpen(playerEntity, hud, worldItem);
                }
                else if (staticPrefab != null)
                {
                    staticPrefab.RightClicked(globalMouse.X, globalMouse.Y);
                }
            }
        }

        private static void HandleMenuMouse(PlayerEntity playerEntity, Hud hud, UIElement elementAtMouse, int mouseX, int mouseY, Vector2 globalMouse, bool leftPressed, bool leftDown, bool leftReleased)
        {
            if (leftPressed && elementAtMouse != null)
            {
                hud.MoveUIElementToTop(elementAtMouse);
                elementAtMouse.Touched(mouseX, mouseY);
                float localX = mouseX - elementAtMouse.X;
                float localY = mouseY - elementAtMouse.Y;
                if (elementAtMouse is BuildWindow)
                {
                    BuildWindow buildWindow = (BuildWindow)elementAtMouse;
                    buildWindow.Pressed(localX, localY);
                    buildWindow.MouseDown(localX, localY);
                }
                else if (elementAtMouse is PrefabGump)
                {
                    ((PrefabGump)elementAtMouse).MouseDown(localX, localY);
                }

                InventoryItem item = null;
                Container container = elementAtMouse as Container;
                if (container != null)
                {
                    item = container.getInventoryItemAtPoint(mouseX, mouseY);
                }
                else if (elementAtMouse is EquipWindow)
                {
                    item = ((EquipWindow)elementAtMouse).takeEquippedItemAt(mouseX, mouseY);
                }
                if (item != null)
                {
                    Vector2 localGrab = new Vector2(mouseX - elementAtMouse.X - item.LocalX, mouseY - elementAtMouse.Y - item.LocalY);
                    if (container == null)
                    {
                        // A worn piece is taken off into the bag, and grabbed from there.
                        ((ArmorItem)item).unEquipPlayer(playerEntity, true);
                        container = playerEntity.GetInventory();
                        container.AddItem(item);
                    }
                    _grabbedItem = item;
                    _grabbedItemContainer = container;
                    _grabStartLocal = new IntPoint(item.LocalX, item.LocalY);
                    _grabOffset = item.Grabbed(globalMouse.X, globalMouse.Y, localGrab);
                    _pressPoint = new Vector2(mouseX, mouseY);
                    if (LiesInWorld(container))
                    {
                        item.LocalPlayerPickedUp();
                    }
                    container.GrabbedItem(item);
                }
                else if (elementAtMouse.Draggable && hud.getDraggableUIElementAtPoint(mouseX, mouseY) == elementAtMouse)
                {
                    _draggedElement = elementAtMouse;
                    _dragOffset = new Vector2(mouseX - elementAtMouse.X, mouseY - elementAtMouse.Y);
                }
            }

            if (leftDown)
            {
                if (_grabbedItem != null)
                {
                    // The grabbed item follows the mouse in its container's space; the HUD draws
                    // it there.
                    _grabbedItem.LocalX = (int)(mouseX - _grabbedItemContainer.X - _grabOffset.X);
                    _grabbedItem.LocalY = (int)(mouseY - _grabbedItemContainer.Y - _grabOffset.Y);
                }
                else if (_draggedElement != null)
                {
                    _draggedElement.X = mouseX - _dragOffset.X;
                    _draggedElement.Y = mouseY - _dragOffset.Y;
                }
            }

            if (leftReleased)
            {
                if (elementAtMouse is BuildWindow)
                {
                    BuildWindow buildWindow = (BuildWindow)elementAtMouse;
                    buildWindow.MouseUp(mouseX - buildWindow.X, mouseY - buildWindow.Y);
                }
                else if (elementAtMouse is PrefabGump)
                {
                    PrefabGump gump = (PrefabGump)elementAtMouse;
                    gump.MouseUp(mouseX - gump.X, mouseY - gump.Y);
                }
                if (_grabbedItem != null)
                {
                    InventoryItem item = _grabbedItem;
                    DropGrabbedItem(playerEntity, hud, elementAtMouse, mouseX, mouseY, globalMouse);
                    // An item let go where it was pressed was clicked: its details are pinned.
                    if (_pressPoint == new Vector2(mouseX, mouseY))
                    {
                        hud.ItemDetailPopup.Item = item;
                        hud.ItemDetailPopup.Clicked = true;
                    }
                }
                _draggedElement = null;
            }
        }

        /// <summary>
        /// Drops the grabbed item where the mouse was released: on the equip window it is equipped,
        /// in a container that takes it it moves there, over the world within grab range and where
        /// it fits it is dropped. Anything else puts it back where it was.
        /// </summary>
        private static void DropGrabbedItem(PlayerEntity playerEntity, Hud hud, UIElement target, int mouseX, int mouseY, Vector2 globalMouse)
        {
            InventoryItem item = _grabbedItem;
            Container source = _grabbedItemContainer;
            _grabbedItem = null;
            _grabbedItemContainer = null;

            if (target is EquipWindow)
            {
                // Equip leaves the slot's old piece in the inventory but does not take the new
                // one out of its container.
                source.RemoveItem(item);
                if (!((EquipWindow)target).Equip(playerEntity, item, mouseX, mouseY))
                {
                    PutBack(source, item);
                }
                return;
            }

            if (target is Container)
            {
                Container container = (Container)target;
                bool refused = (container is PrefabGump && !((PrefabGump)container).CanDropAt(mouseX, mouseY))
                    || IsInside(container, item);
                if (refused)
                {
                    PutBack(source, item);
                    return;
                }
                int localX = (int)(mouseX - container.X - _grabOffset.X);
                int localY = (int)(mouseY - container.Y - _grabOffset.Y);
                if (container == source)
                {
                    container.moveItem(item, localX, localY);
                }
                else
                {
                    source.RemoveItem(item);
                    item.LocalX = localX;
                    item.LocalY = localY;
                    container.AddItem(item);
                    item.DroppedInBag();
                }
                DroppedInContainer(playerEntity, container, item);
                return;
            }

            if (target == null && IsWithinGrabRange(playerEntity, globalMouse))
            {
                Map map = playerEntity._map;
                Vector2 itemGlobalPos = new Vector2(globalMouse.X - _grabOffset.X, globalMouse.Y - _grabOffset.Y);
                if (map.CanEntityFitPrecise(item, itemGlobalPos))
                {
                    source.RemoveItem(item);
                    item.X = itemGlobalPos.X;
                    item.Y = itemGlobalPos.Y;
                    SpaceGame._client.SendPlayerDropItem(playerEntity, item);
                    return;
                }
            }

            PutBack(source, item);
        }

        private static void PutBack(Container container, InventoryItem item)
        {
            item.LocalX = _grabStartLocal.X;
            item.LocalY = _grabStartLocal.Y;
            if (item.getContainer() == container)
            {
                container.moveItem(item, item.LocalX, item.LocalY);
            }
            else
            {
                container.AddItem(item);
            }
            DroppedInContainer(SpaceGame._playerEntity, container, item);
        }

        /// <summary>
        /// An item put into a container that lies in the world gets an id of its own in the world,
        /// and the host and the other players are told; the host gives a joined player's item its
        /// id and sends it back, as with a drop on the ground.
        /// </summary>
        private static void DroppedInContainer(PlayerEntity playerEntity, Container container, InventoryItem item)
        {
            if (LiesInWorld(container))
            {
                NewSaveHandler.ApplyItemIDRecursively(playerEntity._map, item);
                SpaceGame._client.SendPlayerDropItemInContainer(playerEntity, container, item);
                // A joined player's copy comes back from the host with the host's id.
                if (!SpaceGame._server._serverRunning)
                {
                    container.RemoveItem(item);
                }
            }
        }

        /// <summary>
        /// True when the container is the window of an item lying in the world, or of one nested
        /// in such an item.
        /// </summary>
        private static bool LiesInWorld(Container container)
        {
            InventoryItem physicalItem = container.GetPhysicalItem();
            while (physicalItem != null && physicalItem.getContainer() != null)
            {
                physicalItem = physicalItem.getContainer().GetPhysicalItem();
            }
            return physicalItem != null && physicalItem.IsInWorld;
        }

        /// <summary>
        /// A container item opens its window with the menu, centred on the mouse, as the alien
        /// wreckage opens the bank; any other item is used.
        /// </summary>
        private static void UseOrOpen(PlayerEntity playerEntity, Hud hud, InventoryItem item)
        {
            if (!(item is ContainerItem))
            {
                item.Use(playerEntity);
                return;
            }
            Container container = ((ContainerItem)item).GetContainerUI();
            playerEntity.IsMenuOpen = true;
            // A window closed before (Container.Close) is dead until it is opened again.
            container.IsDead = false;
            hud.AddTempUIElement(container);
            container.X = _currentMouseState.X - container.Width / 2;
            container.Y = _currentMouseState.Y - container.Height / 2;
        }

        /// <summary>
        /// A press on the pinned details of an item goes to their Touch, which unpins them where it
        /// returns false; one on the hotbar's details to theirs. A press elsewhere unpins them.
        /// True where details took the press.
        /// </summary>
        private static bool TouchItemDetails(PlayerEntity playerEntity, Hud hud, int mouseX, int mouseY)
        {
            ItemDetailPopup popup = hud.GetItemDetailAtPoint(mouseX, mouseY, hud, playerEntity._map);
            if (popup != null)
            {
                popup.Clicked = popup.Touch(mouseX, mouseY, playerEntity, hud, playerEntity._map);
                return true;
            }
            hud.ItemDetailPopup.Clicked = false;
            popup = hud._scrollSlotItemDetailPopup;
            if (popup.Item != null && popup.IsAtPoint(mouseX, mouseY))
            {
                popup.Touch(mouseX, mouseY, playerEntity, hud, playerEntity._map);
                return true;
            }
            return false;
        }

        private static void ReturnGrabbedItem()
        {
            if (_grabbedItem != null)
            {
                PutBack(_grabbedItemContainer, _grabbedItem);
            }
            _grabbedItem = null;
            _grabbedItemContainer = null;
        }

        /// <summary>
        /// True when the container is the item's own window or one nested in it, where the item
        /// cannot go.
        /// </summary>
        private static bool IsInside(Container container, InventoryItem item)
        {
            while (container != null)
            {
                InventoryItem physicalItem = container.GetPhysicalItem();
                if (physicalItem == null)
                {
                    return false;
                }
                if (physicalItem == item)
                {
                    return true;
                }
                container = physicalItem.getContainer();
            }
            return false;
        }

        /// <summary>
        /// The item in the world at the point, looked up only within reach and inside the world's
        /// height, where a chunk is found; null where there is none.
        /// </summary>
        private static InventoryItem GetWorldItemInReach(PlayerEntity playerEntity, Vector2 globalPoint)
        {
            Map map = playerEntity._map;
            if (!IsWithinGrabRange(playerEntity, globalPoint) || globalPoint.Y < 0 || globalPoint.Y >= map.GetWorldBounds().Height)
            {
                return null;
            }
            return map.getInventoryItemAtPoint(globalPoint);
        }

        private static bool IsWithinGrabRange(PlayerEntity playerEntity, Vector2 globalPoint)
        {
            return GeomUtils.distance(globalPoint.X, globalPoint.Y, playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y) <= playerEntity.GrabRange;
        }

        public static InventoryItem GetGrabbedItem()
        {
            return _grabbedItem;
        }

        public static Container GetGrabbedItemContainer()
        {
            return _grabbedItemContainer;
        }
        #endregion

        #region prefab placement
        /// <summary>
        /// The prefab follows the mouse until a left-click puts it into the world.
        /// </summary>
        public static void StartPlacingPrefab(StaticPrefab staticPrefab)
        {
            _placingPrefab = staticPrefab;
            _inputState = InputState.PLACING_PREFAB;
        }

        /// <summary>
        /// The tile under the mouse is the prefab's bottom-middle tile.
        /// </summary>
        private static IntPoint GetPlacingStartTile(Vector2 globalMouse)
        {
            int mouseTileX = (int)Math.Floor(globalMouse.X / Map.TILE_WIDTH);
            int mouseTileY = (int)Math.Floor(globalMouse.Y / Map.TILE_HEIGHT);
            return new IntPoint(mouseTileX - _placingPrefab.TileWidth / 2, mouseTileY - _placingPrefab.TileHeight + 1);
        }

        /// <summary>
        /// A prefab fits where every tile of its footprint is empty and no other prefab stands.
        /// </summary>
        private static bool CanPlacePrefab(Map map, StaticPrefab staticPrefab, IntPoint startTile)
        {
            for (int y = startTile.Y; y < startTile.Y + staticPrefab.TileHeight; y++)
            {
                if (y < 0 || y >= map.GetNumRows())
                {
                    return false;
                }
                for (int x = startTile.X; x < startTile.X + staticPrefab.TileWidth; x++)
                {
                    int loopedX = MathUtils.LoopInt(map.GetNumCols(), x);
                    if (!map.IsTileWalkable(loopedX, y) || map.IsTileOccupied(loopedX, y))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the prefab being placed under the mouse, dimmed where it does not fit.
        /// </summary>
        public static void DrawPlaceable(SpriteBatch spriteBatch, Map map, Vector2 screenGameFieldPosition)
        {
            if (_inputState != InputState.PLACING_PREFAB || _placingPrefab == null)
            {
                return;
            }
            Vector2 globalMouse = new Vector2(_currentMouseState.X + screenGameFieldPosition.X, _currentMouseState.Y + screenGameFieldPosition.Y);
            IntPoint startTile = GetPlacingStartTile(globalMouse);
            Color color = CanPlacePrefab(map, _placingPrefab, startTile) ? Color.White : Color.White * 0.5f;
            _placingPrefab.Draw(spriteBatch, startTile.X * Map.TILE_WIDTH - screenGameFieldPosition.X, startTile.Y * Map.TILE_HEIGHT - screenGameFieldPosition.Y, color, Matrix.Identity);
        }
        #endregion

        /// <summary>
        /// Forgets the session's input when the game state ends.
        /// </summary>
        public static void CleanUp()
        {
            _grabbedItem = null;
            _grabbedItemContainer = null;
            _draggedElement = null;
            _placingPrefab = null;
            _inputState = InputState.NORMAL;
            _chatHud = null;
            EventInput.CharEntered -= CharEntered;
            EventInput.KeyDown -= KeyDown;
        }
    }
}
