/*
 * Describes a stackable inventory item built from an item texture's bounds at position (0, 0). It
 * exposes shot, colliding and attached flags and a Projectile reference through plain get/set
 * properties with no logic. The constructor also sets MULTIPLE_QUANTITY_SHIFT to 3.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class Ammo : InventoryItem
    {
        private AmmoType _ammoType;
        public bool _isColliding;
        public bool _isAttached;
        protected Projectile _projectile;

        public Ammo(String ammoItemTextureName)
            : base(0, 0, ContentHandler.GetItemTextureBounds(ammoItemTextureName))
        {
            this.MULTIPLE_QUANTITY_SHIFT = 3;
            this.Stackable = true;
        }

        public bool Shot
        {
            get { return this._shot; }
            set { this._shot = value; }
        }

        public bool IsColliding
        {
            get { return this._isColliding; }
            set { this._isColliding = value; }
        }

        public bool IsAttached
        {
            get { return this._isAttached; }
            set { this._isAttached = value; }
        }

        public Projectile Projectile
        {
            get { return this._projectile; }
            set { this._projectile = value; }
        }
    }
}
