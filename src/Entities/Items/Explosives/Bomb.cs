using SpaceGame.Items;
using SpaceGame.Entities;
using ProjectMercury;
using SpaceGame.Particles;

using Microsoft.Xna.Framework;
using SpaceGame.Audio;

using SpaceGame.Containers;

namespace SpaceGame.Entities.Items.Explosives
{
    /// <summary>
    /// An item with a 3000 ms fuse. It explodes into the world, or into its holder when held in a
    /// player inventory.
    /// </summary>
    class Bomb : InventoryItem
    {
        ParticleEffect _particleEffect;
		ParticleEffect _particleEffectScreen;

        double _fuseTime = 3000.0; // HACK: this would ideally depend on the fuse perhaps as a param to the bomb blueprint (THIS IS MS!)
        double _curFuseTime = 0;
        bool _exploded;

        bool _fuseStarted;

        Vector2 _fuseStartOffset = new Vector2(21, 0);
        Vector2 _fuseEndOffset = new Vector2(17, 7);

        public Bomb(string imageName) : base (0, 0, ContentHandler.GetItemTextureBounds(imageName))
		{
			_particleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/lit_fuse");
			_particleEffectScreen = ParticleHandler.GetNextCachedParticleEffectScreenInstance("ParticleEffects/lit_fuse");
		}

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            HandleTiming(gameTime);
            HandleFuse(gameTime);
        }

        public override void UpdateInInventory(GameTime gameTime)
        {
            base.UpdateInInventory(gameTime);

            HandleTiming(gameTime);
            HandleFuse(gameTime);
        }
        
        protected void HandleTiming(GameTime gameTime)
        {
            // Check the fuse time
            if (_fuseStarted && !_exploded)
            {
                _curFuseTime += gameTime.ElapsedGameTime.TotalMilliseconds;

                // BOOM
                if (_curFuseTime >= _fuseTime)
                {
                    _exploded = true;

                    Explode();
                }
            }
        }

        protected void HandleFuse(GameTime gameTime)
        {
            // Place the sparkses boom shakalakalka
			Vector2 newTriggerPos = Vector2.Lerp(_fuseStartOffset, _fuseEndOffset, (float)(_curFuseTime / _fuseTime));
            if (_fuseStarted && !_exploded)
            {

				// World sparks use world coordinates. Inside a container, sparks use the
				// screen-space effect and are skipped while the container is hidden.
				if (IsInWorld)
                {
                    _particleEffect.Trigger(Pos + newTriggerPos);
                }
                else
                {
                    // The barrel will be nested in an inventory, therefore it can be held and thrown around
                    Container rootContainer = getContainer();

					if (!rootContainer.Hidden)
					{
						Vector2 trigPos = new Vector2(rootContainer.X + LocalX + newTriggerPos.X, rootContainer.Y + LocalY + newTriggerPos.Y);
						_particleEffectScreen.Trigger(trigPos);
					}
                }

            }
        }

        /// <summary>
        /// Using the bomb lights the fuse. Using it again doesn't reset the time already burned.
        /// </summary>
        public override void Use(PlayerEntity playerEntity) 
        {
            _fuseStarted = true;
            AudioHandler.PlayPositionalSoundFX("BarrelExplosion", CurGlobalCenter);
        }

        // Should be overriden in the wxplosive barrel and possibly others
        public virtual void Explode()
        {
            // Standard explosion
            CameraHandler.ShakeScreen(25.0f, 1000);

            if (IsInWorld)
            {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/barrel_bomb_small").Trigger(CurGlobalCenter);
                // The barrel is in the world; it'll create a giant scary explosion
                _map.BetterExplosion(CurGlobalCenter, 24.0f, 7.0f);
                _map.RemoveItemFromWorld(this);
            }
            else
            {
                Container rootContainer = GetRootContainer();

                // An explosion inside a container is applied to the map only when the root
                // container is a player inventory.
                if (rootContainer is Inventory)
                {
                    Inventory rootInventory = rootContainer as Inventory;

                    PlayerEntity player = rootInventory.GetPlayer();
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/barrel_bomb_small").Trigger(player.CurGlobalCenter);
                    player._map.BetterExplosion(player.CurGlobalCenter, 10.0f, 7.0f);
                }
                
                IsDead = true; // Just get rid of the item lol (dont really want a explosion here lel)
            }
        }
    }
}
