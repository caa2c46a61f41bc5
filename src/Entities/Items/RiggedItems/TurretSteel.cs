using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.RiggedItems
{
    /// <summary>
    /// A turret that sits where it is placed, turns its top toward the nearest living creature in
    /// range and line of sight, and shoots 9mm rounds at it that harm creatures only.
    /// </summary>
    class TurretSteel : RiggedItem
    {
        protected static string _compiledTexturePath = "Animations/RiggedItems/Turrets/steel_turretCompiled";
        protected static string _compiledTextureDictPath = "Animations/RiggedItems/Turrets/steel_turretDict";

        private static string _barrelBoneName = "steel_turret_barrel";
        private static string _gunCoverBoneName = "steel_turret_guncover";
        private static string _barrelBackBoneName = "steel_turret_barrelback";

        private static string _barrelTextureName = "steel_turret_barrel";
        private static string _gunCoverTextureName = "steel_turret_guncover";
        private static string _barrelBackTextureName = "steel_barrel_back";

        /// <summary>
        /// Pixels from the turret center within which it looks for a target.
        /// </summary>
        private static float RANGE = 500;
        /// <summary>
        /// Milliseconds between shots.
        /// </summary>
        private static int FIRE_DELAY = 500;
        /// <summary>
        /// Distance from the pivot to the muzzle along the barrel.
        /// </summary>
        private static float BARREL_LENGTH = 20;

        private Texture2D _texture;

        /// <summary>
        /// Plays the animations of the turning top: barrel, barrel back and gun cover.
        /// </summary>
        protected AnimationPlayer _topAnimationPlayer;
        /// <summary>
        /// Aim of the top in radians, in the convention of GeomUtils.getAimAngleRad.
        /// </summary>
        protected float _topRotation;

        protected TextureBounds _barrelTextureBounds;
        protected TextureBounds _gunCoverTextureBounds;
        protected TextureBounds _barrelBackTextureBounds;

        private int _curFireTime;

        public TurretSteel()
            : base("turret_steel")
        {
            NewInventoryItemType = InventoryItemType.TURRET_STEEL;
            Name = "Steel Turret";
            Description = "An automated turret that fires at any creature that comes near it.";
            _animationOffsetX = 16;
            _animationOffsetY = 16;
            _texture = ContentHandler.GetTexture(_compiledTexturePath);
            _barrelTextureBounds = ContentHandler.getTextureBounds(_barrelTextureName, _compiledTextureDictPath);
            _gunCoverTextureBounds = ContentHandler.getTextureBounds(_gunCoverTextureName, _compiledTextureDictPath);
            _barrelBackTextureBounds = ContentHandler.getTextureBounds(_barrelBackTextureName, _compiledTextureDictPath);

            AddAnimation("default", ContentHandler.GetAnimation("Animations/RiggedItems/Turrets/steel_turret_base"));
            AnimationPlayer.StartAnimation("default");

            _topAnimationPlayer = new AnimationPlayer();
            _topAnimationPlayer.AddAnimation("default", ContentHandler.GetAnimation("Animations/RiggedItems/Turrets/steel_turret_top"));
            _topAnimationPlayer.AddAnimation("hacked", ContentHandler.GetAnimation("Animations/RiggedItems/Turrets/steel_turret_top_hacked"));
            _topAnimationPlayer.StartAnimation("default");
        }

        /// <summary>
        /// Only a turret placed in the world looks for targets; it shoots once the fire delay has
        /// passed since its last shot.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            _topAnimationPlayer.Update(gameTime);
            _curFireTime += gameTime.ElapsedGameTime.Milliseconds;

            if (!IsInWorld)
            {
                return;
            }

            Vector2 center = CurGlobalCenter;
            LivingEntity target = FindTarget(map, center);
            if (target == null)
            {
                return;
            }

            _topRotation = GeomUtils.getAimAngleRad(center.X, center.Y, target.CurGlobalCenter.X, target.CurGlobalCenter.Y);

            if (_curFireTime >= FIRE_DELAY)
            {
                _curFireTime = 0;
                Vector2 muzzle = center + GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(_topRotation)) * BARREL_LENGTH;
                Fire(muzzle, map);
            }
        }

        /// <param name="bulletSpawnLocation">Global spawn location.</param>
        protected virtual void Fire(Vector2 bulletSpawnLocation, Map map)
        {
            // The round is turned 90 degrees because the graphics face straight up; it harms
            // creatures only.
            Projectile temp = new Round_9mm(bulletSpawnLocation.X, bulletSpawnLocation.Y, 5, 5, _topRotation + (float)Math.PI / 2f, this);
            temp.CurChunk = map.GetChunkAtPoint(CurGlobalCenter);
            temp.HarmsPlayers = false;
            temp.HarmsMobs = true;
            EntityHandler.AddTopProjectile(map, temp);
        }

        /// <summary>
        /// Picks the nearest living creature within range that is in line of sight, or null if
        /// there is none.
        /// </summary>
        protected virtual LivingEntity FindTarget(Map map, Vector2 globalBarrelLocation)
        {
            Chunk chunk = map.GetChunkAtPoint(CurGlobalCenter);
            if (chunk == null)
            {
                return null;
            }
            LivingEntity target = null;
            float shortestMagnitude = 0;
            foreach (LivingEntity mob in chunk.NearbyMobs)
            {
                if (mob.Health <= 0) continue;
                Vector2 mobCenter = mob.CurGlobalCenter;
                if (!GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, mobCenter.X, mobCenter.Y, RANGE))
                {
                    continue;
                }
                float mag = GeomUtils.distance(mobCenter.X, mobCenter.Y, globalBarrelLocation.X, globalBarrelLocation.Y);
                if (target == null || mag < shortestMagnitude)
                {
                    if (map.IsLineOfSight(globalBarrelLocation, mobCenter))
                    {
                        target = mob;
                        shortestMagnitude = mag;
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// Draws the base, then the barrel back, barrel and gun cover from the top's bones, turned
        /// about the turret's pivot by the aim.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.Draw(spriteBatch, screenGameFieldPosition);

            float loopOffsetX = _map.DetermineEntityLoopOffsetX(this);
            Vector2 pivot = new Vector2(loopOffsetX + DisplayPos.X - screenGameFieldPosition.X + _animationOffsetX,
                DisplayPos.Y - screenGameFieldPosition.Y + _animationOffsetY);
            // The graphics face straight up, so the aim is turned a quarter turn for drawing.
            float rotation = _topRotation + (float)Math.PI / 2f;

            DrawTopPart(spriteBatch, pivot, rotation, _barrelBackBoneName, _barrelBackTextureBounds);
            DrawTopPart(spriteBatch, pivot, rotation, _barrelBoneName, _barrelTextureBounds);
            DrawTopPart(spriteBatch, pivot, rotation, _gunCoverBoneName, _gunCoverTextureBounds);
        }

        private void DrawTopPart(SpriteBatch spriteBatch, Vector2 pivot, float rotation, string boneName, TextureBounds textureBounds)
        {
            int index = _topAnimationPlayer.GetBoneTransformIndex(boneName);
            BoneTransformation bt = _topAnimationPlayer.BoneTransformations[index];
            Vector2 position = pivot + Vector2.Transform(bt.Position, Matrix.CreateRotationZ(rotation));
            spriteBatch.Draw(_texture, position, textureBounds.Location, Color.White, bt.Rotation + rotation, textureBounds.Origin, 1f, SpriteEffects.None, 0);
        }
    }
}
