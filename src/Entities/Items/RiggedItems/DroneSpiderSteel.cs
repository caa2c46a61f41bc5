/*
 * Deployable spider drone item that plays a rigged animation set and switches between packed and
 * deployed through Use. Use starts the deploy animation, and the drone only counts as deployed
 * once AnimationCompleted sees that animation finish. A Use while deployed requests deactivation,
 * which the next Update carries out. While deployed, Update drops a target whose health has
 * reached zero, switches to the walk animation when moving, and sets horizontal velocity to -1.
 * Draw places the animation using the map's horizontal loop offset.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Entities.HeldItems;

namespace SpaceGame.Entities.Items.RiggedItems
{
    class DroneSpiderSteel : RiggedItem
    {
        private Texture2D _texture;

        private TextureBounds _barrelTextureBounds;
        private TextureBounds _gunCoverTextureBounds;
        private TextureBounds _barrelBackTextureBounds;

		private static string _compiledTexturePath = "Animations/RiggedItems/Turrets/steel_turretCompiled";
		private static string _compiledTextureDictPath = "Animations/RiggedItems/Turrets/steel_turretDict";

        private static string _barrelBoneName = "steel_turret_barrel";
        private static string _gunCoverBoneName = "steel_turret_guncover";
        private static string _barrelBackBoneName = "steel_turret_barrelback";

        private static string _barrelTextureName = "steel_turret_barrel";
        private static string _gunCoverTextureName = "steel_turret_guncover";
        private static string _barrelBackTextureName = "steel_barrel_back";

        private bool _deployed;
        private bool _deactivating;

        private LivingEntity _target;

        public DroneSpiderSteel()
            : base("drone_spider_steel")
        {
            NewInventoryItemType = InventoryItemType.DRONE_SPIDER_STEEL;
            Name = "Steel Spider Drone";
            Description = "An Dron";
            // Draw shifts the animation by these offsets from the entity's display position.
            _animationOffsetX = 16;
            _animationOffsetY = 16;
            _texture = ContentHandler.GetTexture(_compiledTexturePath);
            AddAnimation("default", ContentHandler.GetAnimation("Animations/RiggedItems/Drones/Steel Spider/bot_default"));
            AddAnimation("deploy", ContentHandler.GetAnimation("Animations/RiggedItems/Drones/Steel Spider/bot_deploy"));
            // The deactivate animation uses the same file as default.
            AddAnimation("deactivate", ContentHandler.GetAnimation("Animations/RiggedItems/Drones/Steel Spider/bot_default"));
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/RiggedItems/Drones/Steel Spider/bot_stand"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/RiggedItems/Drones/Steel Spider/bot_walk"));
            AnimationPlayer.StartAnimation("default");
        }

        /// <summary>
        /// Has an effect only while the item is in the world. _deployed is set only when the deploy
        /// animation ends, so a Use before then restarts the deploy.
        /// </summary>
        public override void Use(PlayerEntity playerEntity)
        {
            base.Use(playerEntity);
            if(IsInWorld)
            {
                if(_deployed)
                {
                    _deactivating = true;
                }
                else
                {
                    AnimationPlayer.StartAnimation("deploy");
                    _deactivating = false;
                }
            }
        }

        protected override void AnimationCompleted(string animationName)
        {
            if(animationName == "deploy")
            {
                _deployed = true;
            }
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            if(_deployed)
            {
                if(_target != null && _target.Health <= 0)
                {
                    _target = null;
                }
                if(_deactivating)
                {
                    Deactivate();
                }
                else if(_vel.X > 0 || _vel.X < 0)
                {
                    // Checking both the current and the transitioning animation keeps walk from
                    // restarting on every frame.
                    if(_animationPlayer.CurrentAnimation != "walk" && _animationPlayer.transitionAnimation != "walk")
                    {
                        _animationPlayer.StartAnimation("walk");
                    }
                }

                // Horizontal velocity is set to -1 on every deployed update, after the walk check,
                // so the walk branch sees movement from the second deployed update onward.
                _vel.X = -1;
            }
        }

        private void Deactivate()
        {
            // The flags are cleared first, so Update does not call this again on the next frame.
            _deactivating = false;
            _deployed = false;
            _animationPlayer.StartAnimation("deactivate");
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The map supplies a horizontal loop offset for this entity, which is added along with
            // the animation offsets when converting to screen space.
            float xOffset = _map.DetermineEntityLoopOffsetX(this);
            Vector2 screenDrawPos = new Vector2(xOffset + DisplayPos.X - screenGameFieldPosition.X + _animationOffsetX, DisplayPos.Y - screenGameFieldPosition.Y + _animationOffsetY);
            _animationPlayer.Draw(ref spriteBatch, Color.White, screenDrawPos);
        }
    }
}
