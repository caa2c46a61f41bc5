using System;
using SpaceGame.Entities.HeldItems.Guns;

namespace SpaceGame.Entities.Items.HeldItems.Guns
{
    /// <summary>
    /// A gun that runs on the holder's energy instead of ammo: a shot needs the fire delay to have
    /// passed and EnergyCostPerShot energy, which the weapon takes with TakeEnergy.
    /// </summary>
    class EnergyWeapon : Gun
    {
        private float _energyCostPerShot;

        public EnergyWeapon(String name, String gunItemTextureName)
            : base(name, gunItemTextureName)
        {
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            if (_curFireTime < _fireDelay)
            {
                return false;
            }
            return playerEntity.Energy >= EnergyCostPerShot;
        }

        protected void TakeEnergy(PlayerEntity playerEntity)
        {
            playerEntity.Energy -= EnergyCostPerShot;
        }

        public float EnergyCostPerShot
        {
            get { return _energyCostPerShot; }
            set { _energyCostPerShot = value; }
        }
    }
}
