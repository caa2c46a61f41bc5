/*
 * Models an on-screen container window that holds inventory items at local pixel positions inside
 * a rectangular item area, with nested containers reached through container items. Items enter
 * through the Add methods, which link the item to this container and, when the chain of parent
 * containers ends at an Inventory, pass it to that inventory's ammo tracking; RemoveItem reverses
 * this. List order is also stacking order: moveItem pushes an item to the end, Draw paints in list
 * order, and the point queries search from the end, so the last item is on top and is hit first. A
 * static dictionary maps integer IDs to containers through the ContainerID setter.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Entities;
using SpaceGame.Utils;
using SpaceGame.XML;
using SpaceGame.UI;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.UI.Containers;
using SpaceGame.UI.Gumps;

namespace SpaceGame.Containers
{
    class Container : UIElement
    {
        /// <summary>
        /// Items held directly by this container; later entries draw over earlier ones.
        /// </summary>
        protected List<InventoryItem> _contents;
        // The bounds of the container that may hold physical items.
        protected Rectangle _itemBounds;
        public Texture2D _entitySpriteSheet;
        public Texture2D _manCompiled;
        /// <summary>
        /// The item that stands for this container inside its parent; GetRootContainer climbs
        /// through it.
        /// </summary>
        InventoryItem _item;
        Vector2 _closeButtonCenter;
        float _closeButtonRadius;
        /// <summary>
        /// Key of this container in _containerByIdDict; change it only through ContainerID so the
        /// dictionary stays in step.
        /// </summary>
        int _containerId;
        static string _containerRootTexturePath = "Sprites/ContainerGumps/";
        /// <summary>
        /// Counter used by the config constructor; each such container takes the current value and
        /// then increments it, so the first one gets 0.
        /// </summary>
        static int _nextContainerId = 0;
        public static Dictionary<int, Container> _containerByIdDict = new Dictionary<int, Container>();

        /// <summary>
        /// Texture, item area and close button come from the named config entry, and the size
        /// equals the full texture. The container then takes the next counter value and registers
        /// itself through ContainerID.
        /// </summary>
        public Container(int posX, int posY, string configName)
            :base(posX, posY)
        {
            ContainerConfigData data = Config.GetContainerConfigData(configName);
            _texture = ContentHandler.GetTexture(_containerRootTexturePath + data.TextureName);
            _spriteBounds = _texture.Bounds;
            _width = (int)_spriteBounds.Width;
            _height = (int)_spriteBounds.Height;
            _itemBounds = data.ItemBounds;
            CloseButtonCenter = data.CloseButtonCenter;
            CloseButtonRadius = data.CloseButtonRadius;
            _entitySpriteSheet = ContentHandler.GetTexture("entitySpriteSheet");
            _manCompiled = ContentHandler.GetTexture("Animations/Man/_manCompiled");
            _contents = new List<InventoryItem>();
            ContainerID = _nextContainerId;
            _nextContainerId++;
        }

        /// <summary>
        /// The spriteBounds argument goes to the base, but size is then reset from the whole
        /// texture bounds. No counter value is taken, so _containerId stays 0 and this constructor
        /// does not register the instance; _itemBounds keeps its default until ItemBounds is set.
        /// </summary>
        public Container(int posX, int posY, Texture2D texture, Rectangle spriteBounds) : base (posX, posY, texture, spriteBounds)
        {
            _spriteBounds = texture.Bounds;
            _width = (int)_spriteBounds.Width;
            _height = (int)_spriteBounds.Height;
            _entitySpriteSheet = ContentHandler.GetTexture("entitySpriteSheet");
            _manCompiled = ContentHandler.GetTexture("Animations/Man/_manCompiled");
            _contents = new List<InventoryItem>();
        }

        /// <summary>
        /// Draws the background, then every content item in list order except the passed one;
        /// passing null draws them all. It opens and closes its own SpriteBatch pass, so it must be
        /// called outside another Begin/End pair.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(_texture, new Vector2(_x, _y), _spriteBounds, Color.White);

            foreach (InventoryItem inventoryItem in _contents)
            {
                if (inventoryItem != item)
                {
                    inventoryItem.Draw(spriteBatch, this);
                }
            }

            spriteBatch.End();
        }
        public virtual void GrabbedItem(InventoryItem item)
        {
            // Override to do these things.
        }

        // Allows the added items to remain at their local positions
        public virtual void AddItem(InventoryItem item)
        {
            // The item has to be in _contents and linked to this container before moveItem runs,
            // because moveItem clamps its stored local position into the item area and moves it to
            // the top of the list.
            _contents.Add(item);
            item.SetContainer(this);

            // Ammo bookkeeping happens only when the parent chain ends at an Inventory; other
            // roots, such as crafting windows, skip it.
            Container rootContainer = GetRootContainer();
            if (rootContainer is Inventory)
            {
                Inventory inv = rootContainer as Inventory;
                inv.HandleAddAmmo(item);
            }

            moveItem(item, item.LocalX, item.LocalY);
        }

        /// <summary>
        /// Runs the same steps as AddItem, in the same order.
        /// </summary>
        public virtual void AddItemClean(InventoryItem item)
        {
            _contents.Add(item);
            item.SetContainer(this);

            Container rootContainer = GetRootContainer();
            if (rootContainer is Inventory)
            {
                Inventory inv = rootContainer as Inventory;
                inv.HandleAddAmmo(item);
            }

            moveItem(item, item.LocalX, item.LocalY);
        }

        /// <summary>
        /// Places the item at a random spot inside the item area. Random.Next excludes its upper
        /// bound, so with X=10, Width=100 and an item 20 wide, lowX=10 and highX=90 give an x from
        /// 10 to 89. It sets LocalX/LocalY directly and does not call moveItem, so the item is
        /// appended without clamping.
        /// </summary>
        public virtual void AddItemRandom(InventoryItem item)
        {
            int lowX = _itemBounds.X;
            int highX = _itemBounds.X + _itemBounds.Width - item.Width;
            int lowY = _itemBounds.Y;
            int highY = _itemBounds.Y + _itemBounds.Height - item.Height;

            // An item as wide as the area or wider gets lowX == highX; Next(a, a) returns a, so x
            // is pinned to the area's left edge.
            if (highX <= lowX)
            {
                lowX = _itemBounds.X;
                highX = lowX;
            }

            // A too-tall item is pinned so its bottom meets the area's bottom, which puts its top
            // above _itemBounds.Y when it is taller than the area.
            if (highY <= lowY)
            {
                lowY = _itemBounds.Y + _itemBounds.Height - item.Height;
                highY = lowY;
            }

            int localX = MathUtils.random.Next(lowX, highX);
            int localY = MathUtils.random.Next(lowY, highY);

            item.LocalX = localX;
            item.LocalY = localY;

            _contents.Add(item);
            item.SetContainer(this);

            Container rootContainer = GetRootContainer();
            if (rootContainer is Inventory)
            {
                Inventory inv = rootContainer as Inventory;
                inv.HandleAddAmmo(item);
            }
        }
        /// <summary>
        /// A stackable item is merged into the first item with the same name, found here or in
        /// nested containers, and its Amount is added to that item; the passed item is not added
        /// anywhere. For example, adding 5 to a matched stack of 12 leaves 17. Non-stackable items,
        /// and items with no match, go to AddItemRandom.
        /// </summary>
        public virtual void AddItemAutoStack(InventoryItem item)
        {
            if (item.Stackable)
            {
                InventoryItem matchingItem = FindMatchingItem(item.Name);
                if (matchingItem != null)
                {
                    // The player's inventory total for the matched item's type is raised too, but
                    // only when a combined entry exists and this container's root is an Inventory.
                    CombinedAmmo ca = SpaceGame._playerEntity.GetInventory().GetCombinedAmmo(matchingItem.NewInventoryItemType);
                    if (ca != null && GetRootContainer() is Inventory)
                    {
                        ca.TotalQuantity += item.Amount;
                    }
                    matchingItem.Amount = matchingItem.Amount + item.Amount;
                    return;
                }
            }

            AddItemRandom(item);
        }
        /// <summary>
        /// Detaches the item from the container it actually sits in, which can be a nested one
        /// rather than this. A removed container item also has its window closed. This container's
        /// root, not the item's former container, decides whether ammo is removed.
        /// </summary>
        public virtual void RemoveItem(InventoryItem item)
        {
            if (item.getContainer() != null)
            {
                item.getContainer()._contents.Remove(item);
            }
            item.SetContainer(null);
            if (item is ContainerItem)
            {
                ContainerItem containerItem = (ContainerItem)item;
                containerItem.GetContainerUI().Close(SpaceGame._hud);
            }

            Container rootContainer = GetRootContainer();
            if (rootContainer is Inventory)
            {
                Inventory inv = rootContainer as Inventory;
                inv.HandleRemoveAmmo(item);
            }
        }

        /// <summary>
        /// Climbs from this container through each physical item to the container holding it, and
        /// stops at the first container of one of the listed window types. If the chain runs out
        /// first, the last container reached is returned, so the result is never null.
        /// </summary>
        public Container GetRootContainer()
        {
            Container container = this;
            Container lastContainer = container;
            while (container != null)
            {
                if (container is Inventory
                    || container is GUMP_SmeltingFurnace
                    || container is oldCraftingWindow
                    || container is UI.Containers.CargoHoldContainer
                    || container is UI.Containers.CreativeContainer
                    || container is CraftingWindow
                    || container is BuildWindow)
                {
                    lastContainer = container;
                    break;
                }

                lastContainer = container;
                container = container.GetPhysicalItem().getContainer();
            }

            return lastContainer;
        }
        public void SetPhysicalItem(InventoryItem item)
        {
            _item = item;
        }
        public InventoryItem GetPhysicalItem()
        {
            return _item;
        }
        /// <summary>
        /// Finds the topmost item under a screen point by scanning from the end of the list. The
        /// strict comparisons leave out the box's edge pixels, and IsItemAtPoint then rejects
        /// transparent pixels. Returns null when no item matches.
        /// </summary>
        public InventoryItem getInventoryItemAtPoint(int x, int y)
        {
            int count = _contents.Count();
            for (int i = 0; i < count; ++i)
            {
                InventoryItem item = _contents[count - 1 - i];
                if (x > X + item.LocalX
                    && x < X + item.LocalX + item.Width
                    && y > Y + item.LocalY
                    && y < Y + item.LocalY + item.Height
                    && IsItemAtPoint(item, x, y))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search, but it passes over ignoreItem so the item beneath it can be found.
        /// </summary>
        public InventoryItem getInventoryItemAtPoint(int x, int y, InventoryItem ignoreItem)
        {
            int count = _contents.Count();
            for (int i = 0; i < count; ++i)
            {
                InventoryItem item = _contents[count - 1 - i];
                if (item != ignoreItem
                    && x > X + item.LocalX
                    && x < X + item.LocalX + item.Width
                    && y > Y + item.LocalY
                    && y < Y + item.LocalY + item.Height
                    && IsItemAtPoint(item, x, y))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Clamps the requested local position so the item sits inside the item area, then moves
        /// the item to the end of Contents so it draws on top and is hit first. Example: with area
        /// X=10, Width=100 and an item 20 wide, x=95 gives 95+20=115 &gt; 110, so x becomes 90.
        /// </summary>
        public virtual void moveItem(InventoryItem item, int localX, int localY)
        {
            if (localX < _itemBounds.X)
            {
                localX = _itemBounds.X;
            }
            else if (localX + item.Width > _itemBounds.X + _itemBounds.Width)
            {
                localX = _itemBounds.Width + _itemBounds.X - item.Width;
            }

            if (localY < _itemBounds.Y)
            {
                localY = _itemBounds.Y;
            }
            else if (localY + item.Height > _itemBounds.Y + _itemBounds.Height)
            {
                localY = _itemBounds.Height + _itemBounds.Y - item.Height;
            }

            // For an item taller than the area, bottom alignment overrides the top clamp, so the
            // item's bottom edge lines up with the area's bottom.
            if (item.Height > _itemBounds.Height)
            {
                localY = _itemBounds.Y + _itemBounds.Height - item.Height;
            }

            item.LocalX = localX;
            item.LocalY = localY;

            // Remove then Add moves an item already in the list to its end; an item not yet in the
            // list is simply appended.
            Contents.Remove(item);
            Contents.Add(item);
        }

        /// <summary>
        /// Closes the windows of directly held container items, and each of those closes its own
        /// nested ones. Then it marks this container dead; the entry in _containerByIdDict is left
        /// as it is.
        /// </summary>
        public void Close(Hud hud)
        {
            foreach (InventoryItem item in _contents)
            {
                if (item is ContainerItem)
                {
                    ContainerItem containerItem = (ContainerItem)item;
                    containerItem.GetContainerUI().Close(hud);
                }
            }
            IsDead = true;
        }

        /// <summary>
        /// Pixel-accurate test of whether a screen point hits a drawn part of the item. The point
        /// is converted to item-local coordinates, mirrored for flipped items and offset into the
        /// item's sprite-sheet rectangle, and the single texel there is read. The texture size
        /// check keeps this first read inside the texture.
        /// </summary>
        public bool IsItemAtPoint(InventoryItem item, int screenX, int screenY)
        {
            IntPoint localPoint = new IntPoint((int)(screenX - X - item.LocalX), (int)(screenY - Y - item.LocalY));
            if (item.isFlipped)
            {
                localPoint.X = item.Width - localPoint.X;
            }

            uint[] pixel = new uint[1];
            Color color;

            if (item.Texture.Width > localPoint.X + item.SpriteBounds.X && item.Texture.Height > localPoint.Y + item.SpriteBounds.Y)
            {
                item.Texture.GetData<uint>(0, new Rectangle(localPoint.X + item.SpriteBounds.X, localPoint.Y + item.SpriteBounds.Y, 1, 1), pixel, 0, 1);

                 // Splits the packed pixel into its four bytes. The float Color constructor clamps
                 // values above 1, so any alpha byte from 1 to 255 gives a nonzero A and only 0
                 // gives A == 0.
                 color = new Color((float)(pixel[0] & 0x000000FF),
                                            (float)((pixel[0] & 0x0000FF00) >> 8),
                                            (float)((pixel[0] & 0x00FF0000) >> 16),
                                            (float)((pixel[0] & 0xFF000000) >> 24));

                if (color.A > 0)
                {
                    return true;
                }
            }

            // When Amount is above 1, a second sample is taken with the point moved left by
            // MULTIPLE_QUANTITY_SHIFT, so pixels that far to the right of the sprite also count as
            // hits.
            if (item.Amount > 1)
            {
                localPoint = new IntPoint((int)(screenX - item.MULTIPLE_QUANTITY_SHIFT - X - item.LocalX), (int)(screenY - Y - item.LocalY));
                if (item.isFlipped)
                {
                    localPoint.X = item.Width - localPoint.X;
                }

                // Returns false when the shifted local x is negative, meaning the point lies left
                // of the sprite rectangle.
                if (localPoint.X + item.SpriteBounds.X < item.SpriteBounds.X)
                {
                    return false;
                }
                item.Texture.GetData<uint>(0, new Rectangle(localPoint.X + item.SpriteBounds.X, localPoint.Y + item.SpriteBounds.Y, 1, 1), pixel, 0, 1);

                color = new Color((float)(pixel[0] & 0x000000FF),
                                            (float)((pixel[0] & 0x0000FF00) >> 8),
                                            (float)((pixel[0] & 0x00FF0000) >> 16),
                                            (float)((pixel[0] & 0xFF000000) >> 24));

                if (color.A > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public List<InventoryItem> Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        /// <summary>
        /// Takes one unit of the first item named itemName, checking direct non-container items
        /// before nested containers, each in list order. A stackable item with Amount above 1 loses
        /// one unit and the same instance, still in the container, is returned; any other match is
        /// removed and returned. Container items are never taken, and null means no match at any
        /// depth.
        /// </summary>
        public InventoryItem TakeItem(string itemName)
        {
            List<ContainerItem> containers = new List<ContainerItem>();

            foreach (InventoryItem item in Contents)
            {
                if (item is ContainerItem)
                {
                    ContainerItem containerItem = (ContainerItem)item;
                    containers.Add(containerItem);
                }
                else if (item.Name == itemName)
                {
                    if (item.Stackable)
                    {
                        if (item.Amount > 1)
                        {
                            item.Amount = item.Amount - 1;
                            return item;
                        }
                    }
                    // Returning right after Remove keeps the foreach from advancing over the
                    // changed list, which would throw.
                    Contents.Remove(item);
                    return item;
                }
            }

            foreach (ContainerItem containerItem in containers)
            {
                InventoryItem grabbedItem = containerItem.GetContainerUI().TakeItem(itemName);
                if (grabbedItem != null)
                {
                    return grabbedItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first non-container item of the given type, checking direct contents before
        /// descending into nested containers in order; returns null when none is found at any
        /// depth.
        /// </summary>
        public InventoryItem FindMatchingItem(InventoryItemType itemType)
        {
            List<ContainerItem> containers = new List<ContainerItem>();

            foreach (InventoryItem item in Contents)
            {
                if (item is ContainerItem)
                {
                    ContainerItem containerItem = (ContainerItem)item;
                    containers.Add(containerItem);
                }
                else if (item.NewInventoryItemType == itemType)
                {
                    return item;
                }
            }

            foreach (ContainerItem containerItem in containers)
            {
                InventoryItem grabbedItem = containerItem.GetContainerUI().FindMatchingItem(itemType);
                if (grabbedItem != null)
                {
                    return grabbedItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Same search, matching by Name.
        /// </summary>
        public InventoryItem FindMatchingItem(string itemName)
        {
            List<ContainerItem> containers = new List<ContainerItem>();

            foreach (InventoryItem item in Contents)
            {
                if (item is ContainerItem)
                {
                    ContainerItem containerItem = (ContainerItem)item;
                    containers.Add(containerItem);
                }
                else if (item.Name == itemName)
                {
                    return item;
                }
            }

            foreach (ContainerItem containerItem in containers)
            {
                InventoryItem grabbedItem = containerItem.GetContainerUI().FindMatchingItem(itemName);
                if (grabbedItem != null)
                {
                    return grabbedItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search, matching by reference, so it shows whether this exact item sits here or in
        /// any nested container.
        /// </summary>
        public InventoryItem FindMatchingItem(InventoryItem itemToMatch)
        {
            List<ContainerItem> containers = new List<ContainerItem>();

            foreach (InventoryItem item in Contents)
            {
                if (item is ContainerItem)
                {
                    ContainerItem containerItem = (ContainerItem)item;
                    containers.Add(containerItem);
                }
                else if (item == itemToMatch)
                {
                    return item;
                }
            }

            foreach (ContainerItem containerItem in containers)
            {
                InventoryItem grabbedItem = containerItem.GetContainerUI().FindMatchingItem(itemToMatch);
                if (grabbedItem != null)
                {
                    return grabbedItem;
                }
            }
            return null;
        }
        public Vector2 CloseButtonCenter
        {
            get { return _closeButtonCenter; }
            set { _closeButtonCenter = value; }
        }

        public float CloseButtonRadius
        {
            get { return _closeButtonRadius; }
            set { _closeButtonRadius = value; }
        }
        public Rectangle ItemBounds
        {
            get { return _itemBounds; }
            set { _itemBounds = value; }
        }

        /// <summary>
        /// The setter keeps _containerByIdDict in step. The old key is dropped only if it still
        /// maps to this container, any other container under the new key is evicted, and this one
        /// is added. Example: A has 3 and B has 5; setting A to 5 removes key 3, drops B and maps 5
        /// to A, which leaves B unregistered.
        /// </summary>
        public int ContainerID
        {
            get { return _containerId; }
            set
            {
                if (_containerByIdDict.ContainsKey(_containerId) && _containerByIdDict[_containerId] == this)
                {
                    _containerByIdDict.Remove(_containerId);
                }
                _containerId = value;

                if (_containerByIdDict.ContainsKey(_containerId))
                {
                    _containerByIdDict.Remove(_containerId);
                }
                _containerByIdDict.Add(_containerId, this);
            }
        }
    }
}
