/*
 * Defines a placeable armor locker drawn from the open-locker texture. It has three custom item
 * collision rectangles, each 53 by 10 at x 4, at heights 36, 78 and 113, and it caches the open
 * sprite bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
  class ArmorLocker : FurnitureItem
  {
    private bool _open = false;
    private Rectangle _openSpriteBounds;

    public ArmorLocker() : base("tech_armorlocker_open")
    {
      Name = "Armor Locker";
      Description = "A steel armor locker.";
      HasCustomItemCollisions = true;

      NewInventoryItemType = InventoryItemType.TECH_ARMOR_LOCKER;

      _itemCollisionRects.Add(new Rectangle(4, 36, 53, 10));
      _itemCollisionRects.Add(new Rectangle(4, 78, 53, 10));
      _itemCollisionRects.Add(new Rectangle(4, 113, 53, 10));

      _openSpriteBounds = ContentHandler.GetItemTextureBounds("tech_armorlocker_open");
    }
  }
}
