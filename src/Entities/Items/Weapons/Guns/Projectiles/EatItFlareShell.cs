using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    /// <summary>
    /// Shell for the flare gun; it fires an EatItFlare.
    /// </summary>
    class EatItFlareShell : Ammo
    {
        private static string _itemTextureName = "ammo_flaregun_eatit";

        public EatItFlareShell()
            : base(_itemTextureName)
        {
            Name = "Eat-It Flare Shell";
            NewInventoryItemType = InventoryItemType.EAT_IT_FLARE_SHELL;
        }
    }
}
