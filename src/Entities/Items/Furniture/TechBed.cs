/*
 * Defines a flippable bed. Using it sends the player walking to it, and once the player arrives
 * they sit with the "getInBed" animation. Removing the bed from the world makes a player still in
 * it stand.
 */
namespace SpaceGame.Entities.Items.Furniture
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.UI.Containers;
    using global::SpaceGame.Entities.Items.Furniture;
    using global::SpaceGame.Items;
	
    class TechBed : FurnitureItem
    {
        public TechBed()
            : base("techBed")
        {
            this.NewInventoryItemType = InventoryItemType.TECH_BED;
            IsFlippable = true;
            // The use animation is offset 64 units on X for this bed.
            UseAnimationOffset = new Vector2(64, 0);
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            playerEntity.MoveToEntityDynamic(this);
        }

        public override void Reached(Entity entity)
        {
            // Only a player sits; any other entity reaching the bed does nothing.
            if (entity is PlayerEntity)
            {
                PlayerEntity player = (PlayerEntity)entity;
                player.Sit(this, "getInBed");
            }
        }
        public override void RemovedFromWorld(Map map)
        {
            base.RemovedFromWorld(map);
            // This stands the player up so they are not left seated on a bed that is gone.
            if (EntitySittingOnMe is PlayerEntity)
            {
                PlayerEntity playerEntity = EntitySittingOnMe as PlayerEntity;
                playerEntity.Stand();
            }
        }
    }
}
