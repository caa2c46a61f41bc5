using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    /// <summary>
    /// Shell for the flare gun; it fires a plain Flare.
    /// </summary>
    class FlareGunShell : Ammo
    {
        private static string _itemTextureName = "ammo_flaregun";

        public FlareGunShell()
            : base(_itemTextureName)
        {
            Name = "Flare Gun Shell";
            NewInventoryItemType = InventoryItemType.FLARE_GUN_SHELL;
        }
    }
}
