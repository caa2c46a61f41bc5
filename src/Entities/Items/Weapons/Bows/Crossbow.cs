using System;
using SpaceGame.Entities.HeldItems;

namespace SpaceGame.Entities.Items.Weapons.Bows
{
    /// <summary>
    /// Base for crossbows, which shoot bolts; the item popup shows its damage, reload speed and
    /// spread.
    /// </summary>
    class Crossbow : HeldItem
    {
        private float _reloadSpeed;
        /// <summary>
        /// In radians, as with the bow.
        /// </summary>
        private double _spread;

        public Crossbow(String itemName)
            : base(itemName)
        {
            Category = "Ranged";
            DisplayHUDAmmo = true;
        }

        public float ReloadSpeed
        {
            get { return _reloadSpeed; }
            set { _reloadSpeed = value; }
        }

        public double Spread
        {
            get { return _spread; }
            set { _spread = value; }
        }
    }
}
