/*
 * Sittable toilet furniture. Use sends the player walking to it, Reached seats a player who
 * arrives, and removing it from the world stands up a seated player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Mobs;
using SpaceGame.Types;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Crafting;


namespace SpaceGame.Entities.Items.Furniture
{
	class TechToilet : FurnitureItem
	{
		public TechToilet()
            : base("tech_toilet")
		{
			Name = "Tech Toilet";
			Description = "An.";
			this.NewInventoryItemType = InventoryItemType.TECH_TOILET;
			this.HasCustomItemCollisions = true;
			// One custom collision rectangle in local coordinates: x 35, y 0, 15 wide, 7 tall.
			_itemCollisionRects.Add( new Rectangle( 35, 0, 15, 7 ) );
			IsFlippable = true;
			UseAnimationOffset = new Vector2( -3, 0 );
		}	

		public override void Use( PlayerEntity playerEntity )
		{
			base.Use( playerEntity );

			playerEntity.MoveToEntityDynamic( this );
		}

		/// <summary>
		/// Only a PlayerEntity is seated; any other arriving entity is ignored.
		/// </summary>
		public override void Reached( Entity entity )
		{
			if( entity is PlayerEntity )
			{
				PlayerEntity playerEntity = (PlayerEntity)entity;
				playerEntity.Sit( this, "sit" );
			}
		}
		
		public override void RemovedFromWorld( Map map )
		{
			base.RemovedFromWorld( map );

			// Standing the player up keeps them from staying seated on an item that has left the
			// map.
			if( this.EntitySittingOnMe is PlayerEntity )
			{
				PlayerEntity playerEntity = this.EntitySittingOnMe as PlayerEntity;
				playerEntity.Stand();
			}
		}
	}
}
