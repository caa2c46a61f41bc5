/*
 * A flippable chair: using it sends the player toward it, reaching it seats a player with the
 * "sit" animation, and removing it from the world makes any seated player stand up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechChair : FurnitureItem
    {
        public TechChair()
            : base("tech_chair")
        {
            Name = "Tech Chair";
            Description = "An.";
            NewInventoryItemType = InventoryItemType.TECH_CHAIR;
            IsFlippable = true;
            UseAnimationOffset = new Vector2(-3.0f, 0.0f);
        }

        /// <summary>
        /// After the base use runs, the player is moved toward the chair; the sitting happens
        /// later, in Reached.
        /// </summary>
        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            playerEntity.MoveToEntityDynamic(this);
        }

        /// <summary>
        /// Only player entities sit down; any other entity that reaches the chair is ignored.
        /// </summary>
        public override void Reached(Entity entity)
        {
            if (entity is PlayerEntity)
            {
                PlayerEntity playerEntity = (PlayerEntity)entity;
                playerEntity.Sit(this, "sit");
            }
        }

        /// <summary>
        /// After the base removal, a player still seated is made to stand, so they are not left
        /// sitting on a chair that is gone.
        /// </summary>
        public override void RemovedFromWorld(Map map)
        {
            base.RemovedFromWorld(map);
            if (EntitySittingOnMe is PlayerEntity)
            {
                PlayerEntity playerEntity = (EntitySittingOnMe as PlayerEntity);
                playerEntity.Stand();
            }
        }
    }
}
