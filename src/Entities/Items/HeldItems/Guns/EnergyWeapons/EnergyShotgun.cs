/*
 * Implements an energy shotgun whose shot is instant. Fire traces fifteen beams through the map at
 * once, damages the first living mob each beam reaches and records where every beam stopped. Those
 * end points and the spawn location are shared state: for the next 50 ms Update lights them and
 * DrawEffect draws beams to them, and then Update clears them. AllowAttack gates firing and also
 * takes energy, while KeyframeTriggerEvent cycles the hold animation through fire, reload and
 * hold. CalculateHeldItemPositions caches bone transforms that DrawHeldItem uses to draw the four
 * gun parts.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Xml.Linq;
using Demina;
using log4net;
using log4net.Config;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using ProjectMercury;
using SpaceGame.Audio;
using SpaceGame.Crafting;
using SpaceGame.Effects;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.Network;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons
{
    class EnergyShotgun : EnergyWeapon
    {
        private static String _name = "Energy Shotgun";

        private static String _gunBoneName = "energy_shotgun_base";
        private static String _gunAnimationTextureName = "energy_shotgun_base";
        /// <summary>
        /// Bone transforms cached by CalculateHeldItemPositions, stored next to each part's texture
        /// bounds from the gun dictionary.
        /// </summary>
        protected BoneTransformation _gunTranformation;
        protected TextureBounds _gunTextureBounds;

        private static String _cartridge1BoneName = "energy_shotgun_cartridge_1";
        private static String _cartridge2BoneName = "energy_shotgun_cartridge_2";
        private static String _cartridgeAnimationTextureName = "energy_shotgun_cartridge";
        protected BoneTransformation _cartridge1Transformation;
        protected TextureBounds _cartridgeBounds;
        protected BoneTransformation _cartridge2Transformation;

        private static String _pumpBoneName = "energy_shotgun_pump";
        private static String _pumpAnimationTextureName = "energy_shotgun_pump";
        protected BoneTransformation _pumpTransformation;
        protected TextureBounds _pumpBounds;

        /// <summary>
        /// While positive, Update counts this down in milliseconds and calls Reload once it reaches
        /// zero.
        /// </summary>
        private float _curDelayReloadAfterFiring;
        private float _delayReloadAfterFiring;

        /// <summary>
        /// Set by Fire for _burningTime milliseconds; while true, beams are drawn and lit and
        /// AllowAttack refuses to fire.
        /// </summary>
        private bool _burning;
        private float _curBurningTime;

        /// <summary>
        /// Burn length in milliseconds, shared by all instances; Fire copies it into
        /// _curBurningTime.
        /// </summary>
        private static float _burningTime = 50;


        private Texture2D _beamTexture;

        /// <summary>
        /// World position where the current shot started, kept after Fire returns for the lighting,
        /// beam drawing and particles.
        /// </summary>
        private Vector2 _bulletSpawnLocation;

        /// <summary>
        /// Shot direction in radians, set in Fire from the hold rotation with a quarter or
        /// three-quarter turn added.
        /// </summary>
        private float _firedPointAngle;

        /// <summary>
        /// One world point per beam, marking where that beam stopped. Each shot replaces the list,
        /// and it is cleared when the burn ends.
        /// </summary>
        private List<Vector2> _laserEndPoints = new List<Vector2>();
        /// <summary>
        /// Cyan mixed halfway with white; DrawEffect multiplies it by 0.5 again, so beams are drawn
        /// at half strength.
        /// </summary>
        private Color laserColor = Color.Lerp(Color.Cyan, Color.White, 0.5f);

        public EnergyShotgun() :
            base(_name, "energy_shotgun")
        {
            this.Name = "Energy Shotgun";
            this.NewInventoryItemType = InventoryItemType.ENERGY_SHOTGUN;

            // All gun parts come from one compiled texture, and each part's source rectangle and
            // origin are looked up by name in the matching texture dictionary.
            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/EnergyWeapons/EnergyShotgun/energyShotgunCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/EnergyWeapons/EnergyShotgun/energyShotgunDict");
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];
            _cartridgeBounds = _gunDictionary.TextureCollection[_cartridgeAnimationTextureName];
            _pumpBounds = _gunDictionary.TextureCollection[_pumpAnimationTextureName];

            this._hidesBackArm = true;

            this._beamTexture = ContentHandler.GetTexture("Sprites/energyShotgunBeam");

            this.BulletSpawnOffset = new Vector2(45, 4);
            
        }

        protected override void LoadAnimations()
        {
            this.AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyShotgun/energy_shotgun_fire"));
            this.AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyShotgun/energy_shotgun_default"));
            this.AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyShotgun/energy_shotgun_reload"));
        }

        /// <summary>
        /// Chains the hold animation. When fire finishes, Reload switches to reload; when reload
        /// finishes, ReloadEnd runs and the player blends back to hold with a 0.1 transition.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            if (e.TriggerString == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "fire")
                {
                    this.Reload();
                }
                else if (_holdAnimationPlayer.CurrentAnimation == "reload")
                {
                    this.ReloadEnd();
                    _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                }
            }
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
            if (_curDelayReloadAfterFiring > 0)
            {
                _curDelayReloadAfterFiring -= (float)gameTime.ElapsedGameTime.Milliseconds;
                if (_curDelayReloadAfterFiring <= 0f)
                {
                    // Clamped to zero so that this path calls Reload only once.
                    _curDelayReloadAfterFiring = 0f;
                    this.Reload();
                }
            }
            // The burn timer uses total elapsed milliseconds. On the frame it expires the end
            // points are cleared, but the muzzle light below is still placed for that frame.
            if (_burning)
            {
                _curBurningTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_curBurningTime <= 0f)
                {
                    _burning = false;
                    _laserEndPoints.Clear();
                }

                // The muzzle light is aimed by converting the stored radian angle to degrees and
                // adding 90.
                playerEntity._map.pointLightDynamic(
                    (int)_bulletSpawnLocation.X, (int)_bulletSpawnLocation.Y,
                    (float)GeomUtils.RadianToDegree(_firedPointAngle) + 90,
                    30f, 15f);

                // Each end point gets its own small dynamic light while the burn lasts.
                foreach (Vector2 endPoint in _laserEndPoints)
                {
                    playerEntity._map.WuLightRadiusDynamic(endPoint, 1f);
                }
            }
        }

        /// <summary>
        /// Runs the base reload first, then switches to the reload animation, so both the
        /// fire-complete path and the delayed path start the same animation.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            _holdAnimationPlayer.TransitionToAnimation("reload", 0.1f);
        }

        /// <summary>
        /// Looks up each bone's index by name on every call and stores the transforms in fields.
        /// DrawHeldItem reads those fields, so it draws whatever the last call cached.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            int gunIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[gunIndex];

            int cartridge1Index = holdAnimationPlayer.GetBoneTransformIndex(_cartridge1BoneName);
            _cartridge1Transformation = holdAnimationPlayer.BoneTransformations[cartridge1Index];

            int cartridge2Index = holdAnimationPlayer.GetBoneTransformIndex(_cartridge2BoneName);
            _cartridge2Transformation = holdAnimationPlayer.BoneTransformations[cartridge2Index];

            int pumpIndex = holdAnimationPlayer.GetBoneTransformIndex(_pumpBoneName);
            _pumpTransformation = holdAnimationPlayer.BoneTransformations[pumpIndex];

        }

        /// <summary>
        /// Each part uses its cached bone position and rotation, its own source rectangle and
        /// origin, unit scale and layer depth 0; the two cartridges share one set of bounds.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_gunTexture, new Vector2(_cartridge1Transformation.Position.X, _cartridge1Transformation.Position.Y),
                new Rectangle(_cartridgeBounds.Location.X, _cartridgeBounds.Location.Y,
                    _cartridgeBounds.Location.Width, _cartridgeBounds.Location.Height),
                    Color.White, _cartridge1Transformation.Rotation, _cartridgeBounds.Origin,
                            new Vector2(1, 1), SpriteEffects.None, 0f);

            spriteBatch.Draw(_gunTexture, new Vector2(_cartridge2Transformation.Position.X, _cartridge2Transformation.Position.Y),
                new Rectangle(_cartridgeBounds.Location.X, _cartridgeBounds.Location.Y,
                    _cartridgeBounds.Location.Width, _cartridgeBounds.Location.Height),
                    Color.White, _cartridge2Transformation.Rotation, _cartridgeBounds.Origin,
                            new Vector2(1, 1), SpriteEffects.None, 0f);

            spriteBatch.Draw(_gunTexture, new Vector2(_gunTranformation.Position.X, _gunTranformation.Position.Y),
                         new Rectangle(_gunTextureBounds.Location.X, _gunTextureBounds.Location.Y,
                             _gunTextureBounds.Location.Width, _gunTextureBounds.Location.Height),
                             Color.White, _gunTranformation.Rotation, _gunTextureBounds.Origin,
                                     new Vector2(1, 1), SpriteEffects.None, 0f);

            spriteBatch.Draw(_gunTexture, new Vector2(_pumpTransformation.Position.X, _pumpTransformation.Position.Y),
                new Rectangle(_pumpBounds.Location.X, _pumpBounds.Location.Y,
                    _pumpBounds.Location.Width, _pumpBounds.Location.Height),
                    Color.White, _pumpTransformation.Rotation, _pumpBounds.Origin,
                            new Vector2(1, 1), SpriteEffects.None, 0f);
        }


        /// <summary>
        /// Opens and closes its own immediate, additive SpriteBatch, so the batch passed in must
        /// not already be begun when this is called.
        /// </summary>
        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity)
        {
            if (_burning)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                foreach (Vector2 endPoint in _laserEndPoints)
                {
                    // Triggers a residue particle effect at every end point on each draw call for
                    // as long as the burn lasts.
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/energy_residue").Trigger(endPoint);

                    float aimAngle = GeomUtils.getAimAngleRad(_bulletSpawnLocation.X, _bulletSpawnLocation.Y, endPoint.X, endPoint.Y);
                    float distance = GeomUtils.distance(_bulletSpawnLocation.X, _bulletSpawnLocation.Y, endPoint.X, endPoint.Y);
                    // Pins the bottom centre of the beam texture to the muzzle in screen space and
                    // stretches it vertically by distance over texture height. For example, a 240
                    // px beam drawn with a 16 px tall texture is scaled 15 times.
                    spriteBatch.Draw(_beamTexture, _bulletSpawnLocation - screenGameFieldPosition,
                        new Rectangle(0, 0, _beamTexture.Bounds.Width, _beamTexture.Bounds.Height),
                        laserColor * 0.5f, aimAngle, new Vector2(_beamTexture.Width / 2,
                        _beamTexture.Height), new Vector2(1f, distance / _beamTexture.Bounds.Height),
                        SpriteEffects.None, 0f);



                }
                spriteBatch.End();
            }
        }

        public override void Fire(
                            PlayerEntity playerEntity,
                            Map map,
                            Vector2 bulletSpawnLocation,
                            float bulletRotation)
        {
            AudioHandler.PlaySoundFX("LaserShot");

            // The spawn point and burn timer are set before tracing, so Update and DrawEffect have
            // the shot's state once Fire returns.
            _bulletSpawnLocation = bulletSpawnLocation;
            _burning = true;
            _curBurningTime = _burningTime;

            List<float> rands = new List<float>();

            // HoldRotation is turned into degrees, offset by 270 when flipped or by 90 otherwise,
            // then turned back into radians. A hold rotation of 0 unflipped gives a fired angle of
            // π/2.
            _firedPointAngle = (float)GeomUtils.RadianToDegree(playerEntity.HoldRotation);

            if (playerEntity.isFlipped)
                _firedPointAngle += 270;
            else _firedPointAngle += 90;
            _firedPointAngle = (float)GeomUtils.DegreeToRadian(_firedPointAngle);

            // Builds fifteen pellet angles, each the fired angle plus a uniform offset in
            // [-Spread/2, Spread/2). With Spread 0.4 the offsets fall between -0.2 and 0.2.
            for (int i = 0; i < 15; i++)
            {
                rands.Add(_firedPointAngle + (float)(MathUtils.random.NextDouble() * Spread - (Spread / 2)));

            }

            // A new list replaces the old one, so end points from an earlier shot are dropped.
            _laserEndPoints = new List<Vector2>();
            foreach (float rand in rands)
            {
                float laserAngle = (float)rand;
                Vector2 laserBeamPixelPos = new Vector2(bulletSpawnLocation.X, bulletSpawnLocation.Y);
                Vector2 angleVector = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(laserAngle));

                // Each beam moves forward in 4 px steps, up to 120 times, so it reaches at most
                // 480 px. It stops on the first non-walkable tile or the first mob it hits.
                for (int i = 0; i < 120; i++)
                {
                    laserBeamPixelPos = laserBeamPixelPos + (angleVector * 4);
                    IntPoint currentTile = map.GetTileLocAtPoint(laserBeamPixelPos.X, laserBeamPixelPos.Y);
                    if (!map.IsTileWalkable(currentTile.X, currentTile.Y))
                    {
                        break;
                    }

                    bool breakOut = false;
                    Chunk chunk = map.GetChunkAtPoint(laserBeamPixelPos);
                    // Dead mobs are skipped. Only the first living mob found at the point takes 5
                    // damage, and breakOut then ends the beam, so one pellet hits at most one mob.
                    foreach (LivingEntity mob in chunk.NearbyMobs)
                    {
                        if (mob.Health <= 0)
                            continue;

                        if (mob.IsAtPointSemiOptimized(laserBeamPixelPos))
                        {
                            mob.DealDamage(5, playerEntity);
                            breakOut = true;
                            break;
                        }
                    }

                    if (breakOut)
                        break;
                }
                // A beam stopped by a wall records a point inside the blocking tile, because the
                // position is advanced before the tile check.
                _laserEndPoints.Add(laserBeamPixelPos);
            }


            #region ParticleEffects

            // The upper bound of Next is exclusive, so 3 or 4 muzzle flashes spawn, each turned up
            // to 17.5 degrees either side of the fired angle.
            int muzzleFlashParticles = MathUtils.random.Next(3, 5);
            for (int i = 0; i < muzzleFlashParticles; i++)
            {
                float randomAngle = 35;
                float angleDiff = (float)GeomUtils.DegreeToRadian((float)(MathUtils.random.NextDouble() * randomAngle) - randomAngle / 2);

                MuzzleFlashParticle particle = new MuzzleFlashParticle(
                    this._bulletSpawnLocation,
                    this._firedPointAngle + angleDiff,
                    new Vector2(0.5f, 0.5f), 250);

                particle.Color = Color.Cyan;

                map.ManualParticles.Add(particle);
            }

            // The flash arc and both shockwave particles are rotated a quarter turn back from the
            // fired angle, fade their alpha to zero, ignore gravity and draw additively.
            ManualParticle flashArc = new ManualParticle(
                this._bulletSpawnLocation,
                Vector2.Zero,
                this._firedPointAngle - (float)Math.PI / 2,
                "flash_arc",
                250);

            flashArc.Color = Color.Cyan;
            flashArc.DoLerpAlpha = true;
            flashArc.StartAlpha = 0.75f;
            flashArc.EndAlpha = 0f;
            flashArc.AffectedByGravity = false;
            flashArc.Additive = true;
            flashArc.Scale = new Vector2(0.5f, 0.5f);

            map.ManualParticles.Add(flashArc);

            Vector2 dir = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(this._firedPointAngle));

            ManualParticle leadingEdge = new ManualParticle(
                   this._bulletSpawnLocation,
                   Vector2.Zero,
                   this._firedPointAngle - (float)Math.PI / 2,
                   "shockwave_semi",
                   250);

            leadingEdge.DoLerpAlpha = true;
            leadingEdge.StartAlpha = 1f;
            leadingEdge.EndAlpha = 0f;
            leadingEdge.DoLerpScale = true;
            leadingEdge.StartScale = new Vector2(0.1f, 0.1f);
            leadingEdge.EndScale = new Vector2(0.4f, 0.4f);
            leadingEdge.Color = Color.Cyan;
            leadingEdge.AffectedByGravity = false;
            leadingEdge.Additive = true;

            map.ManualParticles.Add(leadingEdge);

            // A second shockwave with the same settings as leadingEdge is added at the same spot.
            ManualParticle arc = new ManualParticle(
                    this._bulletSpawnLocation,
                    Vector2.Zero,
                   this._firedPointAngle - (float)Math.PI / 2,
                   "shockwave_semi",
                   250);

            arc.DoLerpAlpha = true;
            arc.StartAlpha = 1f;
            arc.EndAlpha = 0f;
            arc.DoLerpScale = true;
            arc.StartScale = new Vector2(0.1f, 0.1f);
            arc.EndScale = new Vector2(0.4f, 0.4f);
            arc.Color = Color.Cyan;
            arc.AffectedByGravity = false;
            arc.Additive = true;

            map.ManualParticles.Add(arc);

            // Spawns between 10 and 14 sparks over the same 35-degree cone, each moving along its
            // direction at a speed from 10 up to 15.
            int sparkParticles = MathUtils.random.Next(10, 15);
            for (int i = 0; i < sparkParticles; i++)
            {
                float randomAngle = 35;
                float angleDiff = (float)GeomUtils.DegreeToRadian((float)(MathUtils.random.NextDouble() * randomAngle) - randomAngle / 2);

                Vector2 angleDir = GeomUtils.angleDegToVector(
                    GeomUtils.RadianToDegree(
                    this._firedPointAngle + angleDiff));

                Vector2 velocity = angleDir * ((float)(MathUtils.random.NextDouble()) * 5 + 10);

                SparkParticle sparkParticle = new SparkParticle(
                        this._bulletSpawnLocation,
                        velocity,
                        this._firedPointAngle + angleDiff,
                        250);
                sparkParticle.Color = Color.Cyan;
                map.ManualParticles.Add(sparkParticle);
            }

            #endregion
        }

        /// <summary>
        /// The checks run in order, and energy is taken only after all of them pass. There is no
        /// shot while a burn lasts, when the base check refuses, or while the hold animation is
        /// blending or playing fire or reload.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            if (_burning)
                return false;

            bool canAttack = base.AllowAttack(playerEntity);
            if (!canAttack)
                return false;

            if (_holdAnimationPlayer.Transitioning ||
                _holdAnimationPlayer.CurrentAnimation == "fire" ||
                _holdAnimationPlayer.CurrentAnimation == "reload")
                return false;

            TakeEnergy(playerEntity);
            return true;
        }
    }
}
