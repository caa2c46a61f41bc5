using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Entities;

using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class Ammo_9mm : Ammo
    {
        static string _itemTextureName = "ammo_9mm";
        static string _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";

        public Ammo_9mm()
            : base(_itemTextureName)
        {
            Name = "9mm Ammo";
            NewInventoryItemType = InventoryItemType.AMMO_9MM;

            // A placeholder round with zero position and size and no owner. Inventory collections
            // read the projectile's name from it.
            Projectile = new Round_9mm(0, 0, 0, 0, 0, null); // HAAAACK BECAUSE PROJECTILE ISNT AN INVENTORY ITEM BUT WE WANT TO SHOW ITS NAME ON AN INV COLLECTION?
        }
    }
}
