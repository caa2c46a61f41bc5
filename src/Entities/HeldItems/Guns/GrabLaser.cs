/*
 * A wrist tool that pulls loose items in the world toward the player while the primary or middle
 * action is held: starting either action sets _isSucking, and stopping it clears the list of
 * pulled items. For the local player, each PrimaryAttackUpdate finds the wrist's world position,
 * adds nearby items that are inside grab range, inside a cone around the aim and, except for
 * arrows, in line of sight, then speeds every listed item toward the player. When the server is
 * running, an item that reaches the player goes into the inventory. New grabs and periodic
 * position updates go to the client as compressed item lists. For other players the update only
 * pulls items already in the list, and DrawEffect draws beam targets and a cyan outline around
 * each pulled item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Utils;
using SpaceGame.Items;
using Demina;
using SpaceGame.Particles;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items.RiggedItems;
using SpaceGame.Entities.Items.Furniture;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Containers;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class GrabLaser : HeldItem
    {
        #region members
        private static string _gunItemTextureName = "meg_tool_HUD";

        private static string _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";
        private static string _laserName = "laser";

        /// <summary>
        /// Static, so every instance shares it; each constructor reads it again from the sprite map
        /// before trimming it.
        /// </summary>
        private static Rectangle _laserBounds;

        private Texture2D _effectsTexture;

        /// <summary>
        /// World position of the beam origin at the wrist, rebuilt in each PrimaryAttackUpdate and
        /// used as the origin for range, cone and line-of-sight tests and for particles.
        /// </summary>
        private Vector2 _bulletSpawnLocation;

        protected string _laserBoneName = "wrist_tool";
        protected string _laserTextureName = "wrist_tool";

        protected BoneTransformation _laserTransformation;

        /// <summary>
        /// Half-width of the grab cone, so an item must lie within 30° on either side of the hold
        /// direction, 60° in all.
        /// </summary>
        private float _grabAngleDeg;

        private float _pullSpeedPerSecond;

        public bool _isSucking;
        /// <summary>
        /// Items currently being pulled; the local-player branch keeps it free of duplicates and of
        /// dead or out-of-world items.
        /// </summary>
        public List<InventoryItem> _suckingItems;
        private Effect _colorSwapEffect;

        /// <summary>
        /// Milliseconds between position updates for the pulled items sent through
        /// SpaceGame._client.
        /// </summary>
        private static int SUCK_UPDATE_TIME = 500;
        /// <summary>
        /// Grows by the frame time on every local update but returns to zero only when an update is
        /// sent.
        /// </summary>
        private double _timeSinceLastSuckUpdate;

        /// <summary>
        /// Running sum of beam angles added by DrawLaser; DrawEffect resets it to zero before using
        /// it.
        /// </summary>
        private float _curLaserRotationTotalRad;

        private float _averageLaserRotation;
        #endregion
        #region constructors
        public GrabLaser()
            : base(_gunItemTextureName)
        {
            _effectsTexture = ContentHandler.GetTexture(_effectTexturePath);
            // Reading the rectangle again before the one-pixel inset keeps the trim from
            // compounding on the shared static: a region 10 pixels high always becomes 8 pixels
            // high, starting one row lower.
            _laserBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, _laserName);
            _laserBounds.Y += 1;
            _laserBounds.Height -= 2;

            _bulletSpawnLocation = new Vector2(0, 0);

            _grabAngleDeg = 30f;
            _pullSpeedPerSecond = 60;

            Name = "Wrist Laser (Grab)";
            Description = "Allows the user to suck stuff up like a vacuum cleaner.";
            Category = "Gadget";

            DisplayHUDAmmo = false;

            _suckingItems = new List<InventoryItem>();

            // Holds float.MaxValue until DrawEffect first assigns an average.
            _averageLaserRotation = float.MaxValue;

            NewInventoryItemType = InventoryItemType.WRIST_LASER_GRAB;

            // Shader parameters for the additive outline pass in DrawEffect: half-intensity white
            // and 75% cyan.
            _colorSwapEffect = ContentHandler.GetEffect("FX/Color");
            _colorSwapEffect.Parameters["FromColor"].SetValue(Color.White.ToVector4() * 0.5f);
            _colorSwapEffect.Parameters["ToColor"].SetValue(Color.Cyan.ToVector4() * 0.75f);
        }
        #endregion
        #region methods
        /// <summary>
        /// The keys "hold", "dig" and "vaccuum" must match the strings that HandleAnimations tests
        /// and transitions to.
        /// </summary>
        protected override void LoadAnimations()
        {
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_default"));
            AddAnimation("dig", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_dig"));
            AddAnimation("vaccuum", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_vaccuumWIP"));
        }

        /// <summary>
        /// Caches the wrist bone's transform each time the hold animation recalculates held-item
        /// positions.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            int boneTransformIndex = holdAnimationPlayer.GetBoneTransformIndex(_laserBoneName);
            _laserTransformation = holdAnimationPlayer.BoneTransformations[boneTransformIndex];
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
        }

        public override void PlayHoldAnimation()
        {
            base.PlayHoldAnimation();
        }

        public override void PrimaryAttackStart(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStart(playerEntity);
            _isSucking = true;
        }

        public override void MiddleAttackStart(PlayerEntity playerEntity)
        {
            base.MiddleAttackStart(playerEntity);
            _isSucking = true;
        }

        /// <summary>
        /// Runs each frame of an active attack and first works out the wrist's world position. For
        /// the local player it then grabs, pulls and picks up items and sends network updates; for
        /// anyone else it only pulls items already listed.
        /// </summary>
        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            Map map = playerEntity.GetMap();
            // The front upper-arm bone offsets the player's origin; its Y is always added, while
            // its X is subtracted or added depending on facing.
            int bodyIndex = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation bodyTransformation = playerEntity._animationPlayer.BoneTransformations[bodyIndex];

            Vector2 bodyPosition = bodyTransformation.Position;

            float playerX;
            float playerY = playerEntity.Y + playerEntity._animationOffsetY + bodyPosition.Y;

            float rotation = playerEntity.HoldRotation;
            if (!playerEntity.isFlipped)
            {
                playerX = playerEntity.X + playerEntity._animationOffsetX - bodyPosition.X;
            }
            else
            {
                playerX = playerEntity.X + playerEntity._animationOffsetX + bodyPosition.X;
            }

            // Mirrors X when the player is flipped and negates Y, then rotates by the hold angle;
            // the negated wrist-bone position pushed through this gives the wrist's offset from
            // the arm point.
            Matrix rotationMatrix =
                Matrix.CreateScale(1f * (playerEntity.isFlipped ? -1 : 1), -1, 1)
                * Matrix.CreateRotationZ(rotation);


            int laserIndex = _holdAnimationPlayer.GetBoneTransformIndex(_laserBoneName);
            BoneTransformation laserTransformation = _holdAnimationPlayer.BoneTransformations[laserIndex];

            Vector2 beamDirection = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(_averageLaserRotation));
            beamDirection *= 5;

            _bulletSpawnLocation = Vector2.Transform(
                    new Vector2(-laserTransformation.Position.X, -laserTransformation.Position.Y),
                    rotationMatrix);
            if (!playerEntity.isFlipped)
            {
                rotation -= (float)Math.PI;
            }

            // Shifts the rotated offset into world space.
            _bulletSpawnLocation.X += playerX;
            _bulletSpawnLocation.Y += playerY;

            // Only the local player detects new items and picks them up; other players take the
            // pull-only branch below.
            if (playerEntity == SpaceGame._playerEntity)
            {
                /*** detect and add any nearby items to suck ***/
                float holdDeg = (float)GeomUtils.RadianToDegree(playerEntity.HoldRotation);
                // The offset is 270° when flipped and 90° otherwise, so a hold rotation of zero
                // puts the cone's centre at 270° or 90°, which is then compared with the angle
                // getAimAngleDeg gives for each item.
                if (playerEntity.isFlipped)
                {
                    holdDeg += 270;
                }
                else
                {
                    holdDeg += 90;
                }
                List<InventoryItem> newItems = new List<InventoryItem>();
                List<InventoryItem> nearbyItems = playerEntity.CurChunk.NearbyItems;
                foreach (InventoryItem item in nearbyItems)
                {
                    // Rigged, furniture and container items are never grabbed, and neither is
                    // anything not currently in the world.
                    if (item is RiggedItem || item is FurnitureItem)
                        continue;
                    if (item is ContainerItem)
                        continue;
                    if (!item.IsInWorld)
                        continue;

                    Vector2 itemPosition = item.GetGlobalDisplayCenter();

                    // This X offset is added to the item's X in every distance, angle and
                    // line-of-sight test below.
                    float itemX = map.DetermineEntityLoopOffsetX(item);

                    if (item is Placeable)
                    {
                        Placeable placeable = (Placeable)item;
                        // A placeable that is attached in any direction stays put; only free
                        // placeables can be pulled.
                        if (placeable.AttachedDirection != AttachDirection.NONE)
                        {
                            continue;
                        }
                    }

                    if (GeomUtils.isWithin(_bulletSpawnLocation.X, _bulletSpawnLocation.Y, itemX + itemPosition.X, itemPosition.Y, playerEntity.GrabRange))
                    {
                        float deg = GeomUtils.getAimAngleDeg(_bulletSpawnLocation.X, _bulletSpawnLocation.Y, itemX + itemPosition.X, itemPosition.Y);
                        float diffAngle = GeomUtils.diffAngleDeg(holdDeg, deg);

                        // For example, with holdDeg at 90 an item at 115° gives a difference of 25
                        // and is caught, while one at 125° gives 35 and is skipped; Math.Abs makes
                        // the side irrelevant.
                        if (Math.Abs(diffAngle) <= _grabAngleDeg)
                        {
                            // Items already in the list are not added again, so each grab is
                            // announced once.
                            if (!_suckingItems.Contains(item))
                            {
                                // Arrows are grabbed without a line-of-sight check; any other item
                                // needs a clear line from the wrist to its centre.
                                if (item is Arrow == false)
                                {
                                    if (!map.IsLineOfSight(_bulletSpawnLocation, new Vector2(itemX + itemPosition.X, itemPosition.Y)))
                                    {
                                        continue;
                                    }
                                }

                                // Floating is switched off and velocity zeroed, so the pull starts
                                // from rest.
                                if (item.Floating)
                                {
                                    item.Floating = false;
                                }

                                item.VelX = 0;
                                item.VelY = 0;

                                // A grabbed arrow is freed from whatever entity holds it and from
                                // its stuck state, and the tile under it is stored in
                                // _ignoreTileLoc.
                                if (item is Arrow)
                                {
                                    Arrow arrow = (Arrow)item;
                                    if (arrow._attachedToDynamicEntity != null)
                                    {
                                        arrow._attachedToDynamicEntity.DetachDynamicEntity(arrow);
                                        arrow._attachedToDynamicEntity = null;
                                    }

                                    arrow._isColliding = false;
                                    arrow._isAttached = false;
                                    IntPoint tileLoc = map.GetTileLocAtPoint(arrow.X, arrow.Y);
                                    arrow._ignoreTileLoc = tileLoc;
                                }
                                newItems.Add(item);
                            }
                        }
                    }
                }

                // Only this frame's new grabs are sent, in a single message, and only when there
                // are any.
                if (newItems.Count > 0)
                {
                    SpaceGame._client.SendPlayerStartSuckItems(compressSuckItems(newItems));
                }

                // The new items are appended after the message is sent, so the list then holds
                // both old and new items.
                _suckingItems.AddRange(newItems);

                if (_suckingItems.Count > 0)
                {
                    DrawEffectThisFrame = true;
                }

                int count = _suckingItems.Count;
                // Walking backwards lets RemoveAt(i) drop an entry without shifting the entries
                // not yet visited.
                for (int i = count - 1; i >= 0; i--)
                {
                    if (_suckingItems.Count <= 0)
                        break;

                    InventoryItem item = _suckingItems[i];
                    // Dead items and items no longer in the world are dropped from the list
                    // without being pulled.
                    if (item.IsDead)
                    {
                        _suckingItems.RemoveAt(i);
                        continue;
                    }

                    if (!item.IsInWorld)
                    {
                        _suckingItems.RemoveAt(i);
                        continue;
                    }

                    // These flags are set again every frame, for as long as the item stays in the
                    // list.
                    item._ignoreGravityThisUpdate = true;
                    item._dontEaseThisUpdate = true;
                    if (item.Floating)
                    {
                        item.Floating = false;
                    }

                    Vector2 itemPosition = item.GetGlobalDisplayCenter();

                    float itemX = map.DetermineEntityLoopOffsetX(item);

                    // The angle runs from the item to the player's centre, and half the resulting
                    // direction vector is added to the item's velocity each frame, so the pull
                    // builds up: with a direction of (1, 0), VelX grows by 0.5 per frame.
                    float deg = GeomUtils.getAimAngleDeg(itemX + itemPosition.X, itemPosition.Y, playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y);
                    Vector2 direction = GeomUtils.angleDegToVector(deg);

                    item.VelX += direction.X / 2.0f;
                    item.VelY += direction.Y / 2.0f;

                    // Pickup happens only while the server is running: the remote pickup message
                    // is sent, the item is added to the inventory and removed from the list, and
                    // it is marked as out of the world.
                    if (playerEntity.IsPointWithinRoughBoundingBox(item.CurGlobalCenter))
                    {
                        if (SpaceGame._server._serverRunning)
                        {
                            // An open container UI is closed before the item goes into the
                            // inventory.
                            if (item is ContainerItem)
                            {
                                ContainerItem containerItem = (ContainerItem)item;
                                containerItem.GetContainerUI().Close(SpaceGame._hud);
                            }

                            SpaceGame._server.SendPlayerPickUpItemRemote(playerEntity, item.ItemID);
                            playerEntity.GetInventory().AddItemAutoStack(item);
                            // Checks the list size before RemoveAt(i) so that index i is still
                            // valid.
                            if (_suckingItems.Count > i)
                            {
                                _suckingItems.RemoveAt(i);
                            }
                            item.IsInWorld = false;
                        }
                    }
                }

                if (_suckingItems.Count > 0)
                {
                    // One particle burst is emitted at the wrist each frame while anything is
                    // being pulled.
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/meg_grabber_emission").Trigger(_bulletSpawnLocation);
                }

                // Because the timer keeps growing while nothing is pulled, after 2000 ms of idling
                // the first frame with items sends an update at once; after that, updates go out
                // every 500 ms.
                _timeSinceLastSuckUpdate += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_suckingItems.Count > 0)
                {
                    if (_timeSinceLastSuckUpdate >= SUCK_UPDATE_TIME)
                    {
                        _timeSinceLastSuckUpdate = 0;
                        SpaceGame._client.SendPlayerSuckItemsUpdate(compressSuckItems(_suckingItems));
                    }
                }
            }
            else
            {
                // For other players this branch only adds the pull and skips gravity; it does no
                // scanning, pickup or network sends and works on whatever _suckingItems already
                // holds.
                int count = _suckingItems.Count;
                if (count > 0)
                {
                    for (int i = count - 1; i >= 0; i--)
                    {
                        InventoryItem item = _suckingItems[i];
                        item._ignoreGravityThisUpdate = true;

                        float deg = GeomUtils.getAimAngleDeg(item.CurGlobalCenter.X, item.CurGlobalCenter.Y, playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y);
                        Vector2 direction = GeomUtils.angleDegToVector(deg);

                        item.VelX += direction.X / 2.0f;
                        item.VelY += direction.Y / 2.0f;

                        Vector2 itemPosition = item.GetGlobalCenter();
                    }
                }

                if (_suckingItems.Count > 0)
                {
                    DrawEffectThisFrame = true;
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/meg_grabber_emission").Trigger(_bulletSpawnLocation);
                }
            }
        }

        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStop(playerEntity);
            // Clearing the list ends the pull and the per-frame flags; released items keep
            // whatever velocity they had built up.
            _suckingItems.Clear();

            _isSucking = false;
        }

        public override void MiddleAttackStop(PlayerEntity playerEntity)
        {
            base.MiddleAttackStop(playerEntity);
            _suckingItems.Clear();

            _isSucking = false;
        }

        /// <summary>
        /// Stretches the laser sprite from startPoint to endPoint: the origin is its top centre,
        /// the angle is turned by π, and the vertical scale is length divided by the trimmed
        /// height, so a length of 40 with a height of 8 gives a scale of 5. Each call also adds its
        /// angle to _curLaserRotationTotalRad.
        /// </summary>
        public void DrawLaser(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color)
        {
            float length = GeomUtils.distance(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            float rotation = GeomUtils.getAimAngleRad(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

            _curLaserRotationTotalRad += rotation;

            spriteBatch.Draw(_effectsTexture, new Vector2(startPoint.X - screenGameFieldPosition.X, startPoint.Y - screenGameFieldPosition.Y),
                new Rectangle?(_laserBounds), color * 75f, rotation + (float)Math.PI, new Vector2((float)(_laserBounds.Width / 2), 0f),
                new Vector2(1f, length / (float)_laserBounds.Height), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Does nothing unless PrimaryAttackUpdate set DrawEffectThisFrame. It adds a cyan laser
        /// target to the player for each pulled item, updates the average beam angle, and draws
        /// each item four times, offset diagonally through the colour-swap shader with additive
        /// blending, then once normally on top, which leaves a cyan halo at the edges.
        /// </summary>
        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity)
        {
            if (DrawEffectThisFrame)
            {
                _curLaserRotationTotalRad = 0;
                foreach (InventoryItem item in _suckingItems)
                {
                    Vector2 itemCenter = item.CurGlobalCenter;
                    if (item is Arrow)
                    {
                        Arrow arrow = (Arrow)item;
                        // A shot arrow is targeted half its width back along the direction its
                        // rotation gives, instead of at its centre.
                        if (arrow._shot)
                        {
                            Vector2 arrowTangentDir = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(arrow._displayRot) - 90);
                            itemCenter = arrow.DisplayPos - (arrowTangentDir * (arrow.Width / 2));
                        }
                    }
                    float itemX = playerEntity._map.DetermineEntityLoopOffsetX(item);
                    itemCenter.X += itemX;
                    playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.CYAN, itemCenter));
                }

                if (_suckingItems.Count > 0)
                {
                    // Averages the angles added by DrawLaser over the item count; for example, a
                    // total of 3 rad with 2 items gives 1.5 rad. With no items it falls back to
                    // the hold rotation.
                    _averageLaserRotation = _curLaserRotationTotalRad / _suckingItems.Count;
                }
                else
                {
                    _averageLaserRotation = playerEntity.HoldRotation;
                }

                // draw items with cyan
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, _colorSwapEffect);
                // Offsets of 1.5 pixels toward each of the four diagonals for the outline passes.
                Vector2 swap1 = new Vector2(-1.5f, -1.5f);
                Vector2 swap2 = new Vector2(1.5f, 1.5f);
                Vector2 swap3 = new Vector2(-1.5f, 1.5f);
                Vector2 swap4 = new Vector2(1.5f, -1.5f);
                foreach (InventoryItem item in _suckingItems)
                {                    
                    item.Draw(spriteBatch, screenGameFieldPosition + swap1);
                    item.Draw(spriteBatch, screenGameFieldPosition + swap2);
                    item.Draw(spriteBatch, screenGameFieldPosition + swap3);
                    item.Draw(spriteBatch, screenGameFieldPosition + swap4);
                }
                spriteBatch.End();
                // The second batch uses default settings and no shader, so the normal item sprites
                // cover the centre of the halo.
                spriteBatch.Begin();
                foreach (InventoryItem item in _suckingItems)
                {                    
                    item.Draw(spriteBatch, screenGameFieldPosition);
                }
                spriteBatch.End();
            }
        }

        /// <summary>
        /// While the primary or middle action is active and the effect was drawn this frame or the
        /// last one, blends into "vaccuum" over 0.2; otherwise it blends from "vaccuum" or "dig"
        /// back to "hold" over 0.5. Checking the last frame as well keeps the vacuum pose through a
        /// single frame without the effect.
        /// </summary>
        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);

            if (_primaryActive)
            {
                if (DrawEffectThisFrame || DrewEffectLastFrame)
                {
                    // Skipping the call while a transition is running keeps it from being
                    // restarted every frame.
                    if (_holdAnimationPlayer.CurrentAnimation != "vaccuum" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("vaccuum", 0.2f);
                    }
                    return;
                }
            }
            if (_middleActive)
            {
                if (DrawEffectThisFrame || DrewEffectLastFrame)
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "vaccuum" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("vaccuum", 0.2f);
                    }
                    return;
                }
            }

            if (_holdAnimationPlayer.CurrentAnimation == "vaccuum" || _holdAnimationPlayer.CurrentAnimation == "dig")
            {
                if (!_holdAnimationPlayer.Transitioning)
                {
                    _holdAnimationPlayer.TransitionToAnimation("hold", 0.5f);
                }
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            return true;
        }
        #region private methods
        /// <summary>
        /// Writes the item count, then ItemID, X, Y, VelX and VelY for each item, and compresses
        /// the bytes with Zip. An empty list produces only the count.
        /// </summary>
        private byte[] compressSuckItems(List<InventoryItem> items)
        {
            byte[] compressedData;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write(items.Count);
                foreach (InventoryItem newItem in items)
                {
                    writer.Write(newItem.ItemID);
                    writer.Write(newItem.X);
                    writer.Write(newItem.Y);
                    writer.Write(newItem.VelX);
                    writer.Write(newItem.VelY);
                }
                // The writer is flushed before ToArray so that any buffered bytes are included.
                writer.Flush();
                byte[] data = memoryStream.ToArray();
                compressedData = Zip.Compress(data);
            }
            return compressedData;
        }
        #endregion
        #endregion
        #region properties
        #endregion
    }
}
