using System;
using System.Collections.Generic;

namespace SpaceGame.Utils
{
    /// <summary>
    /// Picks from weighted choices: an item with weight 3 comes up three times as often as one with
    /// weight 1.
    /// </summary>
    class WeightedRandomization
    {
        /// <summary>
        /// Returns one item of a non-empty list. Items of weight 0 or less are never picked, unless
        /// no item has any weight; then every item is equally likely.
        /// </summary>
        public static IWeighted Choose(List<IWeighted> items, Random random)
        {
            int totalWeight = 0;
            foreach (IWeighted item in items)
            {
                if (item.Weight > 0)
                {
                    totalWeight += item.Weight;
                }
            }

            if (totalWeight == 0)
            {
                return items[random.Next(items.Count)];
            }

            // The roll lands in one item's share of the total, counted off in list order.
            int roll = random.Next(totalWeight);
            foreach (IWeighted item in items)
            {
                if (item.Weight <= 0)
                {
                    continue;
                }
                if (roll < item.Weight)
                {
                    return item;
                }
                roll -= item.Weight;
            }

            // Not reached: the roll is always below the total weight.
            return null;
        }
    }
}
