/*
 * Rectangle-bounded list of inventory items, used to count and remove items of a given material or
 * item type. CountMatching stores the total Amount of matching items in NumMatching instead of
 * returning it, so callers read NumMatching after the call. RemoveMatching takes items out of this
 * list and the given parent Container together, keeping both in step.
 */
using System.Collections.Generic;
using SpaceGame.Items;
using SpaceGame.Containers;
using SpaceGame.Types;
using Microsoft.Xna.Framework;

namespace SpaceGame.UI
{
    class SubContainer
    {
        private List<InventoryItem> _contents = new List<InventoryItem>();
        private Rectangle _bounds;
        private int _numMatching;

        public SubContainer(Rectangle bounds)
        {
            _bounds = bounds;
        }

        public List<InventoryItem> Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        public void AddItem(InventoryItem item)
        {
            _contents.Add(item);
        }

        public void RemoveItem(InventoryItem item)
        {
            _contents.Remove(item);
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        /// <summary>
        /// Sums Amount, not the number of items, over every matching item; an empty list gives 0.
        /// </summary>
        public void CountMatching(MaterialType2 materialType)
        {
            _numMatching = 0;
            foreach (InventoryItem curItem in _contents)
            {
                if (curItem.MaterialType == materialType)
                {
                    _numMatching += curItem.Amount;
                }
            }
        }

        public void CountMatching(InventoryItemType itemType)
        {
            _numMatching = 0;
            foreach (InventoryItem curItem in _contents)
            {
                if (curItem.NewInventoryItemType == itemType)
                {
                    _numMatching += curItem.Amount;
                }
            }
        }

        public int NumMatching
        {
            get { return _numMatching; }
            set { _numMatching = value; }
        }

        public void RemoveMatching(MaterialType2 materialType, int numToRemove, Container parentContainer)
        {
            // Walking from the end means removing an item does not shift the indices still to be
            // visited.
            int i = _contents.Count;
            for (int c = i - 1; c >= 0; c--)
            {
                InventoryItem curItem = _contents[c];
                if (curItem.MaterialType == materialType)
                {
                    // A whole stack is removed when it holds one item or no more than is left to
                    // take; otherwise the stack shrinks and the request is met. For example, with
                    // stacks of 5 and 3 and a request for 4, the 3 is removed, then 1 comes off
                    // the 5, leaving 4.
                    if (curItem.Amount == 1)
                    {
                        RemoveItem(curItem);
                        parentContainer.RemoveItem(curItem);
                        numToRemove--;
                    }
                    else if (curItem.Amount <= numToRemove)
                    {
                        RemoveItem(curItem);
                        parentContainer.RemoveItem(curItem);
                        numToRemove -= curItem.Amount;
                    }
                    else
                    {
                        curItem.Amount -= numToRemove;
                        numToRemove = 0;
                    }
                }
                // If fewer matching items exist than requested, the loop simply ends after
                // removing all of them.
                if (numToRemove <= 0)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Same removal as the material overload, but matched by item type.
        /// </summary>
        public void RemoveMatching(InventoryItemType itemType, int numToRemove, Container parentContainer)
        {
            int i = _contents.Count;
            for (int c = i - 1; c >= 0; c--)
            {
                InventoryItem curItem = _contents[c];
                if (curItem.NewInventoryItemType == itemType)
                {
                    if (curItem.Amount == 1)
                    {
                        RemoveItem(curItem);
                        parentContainer.RemoveItem(curItem);
                        numToRemove--;
                    }
                    else if (curItem.Amount <= numToRemove)
                    {
                        RemoveItem(curItem);
                        parentContainer.RemoveItem(curItem);
                        numToRemove -= curItem.Amount;
                    }
                    else
                    {
                        curItem.Amount -= numToRemove;
                        numToRemove = 0;
                    }
                }
                if (numToRemove <= 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// These read and write single fields of the bounds rectangle.
        /// </summary>
        public int X
        {
            get { return _bounds.X; }
            set { _bounds.X = value; }
        }
        public int Y
        {
            get { return _bounds.Y; }
            set { _bounds.Y = value; }
        }
        public int Width
        {
            get { return _bounds.Width; }
            set { _bounds.Width = value; }
        }
        public int Height
        {
            get { return _bounds.Height; }
            set { _bounds.Height = value; }
        }
    }
}
