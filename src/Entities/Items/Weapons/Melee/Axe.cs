/*
 * Defines a melee axe that chops tree segments, damages bushes and removes static prefabs. The
 * constructor loads its animations and texture atlas and turns configured collision points into
 * offsets from the held texture's origin. Swing and ClickedSwing start attacks locally and send
 * them through SpaceGame._client. The Check methods test the swing's collision points against
 * nearby world objects, and the hit handlers end the attack by clearing _attacking and
 * _collisionsEnabled and blending back to hold. HandleAnimations switches between hold and idle
 * based on the player's WarTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Items;
using Demina;
using SpaceGame.Entities.HeldItems;
using SpaceGame;
using SpaceGame.Background;
using SpaceGame.Particles;
using SpaceGame.Crafting;
using SpaceGame.Flora;
using SpaceGame.XML;

namespace SpaceGame.Entities.Items.Weapons.Melee
{
    class Axe : MeleeWeapon
    {
        /// <summary>
        /// This atlas texture is drawn by DrawHeldItem using the sub-rectangle and origin stored in
        /// _collisionBoneTextureBounds.
        /// </summary>
        protected Texture2D _axeCompiledTexture;
        protected TextureDictionary _axeDict;
        /// <summary>
        /// The bone name whose transform places the drawn axe. It must exist in the hold
        /// animations.
        /// </summary>
        protected static String _axeBoneName = "axe";

        /// <summary>
        /// A tree segment's health is 1, so each hit takes one.
        /// </summary>
        private int _treeDamage = 1;

        /// <summary>
        /// The config collision points are converted to offsets from the held texture's origin. For
        /// example, a point at (20, 5) with origin (8, 4) becomes (12, 1).
        /// </summary>
        public Axe(String itemName, String itemTextureName, String heldTextureName, String collisionBoneName)
            : base(itemName, itemTextureName, collisionBoneName)
        {
            this.AddAnimation("hold", ContentHandler.GetAnimation("Animations/Weapons/Melee/Axe/axe_hold"));
            this.AddAnimation("idle", ContentHandler.GetAnimation("Animations/Weapons/Melee/Axe/axe_idle"));
            this.AddAnimation("primaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Axe/axe_chop"));
            this.AddAnimation("secondaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Axe/axe_alt_click"));
            this._axeCompiledTexture = ContentHandler.GetTexture("Animations/Weapons/Melee/Axe/axeCompiled");
            this._axeDict = ContentHandler.getTextureDictionary("Animations/Weapons/Melee/Axe/axeDict");
            this._collisionBoneTextureBounds = ContentHandler.getTextureBounds(heldTextureName, "Animations/Weapons/Melee/Axe/axeDict");

            MeleeWeaponData meleeConfigData = Config.GetMeleeWeaponConfigData(itemName);
            Vector2 bonePosition = this._collisionBoneTextureBounds.Origin;
            List<Vector2> collisionPoints = meleeConfigData.CollisionPoints;
            List<Vector2> globalCollisionPoints = new List<Vector2>();

            foreach (Vector2 vector in collisionPoints)
            {
                globalCollisionPoints.Add(new Vector2(vector.X - bonePosition.X, vector.Y - bonePosition.Y));
            }

            this.CollisionPoints = globalCollisionPoints;
            this.HasWarTime = true;
            this._hidesBackArm = true;
        }

        /// <summary>
        /// Does nothing without a current player. Otherwise it starts hold or idle at once, with no
        /// blending, depending on WarTime.
        /// </summary>
        public override void PlayHoldAnimation()
        {
            if (this._curPlayerEntity == null) { return; }

            if (this._curPlayerEntity.WarTime > 0)
            {
                this._holdAnimationPlayer.StartAnimation("hold");
            }
            else
            {
                this._holdAnimationPlayer.StartAnimation("idle");
            }
        }

        /// <summary>
        /// During an attack the animation is left alone. The playback speed is set to AttackSpeed
        /// only when a transition to hold or idle starts.
        /// </summary>
        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (!this._attacking) {
                if (playerEntity.WarTime > 0)
                {
                    if (this._holdAnimationPlayer.CurrentAnimation != "hold" && !this._holdAnimationPlayer.Transitioning)
                    {
                        this._holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                        this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    }
                }
                else
                {
                    if (this._holdAnimationPlayer.CurrentAnimation != "idle" && !this._holdAnimationPlayer.Transitioning)
                    {
                        this._holdAnimationPlayer.TransitionToAnimation("idle", 0.6f);
                        this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the held texture region at the axe bone's position and rotation, pivoting on the
        /// texture bounds' origin, at unit scale.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            int handItemIndex = this._holdAnimationPlayer.GetBoneTransformIndex(Axe._axeBoneName);
            BoneTransformation handItemTransform = this._holdAnimationPlayer.BoneTransformations[handItemIndex];
            spriteBatch.Draw(_axeCompiledTexture,
                    new Vector2(handItemTransform.Position.X, handItemTransform.Position.Y),
                    _collisionBoneTextureBounds.Location,
                    Color.White, handItemTransform.Rotation,
                    _collisionBoneTextureBounds.Origin,
                    new Vector2(1, 1),
                SpriteEffects.None, 0);
        }

        /// <summary>
        /// WarTime is set to 5000 on every call, even when no attack starts. Identifier 0 gives the
        /// primary attack and 1 the secondary attack. Both require no current attack and no
        /// "glance" animation.
        /// </summary>
        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {
            playerEntity.WarTime = 5000;

            if (identifier == 0 && !this._attacking && this._holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                // Performing the action locally before sending it keeps the local animation from
                // waiting on the network.
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !this._attacking && this._holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
            }
        }

        /// <summary>
        /// Same as ClickedSwing, but it also refuses to start while the hold animation is
        /// mid-transition.
        /// </summary>
        protected override void Swing(PlayerEntity playerEntity, int identifier)
        {
            playerEntity.WarTime = 5000;

            if (identifier == 0 && !this._attacking &&
                !this._holdAnimationPlayer.Transitioning && this._holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !this._attacking &&
                !this._holdAnimationPlayer.Transitioning && this._holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
            }
        }

        public int TreeDamage
        {
            get { return this._treeDamage; }
            set { this._treeDamage = value; }
        }

        /// <summary>
        /// Ends the attack so one swing damages at most one segment. The damage is sent as
        /// TreeDamage rather than applied here.
        /// </summary>
        protected override void HitTreeSegment(PlayerEntity playerEntity, Map map, GrowingPlant growingPlant, TreeSegment treeSegment)
        {
            this._attacking = false;
            this._collisionsEnabled = false;

            if(this._holdAnimationPlayer.CurrentAnimation != "hold" && !this._holdAnimationPlayer.Transitioning)
            {
                this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
            }

            // When PooBrain is true, the tree segment is not damaged.
            if (!playerEntity.PooBrain)
            {
                SpaceGame._client.SendDamageTreeSegment(this.TreeDamage, map, growingPlant, treeSegment);
            }
        }

        /// <summary>
        /// Each hit removes 1 health. When health reaches 0 or below, the bush breaks and is
        /// removed from the map.
        /// </summary>
        protected void HitBush(PlayerEntity playerEntity, Map map, Bush bush)
        {
            this._attacking = false;
            this._collisionsEnabled = false;

            if (this._holdAnimationPlayer.CurrentAnimation != "hold" && !this._holdAnimationPlayer.Transitioning)
            {
                this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
            }

            bush.Health -= 1;
            if (bush.Health <= 0)
            {
                bush.Break();
                map.RemoveBush(bush);
            }
        }

        /// <summary>
        /// Uses the chunk at the given center. The first prefab within 1000 units of the player
        /// that contains any current collision point is removed, and then the method returns, so at
        /// most one prefab is removed per call.
        /// </summary>
        public override void CheckStaticPrefabs(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {
            Chunk chunk = map.GetChunkAtPoint(new Vector2(myCenterX, myCenterY));

            foreach (Prefabs.StaticPrefab staticPrefab in chunk.NearbyStaticPrefabs)
            {
                if (GeomUtils.isWithin(
                    staticPrefab.X + staticPrefab.Width / 2, staticPrefab.Y + staticPrefab.Height / 2,
                    playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y,
                    1000f))
                {
                    foreach (Vector2 point in curGlobalCollisionPoints)
                    {
                        if (staticPrefab.IsAtPoint(point))
                        {
                            map.RemoveStaticPrefab(staticPrefab);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A segment is hit only if it is the segment nearest the mouse and a swing path crosses
        /// it. lastGlobalCollisonPoints must have at least as many entries as the current list.
        /// </summary>
        public override void CheckTrees(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {
            Vector2 mousePos = new Vector2(playerEntity.GlobalMouseX, playerEntity.GlobalMouseY);

            Chunk curChunk = map.GetChunkAtPoint(new Vector2(myCenterX, myCenterY));
            // Scans the 3 by 3 block of chunks around the center. X wraps around the map width,
            // and rows outside the map are skipped.
            for (int x = curChunk.X - 1; x <= curChunk.X + 1; x++)
            {
                int offsetChunkX = MathUtils.LoopInt(map.NumChunksWidth, x);

                for (int y = curChunk.Y - 1; y <= curChunk.Y + 1; y++)
                {
                    if (y < 0 || y >= map.NumChunksHeight) { continue; }

                    Chunk chunk = map.GetChunk(offsetChunkX, y);

                    foreach (GrowingPlant growingPlant in chunk.GrowingPlants)
                    {
                        if (growingPlant.IsPointColliding(mousePos))
                        {
                            TreeSegment clickedTreeSegment = map.GetClosestTreeSegmentAtPoint(mousePos);
                            if (clickedTreeSegment == null) { continue; }
                            int count = curGlobalCollisionPoints.Count();
                            for (int i = 0; i < count; i++)
                            {
                                Vector2 curPos = curGlobalCollisionPoints[i];
                                Vector2 lastPos = lastGlobalCollisonPoints[i];
                                float distance = Vector2.Distance(curPos, lastPos);

                                // A point that moved more than 100 units since the last frame is
                                // skipped, so no long line is traced for it.
                                if (distance > 100f) { continue; }

                                // Tracing every integer point between the last and current
                                // position catches a fast swing that passes through the segment
                                // between frames.
                                List<IntPoint> points = GeomUtils.bresenham2d((int)lastPos.X, (int)lastPos.Y, (int)curPos.X, (int)curPos.Y);
                                foreach (IntPoint point in points)
                                {
                                    if (growingPlant.GetSegmentAt(new Vector2(point.X, point.Y)) == clickedTreeSegment)
                                    {
                                        this._attacking = false;
                                        this._collisionsEnabled = false;
                                        TreeSegment treeSegment = growingPlant.GetSegmentAt(new Vector2(point.X, point.Y));
                                        // The particles are placed at the segment's position, not
                                        // at the contact point.
                                        ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/wood_chips").Trigger(new Vector2(
                                            treeSegment._position.X, treeSegment._position.Y));
                                        this.HitTreeSegment(playerEntity, map, growingPlant, treeSegment);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This works like CheckStaticPrefabs, but it plays wood chips at the contact point and
        /// passes the first bush hit to HitBush.
        /// </summary>
        public override void CheckBushes(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {
            Chunk chunk = map.GetChunkAtPoint(new Vector2(myCenterX, myCenterY));
            int count = chunk.NearbyBushes.Count;
            for (int i = 0; i < count; i++)
            {
                Bush bush = chunk.NearbyBushes[i];
                if (GeomUtils.isWithin(
                    bush.BaseCenter.X, bush.BaseCenter.Y,
                    playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y,
                    1000f))
                {
                    foreach (Vector2 point in curGlobalCollisionPoints)
                    {
                        if (bush.IsAtPoint(point))
                        {
                            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/wood_chips").Trigger(new Vector2(point.X, point.Y));
                            this.HitBush(playerEntity, map, bush);
                            return;
                        }
                    }
                }
            }
        }
    }
}
