/*
 * A wrist-mounted tool that burns whatever the cursor points at. The primary attack lights
 * campfires and smelting furnaces, burns foreground tiles or cuts tree segments. The secondary
 * attack burns background tiles. Each attack-update call rebuilds the beam origin from the
 * player's arm and hand bones, picks a target, asks the map to burn it and records the burning
 * tile. DrawEffect then adds laser targets for four points that crawl clockwise around that tile's
 * border. The attack-start calls reset those points to the tile corners, and HandleAnimations
 * switches between hold and dig depending on whether an effect was drawn this frame or the last.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Background;
using SpaceGame.Items;
using Demina;
using SpaceGame.Particles;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class WristLaser : HeldItem
    {
        private static string _gunItemTextureName = "meg_tool_HUD_red";

        /// <summary>
        /// Bone in the hold animation whose transform CalculateHeldItemPositions caches into
        /// _laserTransformation.
        /// </summary>
        protected string _laserBoneName = "wrist_tool";
        protected string _laserTextureName = "meg_digger";

        private static String _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
        private static String _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";

        private static String _laserName = "laser";
        /// <summary>
        /// Source rectangle of the laser sprite in the effects sheet; the constructor trims one
        /// pixel off its top and bottom.
        /// </summary>
        private static Rectangle _laserBounds;

        private Texture2D _effectsTexture;

        protected BoneTransformation _laserTransformation;

        protected TextureBounds _laserTextureBounds;

        //meg's digger raw
        private IntPoint _curBurningTile = new IntPoint(0, 0);
        /// <summary>
        /// Tree segment cut on the previous call, compared each frame so the beam sweep restarts
        /// when the target changes. It becomes null on calls that cut no tree, so looking away and
        /// back also restarts the sweep.
        /// </summary>
        private TreeSegment _lastBurningTreeSegment = null;
        private TreeSegment _curBurningTreeSegment = null;

        /// <summary>
        /// World position of the beam origin at the hand, rebuilt on every attack update and used
        /// for the emission particles and the secondary attack's light.
        /// </summary>
        Vector2 _bulletSpawnLocation = new Vector2(0, 0);

        /// <summary>
        /// _speedMultiplier and _power are passed to the map's burn calls and also set how fast the
        /// border points crawl in moveLaserDestPoint.
        /// </summary>
        private float _speedMultiplier = 3;
        private float _power = 2;

        /// <summary>
        /// Density of the tile burned most recently; moveLaserDestPoint divides _power by it, so
        /// denser tiles make the outline crawl more slowly.
        /// </summary>
        int _curTileBurningDensity = 0;

        //meg tool fractal raw
        Vector2 _relativePoint1 = new Vector2(0, 0);
        /// <summary>
        /// The four relative points are pixel offsets inside the burning tile, starting at its
        /// top-left, top-right, bottom-right and bottom-left corners; moveLaserDestPoint walks each
        /// one along the tile border.
        /// </summary>
        Vector2 _relativePoint2 = new Vector2(Map.TILE_WIDTH, 0);
        Vector2 _relativePoint3 = new Vector2(Map.TILE_WIDTH, Map.TILE_HEIGHT);
        Vector2 _relativePoint4 = new Vector2(0, Map.TILE_HEIGHT);

        //tree cutting
        float _curTreeCutPulse = 0;
        float _treeCutPulse = 500;
        /// <summary>
        /// Position of each of the two sweeping beams across the tree segment's width, from 0 to 1.
        /// Beam 0 starts at 0 moving up and beam 1 starts at 1 moving down, so they mirror each
        /// other.
        /// </summary>
        float _laser0PercentAcrossTreeSegment = 0;
        float _laser1PercentAcrossTreeSegment = 1;
        /// <summary>
        /// True while the matching beam's percent is moving back toward 0.
        /// </summary>
        bool _laser0BouncedTreeSegment = false;
        bool _laser1BouncedTreeSegment = true;
        float _burningPercent = 0;

        /// <summary>
        /// Source rectangles for the treeburn sprites in the effects sheet, filled in by the
        /// constructor.
        /// </summary>
        Rectangle _treeBurn1Bounds;
        Rectangle _treeBurn2Bounds;
        Rectangle _treeBurn3Bounds;
        Rectangle _treeBurn4Bounds;

        public WristLaser() : base(_gunItemTextureName)
        {
            _effectsTexture = ContentHandler.GetTexture(_effectTexturePath);
            // Rectangles are looked up by name in the compiled map of the effects sprite sheet.
            _laserBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, _laserName);

            //effect bounds
            _laserBounds.Y++;
            // Together with the Y increment above, this drops one pixel from both the top and
            // bottom edges; for example, Y 10 and height 8 becomes Y 11 and height 6.
            _laserBounds.Height -= 2;

            _treeBurn1Bounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "treeburn1");
            _treeBurn2Bounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "treeburn2");
            _treeBurn3Bounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "treeburn3");
            _treeBurn4Bounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, "treeburn4");

            Name = "wrist tool";
            Description = "The latest and greatest from the U.S.S. Hephaestus research wing, this modular tool allows the user to cut through virtually any material, provided enough power is supplied to it.";
            Category = "Gadget";
            
            // Keeps the HUD from showing an ammo count for this item.
            DisplayHUDAmmo = false;
            
            NewInventoryItemType = InventoryItemType.WRIST_LASER;
        }

        protected override void LoadAnimations()
        {
            // HandleAnimations compares against the keys hold, dig and vaccuum, so renaming a key
            // here means renaming it there too.
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_default"));
            AddAnimation("dig", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_dig"));
            AddAnimation("vaccuum", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_vaccuumWIP"));
        }

        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            // Finds the wrist_tool bone by name and keeps its current transform from the hold
            // animation player.
            int res = holdAnimationPlayer.GetBoneTransformIndex(_laserBoneName);

            _laserTransformation = holdAnimationPlayer.BoneTransformations[res];
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
        }

        public override void PlayHoldAnimation()
        {
            base.PlayHoldAnimation();
        }

        //allow the tool to sorta go off the corners of the tile it's burning
        private Vector2 moveLaserDestPoint(GameTime gameTime, Vector2 point)
        {
            //ok, we need the center to be like 10
            float effectiveSpeedMultiplier = _power / _curTileBurningDensity;
            // Worked example: _power 2 with a density of 4 gives a factor of 0.5. A density of 0
            // makes the float division yield infinity, which this cap turns into 10.
            if (effectiveSpeedMultiplier > 10) effectiveSpeedMultiplier = 10;

            // The four checks walk a point clockwise along the border: right along the top, down
            // the right side, left along the bottom and up the left side. At 16 ms per frame with
            // _speedMultiplier 3 and factor 0.5, a step is 16 / 1000 * 3 * 20 * 0.5 = 0.48 pixels.
            // Because the checks run in order, a point at the top-right corner first moves right,
            // is then clamped back onto the right edge and moves down in the same call.
            if (point.Y <= 0)
            {
                point.Y = 0;
                point.X += (gameTime.ElapsedGameTime.Milliseconds / 1000f * _speedMultiplier * 20 * effectiveSpeedMultiplier); //left
            }
            if (point.X >= Map.TILE_WIDTH)
            {
                point.Y += (gameTime.ElapsedGameTime.Milliseconds / 1000f * _speedMultiplier * 20 * effectiveSpeedMultiplier); //top
                point.X = Map.TILE_WIDTH;
            }
            if (point.Y >= Map.TILE_HEIGHT)
            {
                point.Y = Map.TILE_HEIGHT;
                point.X -= (gameTime.ElapsedGameTime.Milliseconds / 1000f * _speedMultiplier * 20 * effectiveSpeedMultiplier); //right
            }
            if (point.X <= 0)
            {
                point.Y -= (gameTime.ElapsedGameTime.Milliseconds / 1000f * _speedMultiplier * 20 * effectiveSpeedMultiplier); //bottom
                point.X = 0;
            }

            return point;
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
        }

        public override void PrimaryAttackStart(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStart(playerEntity);

            // Puts the four border points back on the tile corners, so each new burst starts its
            // outline from the corners.
            _relativePoint1 = new Vector2(0, 0);
            _relativePoint2 = new Vector2(Map.TILE_WIDTH, 0);
            _relativePoint3 = new Vector2(Map.TILE_WIDTH, Map.TILE_HEIGHT);
            _relativePoint4 = new Vector2(0, Map.TILE_HEIGHT);
        }

        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStop(playerEntity);
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            Map map = playerEntity.GetMap();

            // The beam origin starts from the player's position plus the animation offset and the
            // front upper-arm bone, with the bone's X mirrored when the player is flipped.
            int frontUpperarmIndexTest = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation upperarmTransformTest = playerEntity._animationPlayer.BoneTransformations[frontUpperarmIndexTest];
            Vector2 upperarmPosTest = upperarmTransformTest.Position;
            float gunXPosTest;
            float gunYPosTest = playerEntity.Y + playerEntity._animationOffsetY + upperarmPosTest.Y;
            float gunAngle = playerEntity.HoldRotation;
            if (!playerEntity.isFlipped)
            {
                gunXPosTest = playerEntity.X + playerEntity._animationOffsetX - upperarmPosTest.X;
            } else
            {
                gunXPosTest = playerEntity.X + playerEntity._animationOffsetX + upperarmPosTest.X;
            }

            // Flips Y in every case and X only for a flipped player, then rotates by the hold
            // angle. This maps the hand-bone offset from the item's hold animation into the
            // player's facing and aim.
            Matrix finalMatTest = Matrix.CreateScale(1 * ((playerEntity.isFlipped == true) ? -1 : 1), -1, 1) * Matrix.CreateRotationZ(gunAngle);

            //idk
            int frontHandIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
            BoneTransformation frontHandBoneTransformation = _holdAnimationPlayer.BoneTransformations[frontHandIndex];
            // The front hand bone's position is negated and shifted by the constants, then
            // rotated, giving the offset from the arm to the beam origin.
            _bulletSpawnLocation = Vector2.Transform(new Vector2(-frontHandBoneTransformation.Position.X - 5, -frontHandBoneTransformation.Position.Y - 1), finalMatTest); //these constants put the laser in line with where it should be in real life

            if (playerEntity.isFlipped == false)
            {
                gunAngle -= (float)Math.PI;
            }

            _bulletSpawnLocation.X += gunXPosTest;
            _bulletSpawnLocation.Y += gunYPosTest;
            //idk

            _curBurningTile = null;
            // Both burn targets are cleared first, so DrawEffect and the tree logic see only what
            // this call hits.
            _curBurningTreeSegment = null;

            bool hitEntity = false;

            // Only prefabs listed near the chunk under the cursor are checked. A campfire or
            // furnace under the cursor is lit, gets a beam to a fixed point on it and sets
            // hitEntity. That flag stops tree cutting later in this call but does not stop tile
            // burning.
            Vector2 laserTarget = new Vector2(playerEntity.GlobalMouseX, playerEntity.GlobalMouseY);
            Chunk chunkAtPoint = map.GetChunkAtPoint(laserTarget);
            if (chunkAtPoint != null)
            {
                foreach (StaticPrefab prefab in chunkAtPoint.NearbyStaticPrefabs)
                {
                    if (prefab is SP_Campfire)
                    {
                        SP_Campfire campfire = prefab as SP_Campfire;
                        if (campfire.IsAtPoint(laserTarget))
                        {
                            Vector2 newTarget = new Vector2(campfire.X + campfire.Width / 2, campfire.Y + 24);
                            hitEntity = true;
                            playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, newTarget));
                            campfire.Light();
                        }
                    }
                    else if (prefab is SP_SmeltingFurnace)
                    {
                        SP_SmeltingFurnace oven = prefab as SP_SmeltingFurnace;
                        if (oven.IsAtPoint(laserTarget))
                        {
                            Vector2 newTarget = new Vector2(oven.X + oven.Width / 2, oven.Y + 57);
                            hitEntity = true;
                            playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, newTarget));
                            oven.Light();
                        }
                    }
                }
            }

            // _curBurningTreeSegment was cleared above, so the tile under the cursor is tried on
            // every call; a non-null tile is burned and becomes the outline target.
            if (_curBurningTreeSegment == null)
            {
                IntPoint tileLocationInt = map.GetTileLocAtPoint(playerEntity.GlobalMouseX, playerEntity.GlobalMouseY);
                Tile tileBeingBurned = map.GetTileUnsafe(tileLocationInt.X, tileLocationInt.Y);

                if (tileBeingBurned != null)
                {
                    //burn the thing for furfur's sake
                    map.BurnTile(tileBeingBurned, tileLocationInt.X, tileLocationInt.Y, _speedMultiplier, _power);

                    _curBurningTile = tileLocationInt;
                    // Stored for moveLaserDestPoint, which runs right below with this density.
                    _curTileBurningDensity = tileBeingBurned.GetDensity();

                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/meg_digger_emission").Trigger(_bulletSpawnLocation);

                    // The border points advance only on calls that hit a tile, so the outline
                    // pauses while nothing is being burned.
                    _relativePoint1 = moveLaserDestPoint(gameTime, _relativePoint1);
                    _relativePoint2 = moveLaserDestPoint(gameTime, _relativePoint2);
                    _relativePoint3 = moveLaserDestPoint(gameTime, _relativePoint3);
                    _relativePoint4 = moveLaserDestPoint(gameTime, _relativePoint4);

                    // Tells DrawEffect and HandleAnimations that the beam hit something this
                    // frame.
                    DrawEffectThisFrame = true;
                }
            }

            TreeSegment treeSegmentBurn = null;
            //trees are cut in different manner. don't allow shooting through walls at trees the same way
            if (!hitEntity && _curBurningTile == null) 
            {
                // Reached only when no prefab was lit and no tile was hit. The nearest tree
                // segment to the cursor is fetched, and the sweep state resets whenever it differs
                // from last call's segment.
                treeSegmentBurn = map.GetClosestTreeSegmentAtPoint(laserTarget);

                if (treeSegmentBurn != _lastBurningTreeSegment)
                {
                    _laser0PercentAcrossTreeSegment = 0;
                    _laser0BouncedTreeSegment = false;
                    _laser1PercentAcrossTreeSegment = 1;
                    _laser1BouncedTreeSegment = true;
                    _burningPercent = 0;
                }
            }

            // The beams target a rectangle 24 pixels wide and 32 tall around the segment position,
            // rotated by the segment's rotation. tree1 and tree2 lie on the +16 edge, and tree3
            // and tree4 on the -16 edge.
            if (treeSegmentBurn != null)
            {
                Vector2 tree1 = GeomUtils.rotatePoint(new Vector2(treeSegmentBurn._position.X - 12, treeSegmentBurn._position.Y + 16), treeSegmentBurn._position, treeSegmentBurn._rotation);
                Vector2 tree2 = GeomUtils.rotatePoint(new Vector2(treeSegmentBurn._position.X + 12, treeSegmentBurn._position.Y + 16), treeSegmentBurn._position, treeSegmentBurn._rotation);
                Vector2 tree3 = GeomUtils.rotatePoint(new Vector2(treeSegmentBurn._position.X - 12, treeSegmentBurn._position.Y - 16), treeSegmentBurn._position, treeSegmentBurn._rotation);
                Vector2 tree4 = GeomUtils.rotatePoint(new Vector2(treeSegmentBurn._position.X + 12, treeSegmentBurn._position.Y - 16), treeSegmentBurn._position, treeSegmentBurn._rotation);

                // Each beam's percent moves back and forth between 0 and 1 at one full width per
                // second. For example, after 250 ms beam 0 is at 0.25 and beam 1 at 0.75. Reaching
                // either end clamps the value and reverses its direction.
                if (_laser0BouncedTreeSegment)
                {
                    _laser0PercentAcrossTreeSegment -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;
                    if (_laser0PercentAcrossTreeSegment <= 0)
                    {
                        _laser0PercentAcrossTreeSegment = 0;
                        _laser0BouncedTreeSegment = false;
                    }
                }
                else
                {
                    _laser0PercentAcrossTreeSegment += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;
                    if (_laser0PercentAcrossTreeSegment >= 1)
                    {
                        _laser0PercentAcrossTreeSegment = 1;
                        _laser0BouncedTreeSegment = true;
                    }
                }

                if (_laser1BouncedTreeSegment)
                {
                    _laser1PercentAcrossTreeSegment -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;
                    if (_laser1PercentAcrossTreeSegment <= 0)
                    {
                        _laser1PercentAcrossTreeSegment = 0;
                        _laser1BouncedTreeSegment = false;
                    }
                }
                else
                {
                    _laser1PercentAcrossTreeSegment += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;
                    if (_laser1PercentAcrossTreeSegment >= 1)
                    {
                        _laser1PercentAcrossTreeSegment = 1;
                        _laser1BouncedTreeSegment = true;
                    }
                }

                // Each edge gets one beam at each percent, so the four beams form two mirrored
                // pairs sweeping across the segment.
                playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, Vector2.Lerp(tree1, tree2, _laser0PercentAcrossTreeSegment)));
                playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, Vector2.Lerp(tree1, tree2, _laser1PercentAcrossTreeSegment)));
                playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, Vector2.Lerp(tree3, tree4, _laser0PercentAcrossTreeSegment)));
                playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, Vector2.Lerp(tree3, tree4, _laser1PercentAcrossTreeSegment)));

                /*burning*/
                _curBurningTreeSegment = treeSegmentBurn;

                // The targeted segment is burned once per update call through the player's map.
                playerEntity._map.BurnTreeSegment(_curBurningTreeSegment);
            }
            // Recorded even when null, so the next call can tell whether the target changed.
            _lastBurningTreeSegment = _curBurningTreeSegment;
        }

        public override void SecondaryAttackStart(PlayerEntity playerEntity)
        {
            base.SecondaryAttackStart(playerEntity);

            // Same corner reset as the primary attack, so background burns also start their
            // outline at the corners.
            _relativePoint1 = new Vector2(0, 0);
            _relativePoint2 = new Vector2(Map.TILE_WIDTH, 0);
            _relativePoint3 = new Vector2(Map.TILE_WIDTH, Map.TILE_HEIGHT);
            _relativePoint4 = new Vector2(0, Map.TILE_HEIGHT);
        }

        public override void SecondaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            Map map = playerEntity.GetMap();

            int frontUpperarmIndexTest = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation upperarmTransformTest = playerEntity._animationPlayer.BoneTransformations[frontUpperarmIndexTest];
            Vector2 upperarmPosTest = upperarmTransformTest.Position;
            float gunXPosTest;
            float gunYPosTest = playerEntity.Y + playerEntity._animationOffsetY + upperarmPosTest.Y;
            float gunAngle = playerEntity.HoldRotation;
            if (!playerEntity.isFlipped)
            {
                gunXPosTest = playerEntity.X + playerEntity._animationOffsetX - upperarmPosTest.X;
            }
            else
            {
                gunXPosTest = playerEntity.X + playerEntity._animationOffsetX + upperarmPosTest.X;
            }

            Matrix finalMatTest = Matrix.CreateScale(1 * ((playerEntity.isFlipped == true) ? -1 : 1), -1, 1) * Matrix.CreateRotationZ(gunAngle);

            //idk
            int frontHandIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
            BoneTransformation frontHandBoneTransformation = _holdAnimationPlayer.BoneTransformations[frontHandIndex];
            _bulletSpawnLocation = Vector2.Transform(new Vector2(-frontHandBoneTransformation.Position.X - 5, -frontHandBoneTransformation.Position.Y - 1), finalMatTest); //these constants put the laser in line with where it should be in real life

            if (playerEntity.isFlipped == false)
            {
                gunAngle -= (float)Math.PI;
            }

            _bulletSpawnLocation.X += gunXPosTest;
            _bulletSpawnLocation.Y += gunYPosTest;
            //idk
            if (Map._coloredLighting)
            {
                map.pointColoredLightDynamic((int)_bulletSpawnLocation.X, (int)_bulletSpawnLocation.Y, (float)GeomUtils.RadianToDegree(gunAngle), 60, 20, Color.HotPink);
            }
            else
            {
                map.pointLightDynamic((int)_bulletSpawnLocation.X, (int)_bulletSpawnLocation.Y, (float)GeomUtils.RadianToDegree(gunAngle), 60, 20);
            }

            // The cursor is moved into screen-field space and back, then turned into a tile index.
            // Its column goes through MathUtils.LoopInt with the map's column count before the
            // background-tile lookup.
            int curX = playerEntity.GlobalMouseX - (int)map._screenGameFieldPosition.X;
            int curY = playerEntity.GlobalMouseY - (int)map._screenGameFieldPosition.Y;

            _curBurningTile = null;

            IntPoint tileLocationInt = map.GetTileLocAtPoint(curX + map._screenGameFieldPosition.X, curY + map._screenGameFieldPosition.Y);
            int actualBackgroundTileX = MathUtils.LoopInt(map.GetNumCols(), tileLocationInt.X);
            Tile tileBeingBurned = map.GetModifiableBackgroundTileUnsafe(actualBackgroundTileX, tileLocationInt.Y);

            // The map's shared dummy tile counts as nothing to burn.
            if (tileBeingBurned != null && tileBeingBurned != Map._dummyTile)
            {
                //burn the thing for furfur's sake
                map.BurnBackgroundTile(tileBeingBurned, tileLocationInt.X, tileLocationInt.Y, _speedMultiplier, _power);

                _curBurningTile = tileLocationInt;
                _curTileBurningDensity = tileBeingBurned.GetDensity();

                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/meg_digger_emission").Trigger(_bulletSpawnLocation);
            }

            // Unlike the primary attack, the border points advance and DrawEffectThisFrame is set
            // on every call, even with no tile hit. DrawEffect still skips the outline while
            // _curBurningTile is null.
            _relativePoint1 = moveLaserDestPoint(gameTime, _relativePoint1);
            _relativePoint2 = moveLaserDestPoint(gameTime, _relativePoint2);
            _relativePoint3 = moveLaserDestPoint(gameTime, _relativePoint3);
            _relativePoint4 = moveLaserDestPoint(gameTime, _relativePoint4);

            DrawEffectThisFrame = true;
        }

        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity)
        {
            if (DrawEffectThisFrame)
            {
                // No beam targets are added while the HUD holds a grabbed item.
                if (SpaceGame._hud.GrabbedItem != null) return;

                if (_curBurningTile != null)
                {
                    // Tile index times tile size gives the tile's world corner, and the outline
                    // emitter fires at the tile centre; for example, tile (3, 5) with 32-pixel
                    // tiles has its centre at (112, 176).
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/laser_outline_emitter").Trigger(new Vector2((_curBurningTile.X * Map.TILE_WIDTH) + (Map.TILE_WIDTH / 2), (_curBurningTile.Y * Map.TILE_HEIGHT) + (Map.TILE_HEIGHT / 2)));

                    // Each border point becomes a world position by adding its offset to the
                    // tile's corner, and each is added as one laser target.
                    float screenpoint1X = (_curBurningTile.X * Map.TILE_WIDTH) + _relativePoint1.X;
                    float screenpoint1Y = (_curBurningTile.Y * Map.TILE_HEIGHT) + _relativePoint1.Y;
                    float screenpoint2X = (_curBurningTile.X * Map.TILE_WIDTH) + _relativePoint2.X;
                    float screenpoint2Y = (_curBurningTile.Y * Map.TILE_HEIGHT) + _relativePoint2.Y;
                    float screenpoint3X = (_curBurningTile.X * Map.TILE_WIDTH) + _relativePoint3.X;
                    float screenpoint3Y = (_curBurningTile.Y * Map.TILE_HEIGHT) + _relativePoint3.Y;
                    float screenpoint4X = (_curBurningTile.X * Map.TILE_WIDTH) + _relativePoint4.X;
                    float screenpoint4Y = (_curBurningTile.Y * Map.TILE_HEIGHT) + _relativePoint4.Y;

                    playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, new Vector2(screenpoint1X, screenpoint1Y)));
                    playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, new Vector2(screenpoint2X, screenpoint2Y)));
                    playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, new Vector2(screenpoint3X, screenpoint3Y)));
                    playerEntity._laserGlobalTargets.Add(new LaserTarget(LaserType.RED, new Vector2(screenpoint4X, screenpoint4Y)));
                }
            }
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);

            // Dig plays while either attack is active and an effect was drawn this frame or the
            // last, so a single frame without a hit does not drop it. The Transitioning check
            // keeps the transition from restarting every frame.
            if (_primaryActive && (DrawEffectThisFrame || DrewEffectLastFrame))
            {
                if (_holdAnimationPlayer.CurrentAnimation != "dig" && !_holdAnimationPlayer.Transitioning)
                    _holdAnimationPlayer.TransitionToAnimation("dig", 0.2f);
            }
            else if (_secondaryActive && (DrawEffectThisFrame || DrewEffectLastFrame))
            {
                if (_holdAnimationPlayer.CurrentAnimation != "dig" && !_holdAnimationPlayer.Transitioning)
                    _holdAnimationPlayer.TransitionToAnimation("dig", 0.2f);
            }
            else
            {
                // Otherwise, dig or vaccuum blends back to hold over 0.5, slower than the 0.2 used
                // for the blend into dig.
                if (_holdAnimationPlayer.CurrentAnimation == "vaccuum" || _holdAnimationPlayer.CurrentAnimation == "dig")
                {
                    if (!_holdAnimationPlayer.Transitioning)
                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.5f);
                }
            }
        }

        /// <summary>
        /// This tool never blocks an attack.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            return true;
        }
    }
}
