/*
 * Defines a flippable wooden chair. Using it sends the player toward the chair, reaching it seats
 * a player with the "sit" pose, and removing it from the map stands its occupant up.
 */
using SpaceGame.Items;
using SpaceGame.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Furniture {
    class WoodChair : FurnitureItem {

        public WoodChair() : base("wooden_chair") {
            NewInventoryItemType = InventoryItemType.CHAIR_WOOD;
            IsFlippable = true;
            this.UseAnimationOffset = new Vector2(-3, 0);
        }

        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            // Base use runs first, then the player moves toward the chair; seating happens later
            // in Reached.
            playerEntity.MoveToEntityDynamic(this);
        }

        public override void Reached(Entity entity)
        {
            // Entities that are not players reach the chair without effect.
            if (entity is PlayerEntity) {
                PlayerEntity playerEntity = (PlayerEntity)entity;
                playerEntity.Sit(this, "sit");
            }
        }

        public override void RemovedFromWorld(Map map)
        {
            base.RemovedFromWorld(map);
            // Only a player occupant is stood up; other occupants are left as they are.
            if (EntitySittingOnMe is PlayerEntity) {
                PlayerEntity playerEntity = EntitySittingOnMe as PlayerEntity;
                playerEntity.Stand();
            }
        }
    }
}
