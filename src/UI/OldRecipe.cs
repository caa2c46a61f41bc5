/*
 * Holds a crafting recipe as a result name and count plus parallel lists of component names and
 * required amounts. Matches checks an inventory list against every component, and the Requires
 * methods test whether an item's name is among the components.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SpaceGame.Items;

namespace SpaceGame.UI
{
    class OldRecipe
    {
        private string _resultName;
        private int _resultNum;
        private string _category;

        /// <summary>
        /// Parallel lists that share an index per component; AddComponent appends to both, which
        /// keeps them the same length, as Matches requires.
        /// </summary>
        private List<string> _componentNames = new List<string>();
        private List<int> _componentAmounts = new List<int>();

        public void AddComponent(string name, int num)
        {
            _componentNames.Add(name);
            _componentAmounts.Add(num);
        }

        public void SetResult(string name, int num)
        {
            _resultName = name;
            _resultNum = num;
        }

        public string GetResultName()
        {
            return _resultName;
        }

        /// <summary>
        /// Returns the recipe's own list object, so changes made by a caller change the recipe.
        /// </summary>
        public List<string> getComponentNames()
        {
            return _componentNames;
        }

        public List<int> getComponentNums()
        {
            return _componentAmounts;
        }

        public int getResultNum()
        {
            return _resultNum;
        }


        public bool Matches (List<InventoryItem> items)
        {
            for (int i = 0; i < _componentNames.Count; i++)
            {
                string name = _componentNames[i];
                int num = _componentAmounts[i];

                // Each InventoryItem with a matching name counts as one, whatever quantity it
                // holds: needing 3 while the list has 2 matching entries returns false. A recipe
                // with no components matches any list, including an empty one.
                int numInList = items.Count(item => item.Name == name);
                if (numInList < num)
                {
                    return false;
                }
            }

            return true;
        }

        public bool RequiresItem(InventoryItem item)
        {
            return _componentNames.Any(name => name == item.Name);
        }

        public int RequiresNumItem(InventoryItem item)
        {
            // Counts component entries with this name, not their amounts: a single entry requiring
            // 5 returns 1.
            return _componentNames.Count(name => name == item.Name);
        }
    }
}
