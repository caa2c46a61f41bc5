/*
 * Base for held melee weapons. It loads stats from the melee config, passes attack input from
 * SpaceGame._playerEntity to the ClickedSwing and Swing hooks, and on each Update projects the
 * weapon's collision points into world space. A swing starts in PerformWeaponAction, which sets
 * _attacking and plays an attack clip. The clip's keyframe triggers then enable collisions and, on
 * completion, clear both flags. While both flags are set, Update walks the integer points
 * bresenham2d returns between each point's previous and current world position, testing nearby
 * mobs, then the tree, prefab and bush hooks, then map tiles. The first mob hit or the first
 * non-walkable tile ends the swing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using System.Linq;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Weapons.Melee
{
    /// <summary>
    /// Subclasses supply CollisionPoints as offsets from the collision bone and override the empty
    /// hooks; the two flags below decide when those points are projected and when they can hit.
    /// </summary>
    class MeleeWeapon : HeldItem
    {
        private float _attackSpeed = 0.0f;
        /// <summary>
        /// Offsets from the weapon bone's start position, before mirroring and rotation; Update
        /// turns them into world points each frame.
        /// </summary>
        protected List<Vector2> _collisionPoints = new List<Vector2>();
        /// <summary>
        /// World positions from the previous attacking frame, paired by index with the current ones
        /// to form swept segments; cleared at each new attack.
        /// </summary>
        protected List<Vector2> _lastGlobalCollisionPoints = new List<Vector2>();
        public String _collisionBoneName;
        protected TextureBounds _collisionBoneTextureBounds;
        /// <summary>
        /// _collisionsEnabled is set by the enableCollisions trigger and gates projection;
        /// _attacking is set by PerformWeaponAction and gates hit testing. Both are cleared when
        /// the animation completes, on a hit and in Reset.
        /// </summary>
        protected bool _collisionsEnabled = false;
        protected bool _attacking = false;
        private bool _attackPosture = false;

        // FINAL TYPE VARIABLES
        MeleeWeaponType _meleeWeaponType;

        /// <summary>
        /// World positions from the latest Update; emptied every frame and filled only while
        /// collisions are enabled.
        /// </summary>
        protected List<Vector2> _drawPoints = new List<Vector2>();

        // AI
        bool _hasWarTime = false;
        protected float ai = 2000.0f;
        // END AI

        public MeleeWeapon(String itemName, String itemTextureName, String collisionBoneName) 
            : base (0, 0, ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet"), ContentHandler.GetCompiledRectangle("SpriteSheets/InventorySpriteSheetMap", itemTextureName))
        {
            _collisionBoneName = collisionBoneName;

            // Stats come from the melee config entry keyed by itemName; AttackSpeed later becomes
            // the PlaySpeedMultiplier of every attack clip.
            XML.MeleeWeaponData mwd = Config.GetMeleeWeaponConfigData(itemName);
            this.Description = mwd.Description;
            this.Weight = mwd.Weight;                        
            this.MinDamage = mwd.MinDamage;
            this.MaxDamage = mwd.MaxDamage;
            this.AttackSpeed = mwd.AttackSpeed;

            this.Category = "Melee";
        }

        /// <summary>
        /// Reacts to trigger strings embedded in the weapon's animations: animationComplete eases
        /// back to hold over 0.15 and ends the attack, enableCollisions opens the hit window, and
        /// attackStart raises AttackPosture.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            if (e.TriggerString == "animationComplete")
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.15f);
                _collisionsEnabled = false;
                _attacking = false;
            }
            else if (e.TriggerString == "enableCollisions")
            {
                _collisionsEnabled = true;
            }
            else if (e.TriggerString == "attackStart")
            {
                this.AttackPosture = true;
            }
        }

        /// <summary>
        /// Returns the weapon to rest; PlayHoldAnimation is virtual, so Spear chooses hold or idle
        /// here.
        /// </summary>
        public override void Reset()
        {
            this.PlayHoldAnimation();
            _collisionsEnabled = false;
            _attacking = false;
            AttackPosture = false;
        }

        // CLICK EVENTS AND CENTRALIZED, SHARED FUNCTIONALITY BETWEEN ALL WEAPONS
        public override void PrimaryAttackStart(PlayerEntity playerEntity)
        {
            // Input for any player other than SpaceGame._playerEntity is ignored; in this class,
            // the only path that starts an attack for another player is NetworkReceivedAction.
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.PrimaryAttackStart(playerEntity);

            // Identifier 0 marks the primary button; subclasses branch on it in ClickedSwing and
            // Swing.
            ClickedSwing(playerEntity, 0);
        }

        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.PrimaryAttackStop(playerEntity);
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.PrimaryAttackUpdate(gameTime, playerEntity);

            // Called every update while primary is held, so Swing itself must refuse to restart an
            // attack that is already running.
            Swing(playerEntity, 0);
        }


        public override void SecondaryAttackStart(PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.SecondaryAttackStart(playerEntity);

            // Identifier 1 marks the secondary button.
            ClickedSwing(playerEntity, 1);
        }

        public override void SecondaryAttackStop(PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.SecondaryAttackStop(playerEntity);
        }

        public override void SecondaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }

            base.SecondaryAttackUpdate(gameTime, playerEntity);

            Swing(playerEntity, 1);
        }


        /// <summary>
        /// Hook for the frame a button is pressed; does nothing here.
        /// </summary>
        protected virtual void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {

        }

        /// <summary>
        /// Hook for every frame a button stays held; does nothing here.
        /// </summary>
        protected virtual void Swing(PlayerEntity playerEntity, int identifier)
        {

        }

        // UPDATE MELEE WEAPON SPECIFIC FUNCTIONALITY
        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);

            // Cleared before the early return so no stale points survive once collisions are off.
            _drawPoints.Clear();
            if (!_collisionsEnabled)
            {
                return;
            }

            List<Vector2> curGlobalCollisionPoints = new List<Vector2>();

            curGlobalCollisionPoints.Clear();

            // The weapon bone's position and rotation come from the weapon's own animation. The
            // shoulder pivot comes from the player's frontUpperarm bone. Both are combined with
            // the player's draw position below.
            int boneIndex = _holdAnimationPlayer.GetBoneTransformIndex(_collisionBoneName);
            BoneTransformation weaponBoneTransformation = _holdAnimationPlayer.BoneTransformations[boneIndex];

            boneIndex = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation frontArmBoneTransformation = playerEntity._animationPlayer.BoneTransformations[boneIndex];

            Vector2 shoulderOffset = frontArmBoneTransformation.Position;
            // True when facing direction -1, then flipped if _turned; e.g. Direction -1 with
            // _turned true gives false, so the mirrored branch below is used.
            bool inverted = (playerEntity.Direction == -1);

            if (playerEntity._turned)
            {
                inverted = !inverted;
            }

            // The player position plus its animation offsets; the shoulder pivot is built on it.
            Vector2 drawPosition = new Vector2(playerEntity.X + playerEntity._animationOffsetX, playerEntity.Y + playerEntity._animationOffsetY);
            Vector2 shoulderPosition;

            // The shoulder Y offset is always added; only the sign of the X offset depends on
            // facing.
            if (inverted)
            {
                shoulderPosition = new Vector2(drawPosition.X + shoulderOffset.X, drawPosition.Y + shoulderOffset.Y);
            }
            else
            {
                shoulderPosition = new Vector2(drawPosition.X - shoulderOffset.X, drawPosition.Y + shoulderOffset.Y);
            }

            if (inverted)
            {
                // For each point: start at the shoulder plus the weapon bone offset, add the point
                // offset, rotate with rotatePoint around the start by the bone rotation, then
                // around the shoulder by HoldRotation.
                foreach (Vector2 vec in _collisionPoints)
                {
                    Vector2 startPosition = new Vector2(shoulderPosition.X + weaponBoneTransformation.Position.X, shoulderPosition.Y + weaponBoneTransformation.Position.Y);
                    Vector2 endPosition = new Vector2(startPosition.X + vec.X, startPosition.Y + vec.Y);

                    Vector2 point1 = Utils.GeomUtils.rotatePoint(endPosition, startPosition, weaponBoneTransformation.Rotation);
                    Vector2 point2 = Utils.GeomUtils.rotatePoint(point1, shoulderPosition, playerEntity.HoldRotation);

                    _drawPoints.Add(point2);
                    curGlobalCollisionPoints.Add(point2);
                }
            }
            else
            {
                // Mirror of the loop above: X offsets are subtracted and the weapon bone rotation
                // is negated, while HoldRotation is used unchanged.
                foreach (Vector2 vec in _collisionPoints)
                {
                    Vector2 startPosition = new Vector2(shoulderPosition.X - weaponBoneTransformation.Position.X, shoulderPosition.Y + weaponBoneTransformation.Position.Y);
                    Vector2 endPosition = new Vector2(startPosition.X - vec.X, startPosition.Y + vec.Y);

                    Vector2 point1 = Utils.GeomUtils.rotatePoint(endPosition, startPosition, -weaponBoneTransformation.Rotation);
                    Vector2 point2 = Utils.GeomUtils.rotatePoint(point1, shoulderPosition, playerEntity.HoldRotation);

                    _drawPoints.Add(point2);
                    curGlobalCollisionPoints.Add(point2);
                }
            }

            // Projection above needs only _collisionsEnabled; hit testing also needs _attacking.
            if (!_attacking)
            {
                return;
            }

            // last keeps the previous frame's list for this sweep, while LastGlobalCollisionPoints
            // takes this frame's points for the next one.
            List<Vector2> last = LastGlobalCollisionPoints;
            {
                LastGlobalCollisionPoints = curGlobalCollisionPoints;

                // Always use the larger list as our last list of points. 
                // Some weapons don't have as many collision points and we want to enforce bresenham along all cp's. 
                int curPointsCount = curGlobalCollisionPoints.Count();
                int lastPointsCount = last.Count();
                // Makes last at least as long as the current list, so indexing by pointIndex in
                // the checks stays in range. After the clear in PerformWeaponAction, last is empty
                // and gets replaced by the current list, so on that frame every segment is a
                // single point.
                if (lastPointsCount < curPointsCount)
                {
                    last = curGlobalCollisionPoints;
                    lastPointsCount = curPointsCount;
                }

                DateTime start = DateTime.Now;

                float myCenterX = (playerEntity.X + playerEntity.Width / 2);
                float myCenterY = (playerEntity.Y + playerEntity.Height / 2);

                // Collision Checking with Living Entities
                List<LivingEntity> livingEntities = new List<LivingEntity>();

                // Keeps only chunk mobs whose centre passes isWithin against the player's centre
                // with 300, before any per-point testing.
                foreach (LivingEntity livingEntity in playerEntity.CurChunk.NearbyMobs)
                {
                        float livingEntityCenterX = livingEntity.X + livingEntity.Width / 2;
                        float livingEntityCenterY = livingEntity.Y + livingEntity.Height / 2;
                        if (Utils.GeomUtils.isWithin(myCenterX, myCenterY, livingEntityCenterX, livingEntityCenterY, 300))
                        {
                            livingEntities.Add(livingEntity);
                        }
                    }
                

                // Stops at the first entity hit; the hit also clears _attacking, so no other
                // entity can be hit for the rest of this swing.
                foreach (LivingEntity entity in livingEntities)
                {
                    bool hit = checkEntityCollision(entity, playerEntity, map, curGlobalCollisionPoints, last);
                    if (hit)
                        break;
                }

                // These hooks and the tile check still run in a frame where an entity was hit,
                // with the same two point lists.
                CheckTrees(playerEntity, map, myCenterX, myCenterY, curGlobalCollisionPoints, last);
                CheckStaticPrefabs(playerEntity, map, myCenterX, myCenterY, curGlobalCollisionPoints, last);
                CheckBushes(playerEntity, map, myCenterX, myCenterY, curGlobalCollisionPoints, last);

                TimeSpan determine_tile_hits = (DateTime.Now - start);
                checkTileCollisions(playerEntity, map, curGlobalCollisionPoints, last);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it gets the player centre and both point lists built by
        /// Update.
        /// </summary>
        public virtual void CheckTrees(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {

        }

        public virtual void CheckStaticPrefabs(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {

        }

        public virtual void CheckBushes(PlayerEntity playerEntity, Map map, float myCenterX, float myCenterY, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {

        }


        /// <summary>
        /// Clears _attacking so a swing in progress stops hit testing on equip; _collisionsEnabled
        /// is left unchanged.
        /// </summary>
        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);
            _attacking = false;
        }

        /// <summary>
        /// Draws the marker texture centred on each CollisionPoints entry, minus
        /// screenGameFieldPosition. It opens and closes its own SpriteBatch, so it can't be called
        /// between another Begin and End on the same batch.
        /// </summary>
        public void DrawCollisionPoints(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {      
            spriteBatch.Begin();

            foreach(Vector2 pos in this.CollisionPoints)
            {
                spriteBatch.Draw(_visibleCollisionThing, new Vector2(pos.X - screenGameFieldPosition.X - (_visibleCollisionThing.Width / 2), pos.Y - screenGameFieldPosition.Y - (_visibleCollisionThing.Height / 2)), _visibleCollisionThing.Bounds, Color.White);
            }

            spriteBatch.End();
        }

        public float AttackSpeed
        {
            get { return _attackSpeed; }
            set { _attackSpeed = value; }
        }
        /// <summary>
        /// The setter replaces the list reference; Spear uses it to install its origin-adjusted
        /// offsets.
        /// </summary>
        public List<Vector2> CollisionPoints
        {
            get { return _collisionPoints; }
            set { _collisionPoints = value; }
        }
        public List<Vector2> LastGlobalCollisionPoints
        {
            get { return _lastGlobalCollisionPoints; }
            set { _lastGlobalCollisionPoints = value; }
        }
        /// <summary>
        /// Raised by the attackStart trigger; in this class, only Reset clears it.
        /// </summary>
        public bool AttackPosture
        {
            get { return _attackPosture; }
            set { _attackPosture = value; }
        }
        /// <summary>
        /// Plain flag; Spear sets it true.
        /// </summary>
        public bool HasWarTime
        {
            get { return _hasWarTime; }
            set { _hasWarTime = value; }
        }

        /// <summary>
        /// Returns true on the first hit and ends the swing. Dying or dead entities never register.
        /// Only SpriteAnimatedDynamicEntity and RiggedEntity are tested; any other LivingEntity
        /// returns false.
        /// </summary>
        private bool checkEntityCollision(LivingEntity livingEntity, PlayerEntity playerEntity, Map map, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {
            if (livingEntity.Dying)
                return false;
            if (livingEntity.IsDead)
                return false;

            if (livingEntity is SpriteAnimatedDynamicEntity)
            {
                SpriteAnimatedDynamicEntity mob = (SpriteAnimatedDynamicEntity)livingEntity;
                int numPoints = curGlobalCollisionPoints.Count();

                for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
                {
                    Vector2 curPoint = curGlobalCollisionPoints[pointIndex];

                    // A cheap rough-radius test on the current point, done before walking the
                    // segment.
                    if (!livingEntity.IsWithinRoughBoundingRadius(curPoint))
                    {
                        continue;
                    }

                    Vector2 lastPoint = lastGlobalCollisonPoints[pointIndex];

                    // The casts truncate toward zero, e.g. -0.5 becomes 0. Every integer point
                    // from the last position to the current one is tested, so a point that moves
                    // far in one frame still passes over thin targets.
                    List<Utils.IntPoint> points = Utils.GeomUtils.bresenham2d((int)lastPoint.X, (int)lastPoint.Y, (int)curPoint.X, (int)curPoint.Y);

                    foreach (Utils.IntPoint point in points)
                    {
                        // Sprite mobs are hit by a per-point test; the point is passed on to
                        // DamagedByMelee.
                        if (mob.IsPointColliding(point.X, point.Y))
                        {
                            mob.DamagedByMelee(playerEntity, this, point);
                            HitEntity(livingEntity);

                            _collisionsEnabled = false;
                            _attacking = false;

                            return true;
                        }
                    }
                }
            }
            else if (livingEntity is RiggedEntity)
            {
                RiggedEntity mob = (RiggedEntity)livingEntity;
                int numPoints = curGlobalCollisionPoints.Count();

                for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
                {
                    Vector2 curPoint = curGlobalCollisionPoints[pointIndex];

                    if (!livingEntity.IsWithinRoughBoundingRadius(curPoint))
                    {
                        continue;
                    }

                    Vector2 lastPoint = lastGlobalCollisonPoints[pointIndex];

                    List<Utils.IntPoint> points = Utils.GeomUtils.bresenham2d((int)lastPoint.X, (int)lastPoint.Y, (int)curPoint.X, (int)curPoint.Y);

                    foreach (Utils.IntPoint point in points)
                    {
                        // Rigged mobs are hit when GetBoneAtPoint returns a bone; that bone is
                        // passed to DamagedBoneByMelee.
                        Bone boneAtPoint = mob.GetBoneAtPoint(new Vector2((float)point.X, (float)point.Y));

                        if (boneAtPoint != null)
                        {
                            mob.DamagedBoneByMelee(playerEntity, this, point, boneAtPoint);
                            HitEntity(livingEntity);

                            _collisionsEnabled = false;
                            _attacking = false;

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks each point's swept segment through tile space and stops at the first non-walkable
        /// tile, which ends the swing.
        /// </summary>
        protected virtual void checkTileCollisions(PlayerEntity playerEntity, Map map, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints)
        {
            int numPoints = curGlobalCollisionPoints.Count();

            for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
            {
                Vector2 curPoint = curGlobalCollisionPoints[pointIndex];
                Vector2 lastPoint = lastGlobalCollisonPoints[pointIndex];

                // Math.Floor rather than a plain cast, so negative coordinates round down: -0.5
                // gives -1, not 0.
                List<Utils.IntPoint> points = Utils.GeomUtils.bresenham2d((int)Math.Floor(lastPoint.X), (int)Math.Floor(lastPoint.Y), (int)Math.Floor(curPoint.X), (int)Math.Floor(curPoint.Y));

                int numIntPointsInSwing = points.Count();

                for (int i = 0; i < numIntPointsInSwing; i++)
                {
                    Utils.IntPoint point = points[i];

                    // Pixel to tile with a divisor of 32: x = 70 gives 2.19, floored to 2; x = -5
                    // gives -0.16, floored to -1.
                    int tileX = (int)Math.Floor((double)(point.X / 32f));
                    int tileY = (int)Math.Floor((double)(point.Y / 32f));

                    // expicit in-range check
                    if (tileY <= 0 || tileY >= map.GetNumRows())
                    {
                        // Reached for rows at or below 0 or at or beyond GetNumRows, so row 0 is
                        // never tested.
                        continue;
                    }

                    // Columns pass through LoopInt with the column count before the walkability
                    // and tile lookups.
                    int loopedTileX = Utils.MathUtils.LoopInt(map.GetNumCols(), tileX);

                    if (!map.IsTileWalkable(loopedTileX, tileY))
                    {
                        Tile hitTile = map.GetTileUnsafe(loopedTileX, tileY);

                        // Dirt or grass covering IDs spray dirt and stone covering sprays stone.
                        // The CoveringType check below is separate, so one tile can trigger two
                        // sprays.
                        if (hitTile.TileID == (int)TileID.DIRT_COVERING ||
                            hitTile.TileID == (int)TileID.GRASS_COVERING)
                        {
                            Particles.ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/dirt_spray").Trigger(new Vector2(point.X, point.Y));
                        }
                        else if (hitTile.TileID == (int)TileID.STONE_COVERING)
                        {
                            Particles.ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/stone_spray").Trigger(new Vector2(point.X, point.Y));
                        }

                        if (hitTile.CoveringType == CoveringType.GRASS)
                        {
                            Particles.ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/grass_spray").Trigger(new Vector2(point.X, point.Y));
                        }

                        // Only the first blocking tile is reported; the return also skips all
                        // remaining points.
                        HitBlock(playerEntity, map, tileX, tileY);

                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                        _attacking = false;
                        _collisionsEnabled = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void HitTreeSegment(PlayerEntity playerEntity, Map map, Background.GrowingPlant growingPlant, Background.TreeSegment treeSegment)
        {

        }


        /// <summary>
        /// Default reaction to an entity hit: start easing back to hold unless already there or
        /// mid-transition.
        /// </summary>
        protected virtual void HitEntity(LivingEntity livingEntity)
        {
            if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
            }
        }

        /// <summary>
        /// Reads one byte as a WeaponAction and replays it through PerformWeaponAction for the
        /// given player, bypassing the input checks in ClickedSwing and Swing.
        /// </summary>
        public virtual void NetworkReceivedAction(PlayerEntity playerEntity, Lidgren.Network.NetIncomingMessage inmsg)
        {
            Entities.HeldItems.WeaponAction weaponAction = (Entities.HeldItems.WeaponAction)inmsg.ReadByte();
            PerformWeaponAction(playerEntity, weaponAction);
        }

        /// <summary>
        /// Starts an attack. It clears the last-frame points so the new swing doesn't sweep from
        /// the old one's end, sets WarTime to 5000 and _attacking, and plays the clip scaled by
        /// AttackSpeed. Collisions stay off until the clip's enableCollisions trigger. Any other
        /// action does nothing.
        /// </summary>
        protected virtual void PerformWeaponAction(PlayerEntity playerEntity, Entities.HeldItems.WeaponAction weaponAction)
        {
            switch (weaponAction)
            {
                case Entities.HeldItems.WeaponAction.PRIMARY_ATTACK:

                    LastGlobalCollisionPoints.Clear();
                    playerEntity.WarTime = 5000;
                    _attacking = true;
                    _holdAnimationPlayer.TransitionToAnimation("primaryAttack", 0.25f);
                    _holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    break;
                case Entities.HeldItems.WeaponAction.SECONDARY_ATTACK:

                    LastGlobalCollisionPoints.Clear();
                    playerEntity.WarTime = 5000;
                    _attacking = true;
                    _holdAnimationPlayer.TransitionToAnimation("secondaryAttack", 0.25f);

                    _holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    break;
                case Entities.HeldItems.WeaponAction.CRITICAL_ATTACK:

                    LastGlobalCollisionPoints.Clear();
                    playerEntity.WarTime = 5000;
                    _attacking = true;
                    _holdAnimationPlayer.TransitionToAnimation("criticalAttack", 0.25f);

                    _holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Default reaction to a blocking tile, with the same guard as HitEntity.
        /// </summary>
        public virtual void HitBlock(PlayerEntity playerEntity, Map map, int tileX, int tileY)
        {
            if (!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "hold")
            {
                this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
            }
        }
    }
}
