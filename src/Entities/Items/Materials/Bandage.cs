/*
 * Defines a stackable bandage: each use consumes one from the stack and gives the player a
 * CHARGE_OVER_TIME status effect.
 */
namespace SpaceGame.Entities.Items.Materials
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.Entities.StatusEffects;
    using global::SpaceGame.Utils;
    using global::SpaceGame.Items;
	
    class Bandage : InventoryItem
    {
        public Bandage()
            : base(0, 0, ContentHandler.GetItemTextureBounds("bandages"))
        {
            Category = "Misc";
            Name = "Bandage";
            Description = "A simple bandage, used for treating minor wounds.";
            Stackable = true;
            this.NewInventoryItemType = InventoryItemType.BANDAGE;
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            // A stack above one loses a single bandage, and the last one removes the item. The
            // effect is applied in both cases.
            if (this.Amount > 1)
            {
                this.Amount--;
            }
            else
            {
                this.RemoveSelf();
            }
            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.CHARGE_OVER_TIME, 4000f, 5f));
        }
    }
}
