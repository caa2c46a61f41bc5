/*
 * Consumable material item whose icon comes from the item texture bounds for its name. Each Use
 * consumes one unit: a stack above 1 loses one, and using the last unit removes the item.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Containers;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.UI;
using SpaceGame.Utils;
using SpaceGame.XML;

namespace SpaceGame.Entities.Items.Materials
{
    class Fruit : InventoryItem
    {
        public Fruit(float locX, float locY, string name) :
            base(locX, locY, ContentHandler.GetItemTextureBounds(name))
        {
        }
        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            // An amount of 1 or less removes the item instead of counting down to 0.
            if (Amount > 1)
            {
                --Amount;
            }
            else
            {
                RemoveSelf();
            }
        }
    }
}
