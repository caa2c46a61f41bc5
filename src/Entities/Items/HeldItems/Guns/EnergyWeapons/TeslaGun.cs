/*
 * Implements a held energy gun that draws a branching lightning beam from its muzzle to the first
 * light-blocking tile or living mob along its aim. TeslaGun switches between hold, active and fire
 * animations based on its firing flag and the player's WarTime. Each Fire call made while firing
 * marches a ray out in small steps, cuts it short on a hit, and rebuilds the shared static bolt
 * through LightningBolt.BuildBolt. DrawEffect renders that bolt only once the fire animation has
 * been reached, and PrimaryAttackStop clears the bolt and both flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demina;
using ProjectMercury;
using SpaceGame.Entities.Mobs;
using SpaceGame.Items;
using SpaceGame.Utils;
using SpaceGame.Particles;

namespace SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons
{
    class TeslaGun : EnergyWeapon
    {


        /// <summary>
        /// Folder prefix that LoadAnimations joins with each animation name.
        /// </summary>
        private static String _gunPath = "Weapons/Guns/EnergyWeapons/TeslaGun/";

        private static string _name = "Energy Shotgun";


        /// <summary>
        /// Static, so the most recent bolt is shared by every TeslaGun instance. Fire replaces
        /// _bolt, and PrimaryAttackStop sets both lists to null.
        /// </summary>
        static List<LineSegment> _bolt;
        static List<LineSegment> _bolt2;
        /// <summary>
        /// _firing is set while the attack is held and gates Fire. _emitting is set only once the
        /// fire animation is current, and it gates DrawEffect.
        /// </summary>
        private bool _firing = false;
        private bool _emitting = false;
        private ParticleEffect _energyParticleEffect;


        public string _gunBoneName = "tesla_base";
        public string _shoulderBoneName = "frontUpperarm";
        /// <summary>
        /// Length of the untruncated ray. Fire divides the resulting distance by 4 to get its step
        /// count, so a 1000-long ray allows 250 steps.
        /// </summary>
        private float _range = 1000;  // IN PIXELS

        /// <summary>
        /// The base receives _name and "energy_tesla", and Name is then assigned "Tesla Gun" here.
        /// The gun starts in its hold animation, and the listed player bones are passed to
        /// base.hide, along with the _hidesBackArm flag being set.
        /// </summary>
        public TeslaGun()
            : base(_name, "energy_tesla")
        {
            Name = "Tesla Gun";
            this.NewInventoryItemType = InventoryItemType.TESLA_GUN;
            BulletSpawnOffset = new Vector2(-45.0f, -3.0f);

            PlayHoldAnimation();

            
            this._hidesBackArm = true;
            base.hide("origin");
            base.hide("frontUpperarm");
            base.hide("frontForearm");
            base.hide("backUpperarm");
            base.hide("backForearm");
            base.hide("frontHand");
            base.hide("backHand");
        }


        protected override void LoadAnimations()
        {
            AddAnimation("fire", ContentHandler.GetAnimation(_gunPath + "tesla_fire"));
            AddAnimation("hold", ContentHandler.GetAnimation(_gunPath + "tesla_default"));
            AddAnimation("active", ContentHandler.GetAnimation(_gunPath + "tesla_active"));

        }


        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
        }

        /// <summary>
        /// Called while the attack is held. The first calls only set _firing, so that
        /// HandleAnimations can transition to fire. Once the hold player's current animation is
        /// fire, _emitting turns on and the beam becomes drawable. WarTime is reset to 2500 on
        /// every call, which keeps HandleAnimations choosing the active animation after firing
        /// stops, for as long as WarTime stays positive.
        /// </summary>
        public override void PlayFireAnimation(PlayerEntity playerEntity)
        {
            this._firing = true;

            if (_holdAnimationPlayer.CurrentAnimation == "fire")
            {
                this._emitting = true;
            }

            playerEntity.WarTime = 2500; // set war time 

        }


        /// <summary>
        /// Chooses one target animation per frame, in this priority: fire, then active while
        /// WarTime is positive, then hold. A transition starts only if the player is neither on
        /// that animation nor already transitioning to it, so repeated calls don't restart it. Fire
        /// blends in over 0.125, the others over 0.25.
        /// </summary>
        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);

            if (this._firing)
            {
                if (this._holdAnimationPlayer.CurrentAnimation != "fire" && this._holdAnimationPlayer.transitionAnimation != "fire")
                {
                    this._holdAnimationPlayer.TransitionToAnimation("fire", 0.125f);
                }
            }
            else if (playerEntity.WarTime > 0)
            {
                if (this._holdAnimationPlayer.CurrentAnimation != "active" && this._holdAnimationPlayer.transitionAnimation != "active")
                {
                    this._holdAnimationPlayer.TransitionToAnimation("active", 0.25f);
                }
            }
            else
            {
                if (this._holdAnimationPlayer.CurrentAnimation != "hold" && this._holdAnimationPlayer.transitionAnimation != "hold")
                {
                    this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                }
            }

        }


        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            _holdAnimationPlayer.Draw(ref spriteBatch, Color.White, Vector2.Zero);
        }


        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStop(playerEntity);

            // Dropping the bolt and both flags means a later Fire returns early and DrawEffect
            // draws nothing until firing resumes.
            _bolt = null;
            _bolt2 = null;
            this._firing = false;
            this._emitting = false;
        }

        /// <summary>
        /// Don't trust this method.  need improved mathematics
        /// </summary>
        /// <param name="playerEntity"></param>
        public Microsoft.Xna.Framework.Vector2 DetermineBulletSpawnLocation (PlayerEntity playerEntity)
        {
            // Builds the muzzle point in layers: the player position plus the animation offset,
            // shifted by the shoulder bone, then by the gun bone and BulletSpawnOffset, with every
            // X shift mirrored when isFlipped. Example, unflipped, with shoulder X 10, gun bone X
            // 20 and offset X -45: X = player X - 10 - 20 + 45, i.e. 15 to the right. The result
            // is then rotated around the shoulder point by HoldRotation.
            Vector2 shoulderPosition;
            BoneTransformation boneTransform;
            int boneTransformationIndex;


            boneTransformationIndex = playerEntity._animationPlayer.GetBoneTransformIndex(_shoulderBoneName);
            boneTransform = playerEntity._animationPlayer.BoneTransformations[boneTransformationIndex]; 

            shoulderPosition = boneTransform.Position;

            Microsoft.Xna.Framework.Vector2 gunTip = new Vector2 (playerEntity.X + playerEntity._animationOffsetX, playerEntity.Y + playerEntity._animationOffsetY + shoulderPosition.Y);

            if (playerEntity.isFlipped)
            {
                gunTip.X = gunTip.X + shoulderPosition.X;
            }
            else
            {
                gunTip.X = gunTip.X - shoulderPosition.X;
            }

            boneTransformationIndex = this._holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            boneTransform = this._holdAnimationPlayer.BoneTransformations[boneTransformationIndex];

            Microsoft.Xna.Framework.Vector2 newGunTip = new Vector2(gunTip.X, gunTip.Y + boneTransform.Position.Y);

            newGunTip.Y += BulletSpawnOffset.Y;

            if (playerEntity.isFlipped)
            {
                newGunTip.X += boneTransform.Position.X;
                newGunTip.X += BulletSpawnOffset.X;
            }
            else
            {
                newGunTip.X -= boneTransform.Position.X;
                newGunTip.X -= BulletSpawnOffset.X;
            }

            float rot = playerEntity.HoldRotation;
            if (playerEntity.isFlipped)
            {
                rot += (float)Math.PI;
            }

            newGunTip = GeomUtils.rotatePoint(newGunTip, gunTip, playerEntity.HoldRotation);

            return newGunTip;
        }

        /// <summary>
        /// Returns at once unless _firing is set. The ray is traced from bulletSpawnLocation, while
        /// the drawn bolt starts at the point from DetermineBulletSpawnLocation, so the two origins
        /// can differ.
        /// </summary>
        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            if (!this._firing)
            {
                return;
            }
            this._energyParticleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/electricity_point");

            Microsoft.Xna.Framework.Vector2 gunTip = DetermineBulletSpawnLocation(playerEntity);

            // Aim angle: HoldRotation, minus π when the player is not flipped, then offset by the
            // gun bone's rotation, with the sign mirrored by isFlipped.
            float rot = playerEntity.HoldRotation;

            if (!playerEntity.isFlipped)
            {
                rot -= (float)Math.PI;
            }

            int boneTransformationIndex = this._holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            BoneTransformation boneTransform = this._holdAnimationPlayer.BoneTransformations[boneTransformationIndex];

            if (playerEntity.isFlipped)
            {
                rot += boneTransform.Rotation;
            }
            else
            {
                rot -= boneTransform.Rotation;
            }

            Microsoft.Xna.Framework.Vector2 gunVecNorm = GeomUtils.angleRadToVector(rot - ((float)Math.PI / 2.0f));

            Microsoft.Xna.Framework.Vector2 endPoint = bulletSpawnLocation + (gunVecNorm * this._range);  // we dont want endPoint to become the actual final endpoint because we'll put it through collision first

            // The ray is marched along this perpendicular vector; gunVecNorm only sets endPoint
            // and, through it, the step count.
            float endRotation = rot + ((float)Math.PI / 2.0f);

            Microsoft.Xna.Framework.Vector2 perpendicularRotationVector = GeomUtils.angleRadToVector(endRotation);

            float distance = GeomUtils.distance (bulletSpawnLocation.X, bulletSpawnLocation.Y, endPoint.X, endPoint.Y);
            int count = (int)(distance / 4); // 4 is the step length that we're using

            Microsoft.Xna.Framework.Vector2 rayCastLocation = bulletSpawnLocation;
            bool foundMob = false;

            // Mob candidates come only from NearbyMobs of the chunk at the spawn point. A null
            // chunk leaves the list empty, so the ray can then stop only on tiles.
            Chunk closestChunk = playerEntity._map.GetChunkAtPoint (bulletSpawnLocation);



            float rangeSearch = GeomUtils.distance(bulletSpawnLocation.X, bulletSpawnLocation.Y, endPoint.X, endPoint.Y);



            List<LivingEntity> mobCandidates = new List<LivingEntity>();
            if (closestChunk != null)
            {
                
                foreach(LivingEntity chunkHostEntity in closestChunk.NearbyMobs)
                {


                    Microsoft.Xna.Framework.Vector2 v = chunkHostEntity.CurGlobalCenter;

                    // Prefilters by centre distance within the full ray length, so the per-step
                    // hit test below runs against fewer mobs.
                    if (GeomUtils.isWithin (bulletSpawnLocation.X, bulletSpawnLocation.Y, v.X, v.Y, rangeSearch))
                    {
                        // the mob's center is within range of bullet spawn location
                        mobCandidates.Add(chunkHostEntity);
                    }
                }
            }

            for (int i = 0; i < count; i++)
            {
                rayCastLocation = rayCastLocation - (perpendicularRotationVector * 4);


                // The ray location is divided by 32 to index tiles, with X floored and Y
                // truncated. A tile that does not allow light ends the ray there; otherwise the
                // first living candidate containing the point ends it. If neither happens within
                // count steps, endPoint stays at the full-range point.
                if (playerEntity._map.IsTileAllowLight((int)Math.Floor(rayCastLocation.X / 32.0f), (int)(rayCastLocation.Y / 32.0f)))
                {
                    // it's a valid tile.  Now let's see if we've collided with a mob among the candidates


                    foreach(LivingEntity mobCandidate in mobCandidates)
                    {
                        // Mobs with no health left are skipped, so the beam passes through them.
                        if (mobCandidate.Health <= 0)
                            continue;

                        if (mobCandidate.IsAtPointSemiOptimized(rayCastLocation))
                        {
                            endPoint = rayCastLocation;
                            foundMob = true;
                            break;
                        }
                    }

                    if (foundMob)
                    {
                        break;
                    } 
                }
                else
                {
                    endPoint = new Microsoft.Xna.Framework.Vector2(rayCastLocation.X, rayCastLocation.Y);
                    break;
                }

            }

            // Picks the number of bolt subdivision generations: segments grows until gunRange
            // halved (segments - 1) times is at most 10. Example: gunRange 100 gives 50, 25, 12.5
            // and 6.25, ending with segments = 5. A gunRange of 10 or less keeps segments at 1.
            float gunRange = GeomUtils.distance(gunTip.X, gunTip.Y, endPoint.X, endPoint.Y);
            float remainingRange = gunRange;

            float maxSegLength = 10.0f;
            int segments = 1;

            while (remainingRange > maxSegLength)
            {
                remainingRange = gunRange;

                for (int i = 0; i < segments; i++)
                {
                    remainingRange = remainingRange / 2.0f;
                }
                segments++;

            }

            // The sideways jitter budget is a tenth of the beam length, e.g. 10 for a 100-long
            // beam.
            _bolt = LightningBolt.BuildBolt (playerEntity.Map, gunTip, endPoint, segments, gunRange / 10.0f);
            this._energyParticleEffect.Trigger(endPoint);

        }

        /// <summary>
        /// Draws only while _emitting. It opens and closes its own alpha-blended SpriteBatch pass,
        /// so it must be called outside any open Begin/End pair. Each line's _alpha scales the
        /// colour, so half-alpha branches draw fainter; _bolt lines pass 0.35 as the last argument
        /// and _bolt2 lines pass 1.0.
        /// </summary>
        public override void DrawEffect(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 screenGameFieldPosition, PlayerEntity playerEntity)
        {
            if (this._emitting)
            {
                // blend in lighting with background
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                // at the gun tip
                // at the end point or the mob hit location
                // we'd like the beam to sort of wiggle around
                if (_bolt != null)
                {
                    foreach (var line in _bolt)
                    {
                        Graphics.DrawLightning(spriteBatch, screenGameFieldPosition, line.StartPoint, line.EndPoint, Color.White * line._alpha, 0.35f);
                    }
                }
                if (_bolt2 != null)
                {
                    foreach (var line in _bolt2)
                    {
                        Graphics.DrawLightning(spriteBatch, screenGameFieldPosition, line.StartPoint, line.EndPoint, Color.White * line._alpha, 1.0f);
                    }
                }


                spriteBatch.End();

            }
        }


        /// <summary>
        /// Attacks are allowed regardless of the player's state.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            return true;
        }



    }


    /// <summary>
    /// Builds a jagged lightning path by repeated midpoint displacement.
    /// </summary>
    class LightningBolt
    {
        // A new instance is generated each time this function is called
        public static List<LineSegment> BuildBolt(Map map, Vector2 startPoint, Vector2 endPoint, int numGenerations, float maxOffset)
        {
            // startPoint is the gun tip, endpoint is some distance extending from that

            List<LineSegment> segments = new List<LineSegment>();
            // Starts from one straight segment. Each generation splits every segment at its
            // midpoint, pushed sideways by a random amount in [-scale, scale], and scale halves
            // each generation, e.g. maxOffset 10 gives ±10, ±5, ±2.5. Every call returns a new
            // list.
            segments.Add(new LineSegment (startPoint, endPoint));

            float scale = maxOffset;
            for (int j = 0; j < numGenerations; j++)
            {
                var subSegments = new List<LineSegment>();
                // Iterates over a copy because segments is modified inside the loop.
                subSegments.AddRange(segments);
                
                foreach(var segment in subSegments)
                {
                    // remove the old segment
                    segments.Remove(segment);

                    // find the center of the current segment
                    Vector2 center = Vector2.Lerp(segment.StartPoint, segment.EndPoint, 0.5f);

                    // perturb the center to create a new vertex
                    center += GeomUtils.Perpendicular(Vector2.Normalize(segment.EndPoint - segment.StartPoint)) * MathUtils.RandomFloat (-scale, scale);

                    // If the displaced midpoint is not walkable, the original segment has already
                    // been removed and nothing replaces it, so that stretch drops out of the bolt.
                    if (map.IsPointWalkable (center))
                    {

                        // add two new segments, using the new vertex
                        LineSegment seg1 = new LineSegment(segment.StartPoint, center);
                        seg1._alpha = segment._alpha;
                        segments.Add(seg1);
                        LineSegment seg2 = new LineSegment(center, segment.EndPoint);
                        seg2._alpha = segment._alpha;
                        segments.Add(seg2);

                        // With probability SPLIT_CHANCE, a branch leaves the new vertex. It
                        // continues the first half's direction at LENGTH_SCALE of that half's
                        // length, with half the parent's alpha. Branches are split again in later
                        // generations like any other segment.
                        if (MathUtils.random.NextDouble() < SPLIT_CHANCE)
                        {
                            // build new branch
                            var diff = center - segment.StartPoint;
                            var branchEndPoint = (diff * LENGTH_SCALE) + center;

                            // create a new segment
                            var seg3 = new LineSegment(center, branchEndPoint);
                            seg3._alpha = segment._alpha / 2.0f;
                            segments.Add(seg3);
                        }
                    }
                }

                scale /= 2;
            }

            return segments;
        }

        private static float LENGTH_SCALE = 0.7f;
        private static float SPLIT_CHANCE = 0.5f;
        private static float SMALL_ANGLE_OFFSET = 0.1f;

    }
}
