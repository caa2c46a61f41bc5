/*
 * A throwable, plantable seed. While held, it can be dropped with the primary action or charged
 * and thrown with the secondary action. Attack methods start animation transitions, and
 * HandleAnimations and keyframe triggers then call Throw or DropItem, which spawn either this
 * instance or a fresh copy split off the stack. On the server, Collided snaps a landed seed onto a
 * suitable tile and calls Plant; the world Update counts the grow timer down and calls Grow, which
 * replaces the seed with a bush seedling or a tree.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Types;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Particles;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Consumables
{
    class Seed : HeldItem
    {

        private static String _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        private static String _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";

        /// <summary>
        /// True while a secondary-button charge is under way. SecondaryAttackStop checks it to
        /// decide whether to start the release.
        /// </summary>
        private bool _pulling;
        /// <summary>
        /// Set by HandleAnimations just before Throw. Throw clears it again when seeds remain in
        /// the stack, so it only stays true after the last seed has been thrown.
        /// </summary>
        private bool _tossed;
        /// <summary>
        /// Milliseconds of charge, capped at _maxPullTime. Throw power scales linearly with it.
        /// </summary>
        float _pullTime;
        /// <summary>
        /// Full charge in milliseconds, paired with the speed added at full charge. Example: 500 ms
        /// of pull gives 500 / 1000 * 10 = 5.
        /// </summary>
        private float _maxPullTime = 1000;
        private float _maxPower = 10f;

        /// <summary>
        /// A value of 1 means the seed is planted and frozen in place, and 0 means it moves freely.
        /// A value of 2 is turned back to 0 whenever the seed goes into a bag or updates inside an
        /// inventory.
        /// </summary>
        public int _planted;
        /// <summary>
        /// Milliseconds left until Grow. The countdown only runs while the value is positive.
        /// </summary>
        public int _growTimeRemainingMS;

        /// <summary>
        /// Sampled at the start of each world update, before physics, so Collided can tell a fresh
        /// landing from resting contact.
        /// </summary>
        bool _wasOnGround;

        /// <summary>
        /// Takes its sprite from the compiled inventory sheet by name. Subclasses set the real name
        /// and item type after this runs.
        /// </summary>
        public Seed(String textureName)
            : base(0, 0, ContentHandler.GetTexture(_compiledTexturePath), ContentHandler.GetCompiledRectangle(_textureMapPath, textureName))
        {
            Name = "DEFAULT_SEED";
            Stackable = true;
            // Offset from the arm origin. Throw rotates it with the aim angle to find where a
            // thrown seed appears.
            ProjectileSpawnOffset = new Vector2(20, -20);
            Category = "Throwable";
            DisplayHUDAmmo = true;

        }

        /// <summary>
        /// The names registered here are the animation states that the attack methods and
        /// HandleAnimations switch between.
        /// </summary>
        protected override void LoadAnimations()
        {
            AddAnimation("drop", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyCharge/energycharge_release"));
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Held Objects/_armGenericHold"));
            AddAnimation("tossHold", ContentHandler.GetAnimation("Animations/Held Objects/_armTossHold"));
            AddAnimation("tossRelease", ContentHandler.GetAnimation("Animations/Held Objects/_armTossRelease"));
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            // When the drop animation finishes, the arm eases back to the idle hold pose.
            if (e.TriggerString == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "drop")
                {
                    _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                }
            }
            // The dropCharge trigger is where DropItem spawns the seed during a primary drop.
            if (e.TriggerString == "dropCharge")
            {
                DropItem();
            } 
        }

        /// <summary>
        /// Returns to the idle pose and discards any charge in progress.
        /// </summary>
        public override void Reset()
        {
            PlayHoldAnimation();
            _pulling = false;
            _tossed = false;
            _pullTime = 0;

        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);

            // Counts milliseconds since the last DropItem, which sets it back to 0.
            _curFireTime += gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Draws the _spriteBounds region centred on the front hand bone, turned by the bone's
        /// rotation minus 1.5 radians, at scale 1.
        /// </summary>
        protected override void DrawHeldItem(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            int boneIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
            Demina.BoneTransformation boneTransformation = _holdAnimationPlayer.BoneTransformations[boneIndex];

            spriteBatch.Draw(ad, new Vector2(boneTransformation.Position.X, boneTransformation.Position.Y), _spriteBounds, Color.White,
                boneTransformation.Rotation - 1.5f, new Vector2(Width / 2, Height / 2), new Vector2(1, 1), SpriteEffects.None, 0);

        }

        /// <summary>
        /// World update for a seed lying on the map. A planted seed skips the base physics update
        /// and has its velocity zeroed every frame, so it stays at the snapped position while the
        /// grow timer runs.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            _wasOnGround = isOnGround();

            if (_planted != 1)
            {
                base.Update(gameTime, map);
            }
            if (_planted == 1)
            {
                VelX = 0;
                VelY = 0;
                // A planted seed whose timer is 0 or below stays planted without counting down.
                if (_growTimeRemainingMS > 0)
                {
                    _growTimeRemainingMS -= gameTime.ElapsedGameTime.Milliseconds;
                    // Grow fires on the frame the timer crosses zero. Grow also clears _planted,
                    // so the countdown does not run again.
                    if (_growTimeRemainingMS <= 0)
                    {
                        Grow();
                    }
                }
            }

        }

        /// <summary>
        /// Marks the seed planted and picks its grow time. It is called only from Collided, after
        /// the seed's position has been snapped onto the tile.
        /// </summary>
        private void Plant()
        {
            //play particles
            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/plant_seed_dirt")
                .Trigger(CurGlobalCenter);

            _planted = 1;

            // Bush data is checked before tree data, so a seed type listed in both is treated as a
            // bush. Example: min 30 and max 60 seconds give a timer drawn from the 30000 to 60000
            // ms range.
            if (global::SpaceGame.Background.BiomeHandler.BushDataBySeedTypeIDDict.ContainsKey((int)NewInventoryItemType))
            {
                SignsOfLife.XML.BushData bushData = global::SpaceGame.Background.BiomeHandler.BushDataBySeedTypeIDDict[(int)NewInventoryItemType];
                if (bushData != null)
                {
                    _growTimeRemainingMS = MathUtils.random.Next(bushData._minGrowSeconds * 1000, bushData._maxGrowSeconds * 1000);
                }
            }
            else if (global::SpaceGame.Background.BiomeHandler.TreeDataBySeedTypeIDDict.ContainsKey((int)NewInventoryItemType))
            {
                SignsOfLife.XML.TreeData treeData = global::SpaceGame.Background.BiomeHandler.TreeDataBySeedTypeIDDict[(int)NewInventoryItemType];
                if (treeData != null)
                {
                    _growTimeRemainingMS = MathUtils.random.Next(treeData._minGrowSeconds * 1000, treeData._maxGrowSeconds * 1000);
                }
            }
        }

        /// <summary>
        /// Converts a planted seed into a plant. For bush seeds it builds a seedling item on the
        /// tile under the seed and kills the seed. For tree seeds it asks the biome to plant a tree
        /// at the seed's centre, kills the seed and queues its chunk for saving.
        /// </summary>
        private void Grow()
        {
            //if this is a bush seed
            _planted = 0;
            // Because _planted is cleared first, a bush seed whose data yields no Seedling item
            // stays alive as a free, physics-driven seed.
            if (global::SpaceGame.Background.BiomeHandler.BushDataBySeedTypeIDDict.ContainsKey((int)NewInventoryItemType))
            {
                SignsOfLife.XML.BushData bushData = global::SpaceGame.Background.BiomeHandler.BushDataBySeedTypeIDDict[(int)NewInventoryItemType];
                if (bushData != null)
                {
                    // The seedling is a separate item type looked up from the bush data. Any item
                    // that is not a Seedling is ignored.
                    InventoryItem item = InventoryItemHandler.GetNewItemByItemTypeID(bushData._seedlingItemTypeID);
                    if (item != null)
                    {
                        if (item is SignsOfLife.Entities.Items.Bushes.Seedling)
                        {
                            SignsOfLife.Entities.Items.Bushes.Seedling seedling = item as SignsOfLife.Entities.Items.Bushes.Seedling;
                            // The tile column comes from the seed's centre, and the tile row from
                            // 3 px below its bottom edge, which is the ground tile the seed rests
                            // on.
                            int tileX = (int)(CurGlobalCenter.X / Map.TILE_WIDTH);
                            int tileY = (int)((Y + Height + 3) / Map.TILE_HEIGHT);
                            // Centres the seedling 16 units into the tile column and rests its
                            // bottom on the tile's top edge. Example: with tileX 5 and a 10 px
                            // wide seedling, X = 5 * TILE_WIDTH + 16 - 5.
                            seedling.X = tileX * Map.TILE_WIDTH + 16 - (seedling.Width / 2);
                            seedling.Y = tileY * Map.TILE_HEIGHT - (seedling.Height);
                            // The seedling starts planted, with its own timer drawn from the
                            // seedling grow range, and carries the bush id from the same data.
                            seedling._planted = 1;

                            seedling._growTimeRemainingMS = MathUtils.random.Next(bushData._minSeedlingGrowSeconds * 1000, bushData._maxSeedlingGrowSeconds * 1000);
                            seedling._bushID = bushData._id;
                            // The seed dies even if the fit check below fails; in that case no
                            // seedling is added.
                            IsDead = true;

                            if (_map.CanEntityFitPrecise(seedling, seedling.Pos))
                            {
                                _map.AddNewItem(seedling.X, seedling.Y, seedling);
                            }
                        }
                    }
                }
            }
            else if (global::SpaceGame.Background.BiomeHandler.TreeDataBySeedTypeIDDict.ContainsKey((int)NewInventoryItemType))
            {
                SignsOfLife.XML.TreeData treeData = global::SpaceGame.Background.BiomeHandler.TreeDataBySeedTypeIDDict[(int)NewInventoryItemType];
                if (treeData != null)
                {
                    // The tree is planted at the seed's centre, and the chunk is queued so the
                    // change is saved.
                    _map._biome.PlantTree(_map, CurGlobalCenter, 2,
                       MathUtils.random.Next(3, 5));
                    IsDead = true;

                    NewSaveHandler.AddChunkToUpdate(CurChunk);
                }

            }
        }

        /// <summary>
        /// Planting happens only while the server is running, and only on the frame a seed that was
        /// not on the ground hits something with its bottom side.
        /// </summary>
        public override void Collided(string sideName, Map map)
        {
            base.Collided(sideName, map);
            if (SpaceGame._server._serverRunning)
            {
                if (!_wasOnGround && sideName == "bottom")
                {
                    // The tile under the seed, taken at its horizontal centre, 3 px below the
                    // bottom edge.
                    IntPoint pnt = map.GetTileLocAtPoint(X + Width / 2, Y + Height + 3);

                    // Column 0 and row 0 are excluded along with indices past the map size, so
                    // GetTileUnsafe is only reached with in-range indices.
                    if (pnt.X > 0 && pnt.X < map.GetNumCols() && pnt.Y > 0 && pnt.Y < map.GetNumRows())
                    {
                        Tile tile = map.GetTileUnsafe(pnt.X, pnt.Y);
                        if (tile != null)
                        {
                            // Only tiles with TileID 2 accept a seed. Landing on any other tile,
                            // or on a null tile, clears _planted.
                            if (tile.TileID == 2)
                            {
                                // Already planted seeds are not replanted, and the tile must have
                                // no covering yet.
                                if (_planted == 0)
                                {

                                    if (tile.CoveringType == CoveringType.NULL)
                                    {
                                        //if there's another bush close, don't plant.
                                        Vector2 tileWorldCenter = new Vector2(pnt.X * Map.TILE_WIDTH + 16,
                                            pnt.Y * Map.TILE_HEIGHT);
                                        // Spacing rule: the spot is rejected if a growing plant, a
                                        // nearby bush or another planted seed in this tile's chunk
                                        // lies within 64 of the tile's top centre. Each break
                                        // leaves only its own loop; the later loops still run but
                                        // cannot clear the flag.
                                        Chunk chunk = map.GetChunkAtPoint(tileWorldCenter);
                                        bool inBadSpot = false;

                                        foreach (global::SpaceGame.Background.GrowingPlant plant in chunk.GrowingPlants)
                                        {
                                            if (GeomUtils.isWithin(plant._baseCenter.X, plant._baseCenter.Y, tileWorldCenter.X, tileWorldCenter.Y, 64))
                                            {
                                                inBadSpot = true;
                                                break;
                                            }
                                        }

                                        foreach (global::SpaceGame.Flora.Bush bush in chunk.NearbyBushes)
                                        {
                                            if (GeomUtils.isWithin(bush.BaseCenter.X, bush.BaseCenter.Y, tileWorldCenter.X, tileWorldCenter.Y, 64))
                                            {
                                                inBadSpot = true;
                                                break;
                                            }
                                        }

                                        foreach (global::SpaceGame.Items.InventoryItem item in chunk.NearbyItems)
                                        {
                                            if (item is Seed)
                                            {
                                                Seed seed = item as Seed;
                                                if (seed._planted == 1)
                                                {
                                                    if (GeomUtils.isWithin(seed.CurGlobalCenter.X, seed.CurGlobalCenter.Y,
                                                        tileWorldCenter.X, tileWorldCenter.Y, 64))
                                                    {
                                                        inBadSpot = true;
                                                        break;
                                                    }
                                                }
                                            }

                                        }

                                        if (!inBadSpot)
                                        {
                                            // Marking the tile as planted dirt means its covering
                                            // is no longer NULL, so a second seed cannot plant on
                                            // it. The seed is then snapped onto the tile the same
                                            // way Grow places a seedling, and Plant starts the
                                            // timer.
                                            tile.CoveringType = CoveringType.DIRT_PLANTED;
                                            map.SetTile(pnt.X, pnt.Y, tile, true);
                                            X = (pnt.X) * Map.TILE_WIDTH + 16 - (Width / 2);
                                            Y = (pnt.Y) * Map.TILE_HEIGHT - (Height);
                                            Plant();

                                        }
                                    }
                                }
                            }
                            else
                            {
                                _planted = 0;
                            }
                        }
                        else
                        {
                            _planted = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A fresh equip must not inherit a pending toss, which would make HandleAnimations remove
        /// the item at once.
        /// </summary>
        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);

            _tossed = false;
            _pulling = false;
        }



        /// <summary>
        /// A release completes when the tossRelease transition ends: the arm eases back to hold,
        /// and only the local player's copy throws. Other players' copies animate without spawning
        /// items.
        /// </summary>
        public override void HandleAnimations(Microsoft.Xna.Framework.GameTime gameTime,
            PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);
            if (_holdAnimationPlayer.CurrentAnimation == "tossRelease" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                if (playerEntity == SpaceGame._playerEntity)
                {
                    _tossed = true;
                    Throw();
                }
            }
            // After the last seed is thrown, the item leaves the inventory and the hand is emptied
            // once the hold pose is current. With seeds left, Throw has cleared _tossed, so the
            // stack stays held.
            if (_tossed && _holdAnimationPlayer.CurrentAnimation == "hold")
            {
                playerEntity.GetInventory().RemoveItem(this);
                playerEntity.EquipHeldItem(null, true);
            }
        }

        /// <summary>
        /// Starts a drop only from an idle, settled hold pose, so keeping the button down does not
        /// restart the animation. The seed itself is spawned by the dropCharge trigger.
        /// </summary>
        public override void PrimaryAttackUpdate(Microsoft.Xna.Framework.GameTime gameTime,
            PlayerEntity playerEntity)
        {

            if (_holdAnimationPlayer.CurrentAnimation == "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("drop", 0.1f);
            }
        }


        /// <summary>
        /// The first frame from the idle hold starts the transition to the charge pose and sets
        /// _pulling. Later frames add elapsed milliseconds up to the cap. Example: holding for 1500
        /// ms clamps at 1000, a full charge.
        /// </summary>
        public override void SecondaryAttackUpdate(Microsoft.Xna.Framework.GameTime gameTime,
            PlayerEntity playerEntity)
        {
            if (_holdAnimationPlayer.CurrentAnimation == "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("tossHold", 1f);
                _pulling = true;
            }
            if (_pulling)
            {
                _pullTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_pullTime > _maxPullTime)
                {
                    _pullTime = _maxPullTime;
                }
            }
        }

        /// <summary>
        /// Releasing the button after a charge starts the release animation. HandleAnimations
        /// throws once that transition ends.
        /// </summary>
        public override void SecondaryAttackStop(PlayerEntity playerEntity)
        {
            if (_pulling)
            {
                _pulling = false;
                _holdAnimationPlayer.TransitionToAnimation("tossRelease", 0.2f);
            }
        }

        /// <summary>
        /// A _planted value of 2 is cleared when the seed is put in a bag.
        /// </summary>
        public override void DroppedInBag()
        {
            base.DroppedInBag();
            if (_planted == 2)
            {
                _planted = 0;
            }
        }

        /// <summary>
        /// Same reset of a _planted value of 2 for a seed updating inside an inventory.
        /// </summary>
        public override void UpdateInInventory(GameTime gameTime)
        {
            base.UpdateInInventory(gameTime);
            if (_planted == 2)
            {
                _planted = 0;
            }
        }

        /// <summary>
        /// Throws toward the local player's mouse cursor from the front upper arm, using the charge
        /// gathered by SecondaryAttackUpdate.
        /// </summary>
        private void Throw()
        {
            Map map = SpaceGame._playerEntity.Map;

            int boneIndex = CurPlayerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            Demina.BoneTransformation boneTransformation = CurPlayerEntity._animationPlayer.BoneTransformations[boneIndex];

            Vector2 point = boneTransformation.Position;
            // y is the arm origin in world space. x depends on facing, so it is set in the
            // branches below.
            float x, y = (CurPlayerEntity.Y + CurPlayerEntity._animationOffsetY) + point.Y;

            Vector2 mouseGamePos = new Vector2(GameInput._currentMouseState.X, GameInput._currentMouseState.Y);

            float angle = 0;

            // Facing is inverted when the player is turned; for example, Direction -1 with _turned
            // set counts as not flipped.
            bool flipped = CurPlayerEntity.Direction == -1;
            if (CurPlayerEntity._turned)
            {
                flipped = !flipped;
            }

            // The aim angle is taken between the arm's screen position (world position minus the
            // map's screen offset) and the cursor. The argument order is swapped for the flipped
            // side, and the result is then turned by 90 degrees.
            if (!flipped)
            {
                x = CurPlayerEntity.X + CurPlayerEntity._animationOffsetX - point.X;
                angle = GeomUtils.getAimAngleRad(mouseGamePos.X, mouseGamePos.Y,
                    x - map._screenGameFieldPosition.X, y - map._screenGameFieldPosition.Y) -
                    (float)GeomUtils.DegreeToRadian(90);
            }
            else
            {
                x = CurPlayerEntity.X + CurPlayerEntity._animationOffsetX + point.X;
                y = (CurPlayerEntity.Y + CurPlayerEntity._animationOffsetY) + point.Y;
                angle = GeomUtils.getAimAngleRad(x - map._screenGameFieldPosition.X, y - map._screenGameFieldPosition.Y, mouseGamePos.X, mouseGamePos.Y) -
                 (float)GeomUtils.DegreeToRadian(90);
            }

            // X is mirrored when not flipped, then the offset is rotated by the aim, so the spawn
            // point follows the arm on either side.
            Matrix matrix = Matrix.CreateScale(1f * (!flipped ? -1 : 1),
               1f, 1) * Matrix.CreateRotationZ(angle);

            Matrix emissionTranslation = Matrix.CreateTranslation(x, y, 0);

            Vector2 transformedEmissionOrigin = Vector2.Transform(ProjectileSpawnOffset, matrix);

            if (flipped)
            {
                angle -= (float)Math.PI;
            }
            transformedEmissionOrigin.X += x;
            transformedEmissionOrigin.Y += y;

                // With more than one seed in the stack, one seed is split off as a fresh item of
                // the same type and this stack stays held. With the last seed, this instance
                // itself is removed from the inventory and thrown.
                InventoryItem itemToTossCopy = this;
            if (Amount > 1)
            {
                _tossed = false;
                Amount--;
                itemToTossCopy = InventoryItemHandler.GetNewItemByItemType(NewInventoryItemType);
            }
            else
            {
                CurPlayerEntity.GetInventory().RemoveItem(itemToTossCopy);
            }


            // The launch direction comes from the angle minus 90 degrees. Power is the charge
            // fraction times _maxPower, and full power is forced if the charge pose is still
            // current. Example: 250 ms of pull gives 250 / 1000 * 10 = 2.5.
            Vector2 dir = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(angle) - 90);
            float power = 1;
            if (_holdAnimationPlayer.CurrentAnimation == "tossHold")
            {
                _pullTime = _maxPullTime;
            }
            power = (_pullTime / _maxPullTime) * _maxPower;
            // The charge is spent, so the next throw starts from zero.
            _pullTime = 0;

            itemToTossCopy.Velocity += dir * power;
            // The thrower's velocity is added, so the seed carries the player's motion.
            itemToTossCopy.VelX += SpaceGame._playerEntity.VelX;
            itemToTossCopy.VelY += SpaceGame._playerEntity.VelY;
            // The item gets a local id before it is placed in the map and sent through the client.
            NewSaveHandler.ApplyLocalItemIDRecursively(itemToTossCopy);
            CurPlayerEntity.Map.DropItemAtLocal(transformedEmissionOrigin.X,
                transformedEmissionOrigin.Y, itemToTossCopy);
            SpaceGame._client.SendLocalItem(itemToTossCopy);
        }

        /// <summary>
        /// Drops a seed from the front arm along the player's hold rotation, with the same stack
        /// split as Throw. Unlike Throw, it adds no player velocity. Power comes only from whatever
        /// _pullTime holds, which is 0 after Reset or a throw.
        /// </summary>
        private void DropItem()
        {
            Map map = CurPlayerEntity.GetMap();

            _curFireTime = 0;


            int boneIndex = CurPlayerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            Demina.BoneTransformation boneTransformation = CurPlayerEntity._animationPlayer.BoneTransformations[boneIndex];

            Vector2 point = boneTransformation.Position;
            float x;
            float y = (CurPlayerEntity.Y + CurPlayerEntity._animationOffsetY) + point.Y;

            float angle = CurPlayerEntity.HoldRotation;


            if (!CurPlayerEntity.isFlipped)
            {
                x = CurPlayerEntity.X + CurPlayerEntity._animationOffsetX - point.X;
            }
            else
            {
                x = CurPlayerEntity.X + CurPlayerEntity._animationOffsetX + point.X;
            }

            // Y is mirrored here, and X when flipped. The fixed offset (38, -4) takes the place of
            // ProjectileSpawnOffset.
            Matrix matrix = Matrix.CreateScale(1f * (CurPlayerEntity.isFlipped ? -1 : 1),
               -1f, 1) * Matrix.CreateRotationZ(angle);

            Matrix emissionTranslation = Matrix.CreateTranslation(x, y, 0);

            Vector2 transformedEmissionOrigin = Vector2.Transform(new Vector2(38, -4), matrix);

            // Here the half-turn is applied when not flipped, the opposite of Throw.
            if (!CurPlayerEntity.isFlipped)
            {
                angle -= (float)Math.PI;
            }
            transformedEmissionOrigin.X += x;
            transformedEmissionOrigin.Y += y;

            InventoryItem itemToTossCopy = this;
            if (Amount > 1)
            {
                _tossed = false;
                Amount--;
                itemToTossCopy = InventoryItemHandler.GetNewItemByItemType(NewInventoryItemType);
            }
            else
            {
                CurPlayerEntity.GetInventory().RemoveItem(itemToTossCopy);
            }


            Vector2 dir = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(angle) - 90);
            float power = 1;
            if (_holdAnimationPlayer.CurrentAnimation == "tossHold")
            {
                _pullTime = _maxPullTime;
            }
            power = (_pullTime / _maxPullTime) * _maxPower;
            _pullTime = 0;

            itemToTossCopy.Velocity += dir * power;
            NewSaveHandler.ApplyLocalItemIDRecursively(itemToTossCopy);
            CurPlayerEntity.Map.DropItemAtLocal(transformedEmissionOrigin.X,
                transformedEmissionOrigin.Y, itemToTossCopy);

            SpaceGame._client.SendLocalItem(itemToTossCopy);
        }

        /// <summary>
        /// Writes the seed as one row of the given table, with chunk ids taken from CurChunk.
        /// Generic columns are reused: InventoryItemType holds the mob-dropped flag as 1 or 0, Val
        /// holds _planted, and Val2 holds the remaining grow time.
        /// </summary>
        public override void SerializeInsert(System.Data.SQLite.SQLiteConnection cn, int containerId, String tableName)
        {
            try
            {
                using (var updateCmd = cn.CreateCommand())
                {
                    Chunk chunk = CurChunk;
                    int mobDropped = 0;
                    if (_mobDropped)
                    {
                        mobDropped = 1;
                    }

                    updateCmd.CommandText =
                    "INSERT INTO " + tableName + " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX"
                    + ", LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Val, Val2, Amount, Floating) VALUES ("
                    + "@typeId, @mat, @itemId, @worldId, @chunkId, @containerId, @x, @y, @velX, @velY, @localX, @localY, "
                    + "@planted, @growTime, @amount, @floating);";
                    updateCmd.Parameters.AddWithValue("@typeId", (int)NewInventoryItemType);
                    updateCmd.Parameters.AddWithValue("@mat", mobDropped);
                    updateCmd.Parameters.AddWithValue("@itemId", ItemID);
                    updateCmd.Parameters.AddWithValue("@worldId", chunk.MapId);
                    updateCmd.Parameters.AddWithValue("@chunkId", chunk.ChunkId);
                    updateCmd.Parameters.AddWithValue("@containerId", containerId);
                    updateCmd.Parameters.AddWithValue("@x", X);
                    updateCmd.Parameters.AddWithValue("@y", Y);
                    updateCmd.Parameters.AddWithValue("@velX", VelX);
                    updateCmd.Parameters.AddWithValue("@velY", VelY);
                    updateCmd.Parameters.AddWithValue("@localX", LocalX);
                    updateCmd.Parameters.AddWithValue("@localY", LocalY);
                    updateCmd.Parameters.AddWithValue("@planted", _planted);
                    updateCmd.Parameters.AddWithValue("@growTime", _growTimeRemainingMS);
                    updateCmd.Parameters.AddWithValue("@amount", Amount);
                    updateCmd.Parameters.AddWithValue("@floating", FloatingInt);
                    updateCmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null CurChunk, is logged with the item name and
                // swallowed, so the caller sees no exception.
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }
        }
    }
}
