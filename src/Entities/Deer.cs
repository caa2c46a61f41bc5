/*
 * Deer mob that wanders, flees when hit and drops loot on death. An instance with PooBrain false
 * runs a timer-driven AI that chooses standing, walking left or right, or eating. PerformAction
 * applies the chosen action's movement and animation and broadcasts it through the server. Copies
 * built by NetworkDeserializeDeer have PooBrain set; they skip the AI and replay actions received
 * through NetworkDeserializeCurrentAction. When the server is running, damage from an entity makes
 * the deer run away from the damager, and death pops bones, raw meat and hides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Items;
using SpaceGame.Containers;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Effects.AnimatedSpriteFX;
using SpaceGame.Particles;
using Lidgren.Network;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities
{
	class Deer : RiggedMob
	{
		private int _noJumpTime = 0;
		/// <summary>
		/// Collects elapsed milliseconds; once it reaches _nextActionDelay a new action is picked
		/// and the timer restarts at zero.
		/// </summary>
		private int _nextActionTime = 0;
		/// <summary>
		/// Starts at 0, so the first AI update that is not held back on an edge picks an action
		/// right away (0 &gt;= 0).
		/// </summary>
		private int _nextActionDelay;
		private Vector2 _lastJumpPos = new Vector2(0, 0);
		private DeerAction _curAction;

		private float _walkSpeed = .25f;
		private float _runSpeed = 1f;

		/// <summary>
		/// Put on the animation player when damaged, so the flinch plays 3.5 times faster.
		/// </summary>
		private float _scaredAnimationSpeedMultiplier = 3.5f;


		public Deer() : base(52, 60, 8)
		{
			_livingEntityType = LivingEntityType.DEER;
			Name = "Deer";

			AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_idle"));
			AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_walk"));
			AddAnimation("run", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_run"));
			AddAnimation("eat", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_eat"));
			AddAnimation("flinch", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_flinch"));
			AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Deer/deer_death"));
			StartAnimation("stand");

			_speed = _walkSpeed;
			
			// Shifts the drawn animation 26 px right and 10 px down from whatever offset the base
			// constructor set.
			_animationOffsetX = _animationOffsetX + 26;
			_animationOffsetY = _animationOffsetY + 10;

			MaxHealth = 10f;
			BoundingRadiusRough = 64;
		}

		public override void Update( GameTime gameTime, Map map )
		{
			base.Update(gameTime, map);

			// A dying deer skips awareness and AI, so no new action overrides its death animation.
			if( Dying )
			{
				return;
			}
			
			UpdateAwareness( gameTime );

			if( !PooBrain )
			{
				UpdateWithAI(gameTime, map);
			}
			else
			{
				UpdatePooBrain(gameTime, map);
			}
			
			// After a one-off jump has landed and finished its transition, return to the
			// persistent animation; the flinch check below does the same.
			if( !_animationPlayer.Transitioning && _isOnGround && _animationPlayer.CurrentAnimation == "jump" )
			{
				ContinuePersistentAnimation();
			}

			if( !_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation == "flinch" )
			{
				ContinuePersistentAnimation();
			}
		}

		private void UpdateWithAI( GameTime gameTime, Map map )
		{
			bool stopMoving = false;

			if( _curAction == DeerAction.WALK_LEFT )
			{
				if( !_canMoveLeft )
				{
					stopMoving = true;
				}
			}

			else if( _curAction == DeerAction.WALK_RIGHT )
			{
				if( !_canMoveRight )
				{
					stopMoving = true;
				}
			}

			if( stopMoving )
			{
				// A walk blocked by terrain forces a fresh decision on this update by pushing the
				// timer up to the delay.
				_nextActionTime = _nextActionDelay;
			}

			_nextActionTime = _nextActionTime + gameTime.ElapsedGameTime.Milliseconds;

			bool update = true;
			// On an edge that is not a cliff, decisions are held back and the current action
			// simply continues.
			if( IsOnEdge && !IsOnCliff )
			{
				update = false;
			}
			if( update && _nextActionTime >= _nextActionDelay )
			{
				_nextActionTime = 0;

				// Only the NORMAL state picks random actions; in any other state, such as SCARED,
				// the current action continues while the timer still resets.
				if( AIState == AIState.NORMAL )
				{
					// Odds of each branch: stand 15%; of the other 85%, walk 85% (72.25% overall,
					// about 36.1% to each side) and eat 15% (12.75% overall). Random.Next(1000,
					// 2000) yields a delay of 1000 to 1999 ms.
					double chance = MathUtils.random.NextDouble();
					if( chance < .15 ) //Stand
					{	
						PerformAction( DeerAction.STAND );
						_nextActionDelay = MathUtils.random.Next( 1000, 2000 );
					}

					else
					{
						chance = MathUtils.random.NextDouble();
						if( chance < .85 ) //Walk Left/Right
						{
							chance = MathUtils.random.NextDouble();
							if( chance < .5 )
							{
								if( _canMoveLeft )
								{
									PerformAction( DeerAction.WALK_LEFT );
								}

								else
								{
									PerformAction( DeerAction.STAND );
								}
								_nextActionDelay = MathUtils.random.Next( 1000, 2000 );
							}

							else
							{
								if( _canMoveRight )
								{
									PerformAction( DeerAction.WALK_RIGHT );
								}

								else
								{
									PerformAction( DeerAction.STAND );
								}
								_nextActionDelay = MathUtils.random.Next( 1000, 2000 );
							}

						}

						else //Eat
						{
							PerformAction( DeerAction.EAT );
							_nextActionDelay = MathUtils.random.Next( 1000, 2000 );
						}
					}
				}
			}

			UpdateAction( map );
		}

		private void UpdatePooBrain( GameTime gameTime, Map map )
		{
			
		}
						
		public void UpdateAction ( Map map )
		{
			
		}
			
		/// <summary>
		/// Sets _curAction first so NetworkSerializeCurrentAction sends this action. Left moves use
		/// Direction -1 with the sprite unflipped, right moves Direction 1 flipped.
		/// </summary>
		private void PerformAction( DeerAction chickenAction )
		{
			_curAction = chickenAction;
			switch( chickenAction )
			{
				case DeerAction.WALK_LEFT:
					{
						Direction = -1;
						isFlipped = false;
						isMoving = true;
						Speed = _walkSpeed;
						PlayPersistentAnimation( "walk", .25f );
						break;
					}

				case DeerAction.WALK_RIGHT:
					{
						Direction = 1;
						isFlipped = true;
						isMoving = true;
						Speed = _walkSpeed;
						PlayPersistentAnimation( "walk", .25f );
						break;
					}

				case DeerAction.RUN_LEFT:
					{
						Direction = -1;
						isFlipped = false;
						isMoving = true;
						Speed = _runSpeed;
						PlayPersistentAnimation( "run", .25f );
						break;
					}

				case DeerAction.RUN_RIGHT:
					{
						Direction = 1;
						isFlipped = true;
						isMoving = true;
						Speed = _runSpeed;
						PlayPersistentAnimation( "run", .25f );
						break;
					}

				case DeerAction.STAND:
					{
						isMoving = false;
						PlayPersistentAnimation( "stand", .25f );
						break;
					}

				case DeerAction.EAT:
					{
						isMoving = false;	
						PlayAnimationOnce("eat", .25f ); 
						break;
					}
			}
			// Only instances with PooBrain false broadcast, so a replica replaying a received
			// action does not send it back out.
			if( !PooBrain ) SpaceGame._server.NEWSendLivingEntityAction( this );
		}			

		protected override void StartDeath()
		{
			base.StartDeath();
			isMoving = false;
			_animationPlayer.TransitionToAnimation( "die", .25f );

			//Loot drop
			if( SpaceGame._server._serverRunning )
			{
				// Random.Next has an exclusive upper bound: 0 to 2 bones, then 1 to 3 each of raw
				// meat and hides.
				int boneCount = MathUtils.random.Next( 0, 3 );
				for( int i = 0; i < boneCount; i++ )
				{
					InventoryItem boneItem = new MaterialBone();
                    // Each item pops from the deer's horizontal centre, lifted by its own height
                    // from the deer's bottom edge.
                    GetMap().PopItemAt(X + Width / 2, Y + Height - boneItem.Height, boneItem, 5f, 7f);
				}

				int rawMeatCount = MathUtils.random.Next( 1, 4 );
				for( int i = 0; i < rawMeatCount; i++ )
				{
					InventoryItem meatStackItem = new MaterialRawRedMeat();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - meatStackItem.Height, meatStackItem, 5f, 7f);
				}

				int hideCount = MathUtils.random.Next( 1, 4 );
				for( int i = 0; i < hideCount; i++ )
				{
					InventoryItem hideSingleItem = new MaterialHide();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - hideSingleItem.Height, hideSingleItem, 5f, 7f);
				}
			}
		}

		public override void NetworkSerialize( NetOutgoingMessage outmsg )
		{
			// Wire order is type byte, ID, X, Y. NetworkDeserializeDeer starts reading at the ID,
			// so the type byte must already have been consumed before it is called.
			outmsg.Write( (byte)LivingEntityType.DEER );
			outmsg.Write( LivingEntityID );
			outmsg.Write( X );
			outmsg.Write( Y );
		}

		public override void Damaged()
		{
			// Runs on every instance, so replicas flinch too; the flee reaction lives in
			// DamagedByEntity.
			_animationPlayer.PlaySpeedMultiplier = _scaredAnimationSpeedMultiplier;
			_animationPlayer.TransitionToAnimation( "flinch", .1f );
		}

		public override void DamagedByEntity( DynamicEntity entityDamager )
		{
			if( SpaceGame._server._serverRunning )
			{
				AIState = AIState.SCARED;

				// Flees away from the damager: a damager further left sends the deer right. An
				// equal X counts as not left, so the deer runs left.
				if( entityDamager.CurGlobalCenter.X < this.CurGlobalCenter.X )
				{
					PerformAction( DeerAction.RUN_RIGHT );
				}
				
				else
				{
					PerformAction( DeerAction.RUN_LEFT );
				}
			}
		}

		public static Deer NetworkDeserializeDeer( NetIncomingMessage inmsg )
		{
			int id;
			float x;
			float y;

			id = inmsg.ReadInt32();
			x = inmsg.ReadFloat();
			y = inmsg.ReadFloat();

			Deer deer = new Deer();
			deer.LivingEntityID = id;
			deer.X = x;
			deer.Y = y;
			// Marks the copy as a replica: it skips the AI and never broadcasts its own actions.
			deer.PooBrain = true;

			return deer;
		}

		public override void NetworkSerializeCurrentAction( NetOutgoingMessage outmsg )
		{
			// Sent as one byte, matching the byte cast back in NetworkDeserializeCurrentAction.
			outmsg.Write( (byte)_curAction );
		}
		public override void NetworkDeserializeCurrentAction( NetIncomingMessage inmsg )
		{
			DeerAction deerAction = (DeerAction)inmsg.ReadByte();
			// Going through PerformAction gives the replica the same direction, speed and
			// animation as the sender.
			PerformAction( deerAction );
		}
	}
}
