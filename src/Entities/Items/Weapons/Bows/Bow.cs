/*
 * Bow held item for ranged attacks. Holding the primary attack plays a pull animation; letting go
 * plays a release and, for the local player, fires an arrow whose speed grows with how long the
 * string was drawn. HandleAnimations chains release to reload to hold, and pull to pullHold, and
 * reaching hold marks the bow ready again. Update adds elapsed milliseconds to _curFireTime, which
 * PrimaryAttackUpdate zeroes when a pull starts. The arrow is dropped on the map as an item with a
 * velocity, taken from inventory and sent to the client. DrawHeldItem renders the bow parts, the
 * string segments and the nocked arrow from hold-animation bones.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.HeldItems;
using Demina;
using SpaceGame.Items;
using System.Data.SQLite;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Utils;
using SpaceGame.IO;
namespace SpaceGame.Entities.Items.Weapons.Bows
{
    /// <summary>
    /// Bow parts come from a separate bow texture and dictionary, while the arrow sprite comes from
    /// the inventory sprite sheet.
    /// </summary>
    class Bow : HeldItem
    {

        private static string _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        private float _reloadSpeed;
        protected Texture2D _bowCompiledTexture;
        protected TextureDictionary _bowDict;
        protected TextureBounds _bowHandleSpriteBounds;
        protected TextureBounds _bowTopSpriteBounds;
        protected TextureBounds _bowBottomSpriteBounds;
        protected TextureBounds _bowStringTopSpriteBounds;
        protected TextureBounds _bowStringBottomSpriteBounds;
        protected TextureBounds _bowStringTop2SpriteBounds;
        protected TextureBounds _bowStringBottom2SpriteBounds;
        /// <summary>
        /// Region of the arrow currently drawn on the string; SetAmmo picks it from the three
        /// cached regions below.
        /// </summary>
        protected Rectangle _arrowSpriteBounds;
        protected Texture2D _arrowTexture;

        private Rectangle _woodArrow;
        private Rectangle _broadHeadArrow;
        private Rectangle _steelArrow;

        /// <summary>
        /// The three names pick the handle, top and bottom sprites in the bow dictionary.
        /// spriteBounds goes to the base together with the inventory sprite sheet.
        /// </summary>
        public Bow(Rectangle spriteBounds,
            string handleTextureName,
            string topTextureName,
            string bottomTextureName) : base(0, 0, ContentHandler.GetTexture(_compiledTexturePath), spriteBounds)
        {

            _holdAnimationPlayer.AddAnimation("hold", ContentHandler.GetAnimation("Animations/Bows/bowHoldWIP"));
            _holdAnimationPlayer.AddAnimation("pullHold", ContentHandler.GetAnimation("Animations/Bows/bowPullHoldWIP"));
            _holdAnimationPlayer.AddAnimation("pull", ContentHandler.GetAnimation("Animations/Bows/bowPullWIP"));
            _holdAnimationPlayer.AddAnimation("release", ContentHandler.GetAnimation("Animations/Bows/bowReleaseWIP"));
            _holdAnimationPlayer.AddAnimation("reload", ContentHandler.GetAnimation("Animations/Bows/bowReload-HipWIP"));
            _bowCompiledTexture = ContentHandler.GetTexture("Animations/Bows/_bowCompiled");
            _bowDict = ContentHandler.getTextureDictionary("Animations/Bows/_bowDict");
            _bowHandleSpriteBounds = ContentHandler.getTextureBounds(handleTextureName, "Animations/Bows/_bowDict");
            _bowTopSpriteBounds = ContentHandler.getTextureBounds(topTextureName, "Animations/Bows/_bowDict");
            _bowBottomSpriteBounds = ContentHandler.getTextureBounds(bottomTextureName, "Animations/Bows/_bowDict");
            _bowStringTopSpriteBounds = ContentHandler.getTextureBounds("string_top", "Animations/Bows/_bowDict");
            _bowStringBottomSpriteBounds = ContentHandler.getTextureBounds("string_bottom", "Animations/Bows/_bowDict");
            // The second string pair reuses the same top and bottom sprites, drawn at the
            // string_top2 and string_bottom2 bones.
            _bowStringTop2SpriteBounds = ContentHandler.getTextureBounds("string_top", "Animations/Bows/_bowDict");
            _bowStringBottom2SpriteBounds = ContentHandler.getTextureBounds("string_bottom", "Animations/Bows/_bowDict");

            _arrowTexture = ContentHandler.GetTexture(_compiledTexturePath);

            Name = "bow";
            FireDelay = 100;
            _hidesBackArm = true;
            _woodArrow = ContentHandler.GetCompiledRectangle(_textureMapPath, "arrow_wood");
            _broadHeadArrow = ContentHandler.GetCompiledRectangle(_textureMapPath, "arrow_broad_head");
            _steelArrow = ContentHandler.GetCompiledRectangle(_textureMapPath, "arrow_steel");

            // These are the arrow types this bow accepts; wooden arrows are selected at start.
            PossibleActualAmmoType.Add(InventoryItemType.WOODEN_ARROW);
            PossibleActualAmmoType.Add(InventoryItemType.STONE_ARROW);
            PossibleActualAmmoType.Add(InventoryItemType.STEEL_ARROW);

            SetAmmo(InventoryItemType.WOODEN_ARROW);
            Category = "Ranged";
            DisplayHUDAmmo = true;
        }
    
        /// <summary>
        /// Used as the transition length when the pull animation starts.
        /// </summary>
        float _pullTime = 0.25f;

        public float PullTime
        {
            get { return _pullTime; }
            set { _pullTime = value; }
        }

        /// <summary>
        /// Puts the bow back to ready and unpulled, with the draw timer cleared.
        /// </summary>
        public override void Reset()
        {
            PlayHoldAnimation();
            _ready = true;
            _pulling = false;
            _curFireTime = 0;
        }
    
        public override void SetAmmo(InventoryItemType itemType)
        {
            base.SetAmmo(itemType);
            // Stone arrows are shown with the broad-head sprite. Every type other than wooden or
            // stone, including unlisted ones, gets the steel sprite.
            if (itemType == InventoryItemType.WOODEN_ARROW)
            {
                _arrowSpriteBounds = _woodArrow;
            }
            else if (itemType == InventoryItemType.STONE_ARROW)
            {
                _arrowSpriteBounds = _broadHeadArrow;
            }
            else
            {
                _arrowSpriteBounds = _steelArrow;
            }
            
        }
        /// <summary>
        /// Builds a bow from a database row by its ThirdType byte. Only the wooden bow kind is
        /// handled, so any other value returns null.
        /// </summary>
        public static Bow DeSerializeBowDB(SQLiteDataReader reader)
        {
            BowType type = (BowType)Convert.ToByte(reader["ThirdType"]);
            Bow newBow = null;

            switch (type)
            {
                case BowType.WOOD_BOW:
                    {
                        newBow = new WoodenBow();
                        break;
                    }
            }
            return newBow;
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
            // Elapsed milliseconds add up here on every update, and Fire turns this draw time into
            // arrow speed.
            _curFireTime += gameTime.ElapsedGameTime.Milliseconds;
        }


        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);

            // A state counts as finished when its animation is current and no transition is
            // running, and each finished state moves on: release to reload, reload to hold, pull
            // to pullHold.
            if (_holdAnimationPlayer.CurrentAnimation == "release" && _holdAnimationPlayer.Transitioning == false)
            {
                _holdAnimationPlayer.TransitionToAnimation("reload", 0.2f);
            }

            if (_holdAnimationPlayer.CurrentAnimation == "reload" && _holdAnimationPlayer.Transitioning == false)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.3f);
            }

            if (_holdAnimationPlayer.CurrentAnimation == "pull" && _holdAnimationPlayer.Transitioning == false)
            {
                _holdAnimationPlayer.TransitionToAnimation("pullHold", 0.2f);
            }

            // Reaching hold re-arms the bow, so a new pull can start, and any leftover pull flag
            // is cleared.
            if (_holdAnimationPlayer.CurrentAnimation == "hold" && _holdAnimationPlayer.Transitioning == false)
            {
                _ready = true;
                _pulling = false;
            }
        }

        /// <summary>
        /// _ready allows a new pull, and _pulling marks a drawn string waiting for release.
        /// PrimaryAttackUpdate and PrimaryAttackStop change them; reaching hold or Reset restores
        /// them.
        /// </summary>
        bool _ready = true;
        bool _pulling = false;


        /// <summary>
        /// A draw starts only when the bow is ready and the attack is allowed. Because _ready turns
        /// false, repeated calls while the button is held do nothing until the bow is back at hold.
        /// </summary>
        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (_ready == true)
            {
                if (AllowAttack(playerEntity) == true)
                {
                    _holdAnimationPlayer.TransitionToAnimation("pull", PullTime);
                    _ready = false;
                    _pulling = true;
                    // Zeroing the timer makes the arrow speed measure only this draw.
                    _curFireTime = 0;
                }
            }

        }
        /// <summary>
        /// This releases only a drawn bow. The arrow is fired just for the local player, so other
        /// players' bows only animate.
        /// </summary>
        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            if (_pulling == true)
            {
                _pulling = false;
                _holdAnimationPlayer.TransitionToAnimation("release", 0.05f);
                
                if (playerEntity == SpaceGame._playerEntity)
                {
                    Fire(playerEntity, playerEntity.GetMap());
                }
            }
        }

        /// <summary>
        /// Half-width of the random aim spread: 2π/256, about 0.0245 radians or 1.4 degrees.
        /// </summary>
        double _spread = 2 * Math.PI / (256d);

        public double Spread
        {
            get { return _spread; }
            set { _spread = value; }
        }

        /// <summary>
        /// Spawns the arrow only for the local player and only for the three arrow types; any other
        /// ammo returns with nothing spent.
        /// </summary>
        public virtual void Fire(PlayerEntity playerEntity, Vector2 bulletSpawnLocation, float bulletSpeed, float bulletRotation)
        {
            if (playerEntity == SpaceGame._playerEntity)
            {
                Arrow newArrow;

                switch (CurAmmoType)
                {
                    case InventoryItemType.WOODEN_ARROW:
                        {
                            newArrow = new WoodArrowAmmo();
                            break;
                        }
                    case InventoryItemType.STONE_ARROW:
                        {
                            newArrow = new StoneArrowAmmo();
                            break;
                        }
                    case InventoryItemType.STEEL_ARROW:
                        {
                            newArrow = new SteelArrowAmmo();
                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
                // The rotation is converted to degrees, reduced by 90 and turned into a direction
                // vector; scaled by the speed, it becomes the arrow's velocity.
                Vector2 vect = GeomUtils.angleDegToVector((((GeomUtils.RadianToDegree(bulletRotation) - 90))));
                newArrow.Velocity = vect * bulletSpeed;
                newArrow._shot = true;
                // One arrow leaves CurPlayerEntity's inventory. The arrow then gets local item ids
                // before it is dropped on the map at the spawn point and sent to the client with
                // the same values.
                CurPlayerEntity.GetInventory().RemoveAmmo(CurAmmoType, 1);
                NewSaveHandler.ApplyLocalItemIDRecursively(newArrow);
                playerEntity.GetMap().DropItemAtLocal(bulletSpawnLocation.X, bulletSpawnLocation.Y, newArrow);
                SpaceGame._client.SendPlayerBowFire(playerEntity, playerEntity.GetMap(), bulletSpawnLocation, bulletSpeed, bulletRotation, newArrow);
            }
        }

        /// <summary>
        /// Works out the spawn point and aim from the player's arm bone and hold rotation, then
        /// calls the virtual Fire.
        /// </summary>
        public void Fire( PlayerEntity playerEntity, Map map)
        {
            int index = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation curHandTransform = playerEntity._animationPlayer.BoneTransformations[index];
            Vector2 pos = curHandTransform.Position;
            float posX;
            float posY = playerEntity.Y + playerEntity._animationOffsetY + pos.Y;
            float holdRotation = playerEntity.HoldRotation;
            // The arm bone X is mirrored about the player. With X 100, offset 0 and bone X 10, the
            // start is 90 unflipped and 110 flipped.
            if (!playerEntity.isFlipped)
            {
                posX = playerEntity.X + playerEntity._animationOffsetX - pos.X;
            }
            else
            {
                posX = playerEntity.X + playerEntity._animationOffsetX + pos.X;
            }
            // The nock offset (60, 2) is mirrored in X when flipped and then rotated by the hold
            // rotation. At rotation 0 it gives (60, 2) unflipped and (-60, 2) flipped.
            Matrix m = Matrix.CreateScale(1 * (playerEntity.isFlipped == true ? -1 : 1), 1, 1) * Matrix.CreateRotationZ(holdRotation);
            Matrix.CreateTranslation(posX, posY, 0);
            Vector2 ms = Vector2.Transform(new Vector2(60, 2), m);
            // When unflipped, the arrow direction is turned by half a turn (pi radians).
            if (playerEntity.isFlipped == false)
            {
                holdRotation += -3.1415926535897931f;
            }
            // Adds a uniform random offset in [-spread, +spread), because NextDouble returns
            // values in [0, 1).
            holdRotation += (float)(((MathUtils.random.NextDouble() * (_spread * 2)) - _spread));
            // Speed is draw time divided by 10, capped at 30: 200 ms gives 20, and 300 ms or more
            // gives 30.
            Fire(playerEntity, new Vector2(posX + ms.X, posY + ms.Y), Math.Min(_curFireTime / 10f, 30), holdRotation);
        }

        /// <summary>
        /// Looks up all seven bow bones on every draw and renders the handle, both limbs and both
        /// string pairs at unit scale from the bow texture.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            int index = _holdAnimationPlayer.GetBoneTransformIndex("bow_handle");
            BoneTransformation curHandTransform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("bow_top");
            BoneTransformation curTopTransform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("bow_bottom");
            BoneTransformation curBottomTransform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("string_bottom");
            BoneTransformation curStringBottomTransform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("string_top");
            BoneTransformation curStringTopTransform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("string_bottom2");
            BoneTransformation curStringBottom2Transform = _holdAnimationPlayer.BoneTransformations[index];
            index = _holdAnimationPlayer.GetBoneTransformIndex("string_top2");
            BoneTransformation curStringTop2Transform = _holdAnimationPlayer.BoneTransformations[index];

            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curHandTransform.Position.X, curHandTransform.Position.Y),
                             _bowHandleSpriteBounds.Location,
                             Color.White,
                             curHandTransform.Rotation,
                             _bowHandleSpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curTopTransform.Position.X, curTopTransform.Position.Y),
                             _bowTopSpriteBounds.Location,
                             Color.White,
                             curTopTransform.Rotation,
                             _bowTopSpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curBottomTransform.Position.X, curBottomTransform.Position.Y),
                             _bowBottomSpriteBounds.Location,
                             Color.White,
                             curBottomTransform.Rotation,
                             _bowBottomSpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curStringTopTransform.Position.X, curStringTopTransform.Position.Y),
                             _bowStringTopSpriteBounds.Location,
                             Color.White,
                             curStringTopTransform.Rotation,
                             _bowStringTopSpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curStringBottomTransform.Position.X, curStringBottomTransform.Position.Y),
                             _bowStringBottomSpriteBounds.Location,
                             Color.White,
                             curStringBottomTransform.Rotation,
                             _bowStringBottomSpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curStringTop2Transform.Position.X, curStringTop2Transform.Position.Y),
                             _bowStringTop2SpriteBounds.Location,
                             Color.White,
                             curStringTop2Transform.Rotation,
                             _bowStringTop2SpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            spriteBatch.Draw(_bowCompiledTexture,
                             new Vector2(curStringBottom2Transform.Position.X, curStringBottom2Transform.Position.Y),
                             _bowStringBottom2SpriteBounds.Location,
                             Color.White,
                             curStringBottom2Transform.Rotation,
                             _bowStringBottom2SpriteBounds.Origin,
                             new Vector2(1.0f, 1.0f),
                             SpriteEffects.None, 0);
            // The arrow is hidden during release, once it has left the string.
            if (_holdAnimationPlayer.CurrentAnimation != "release")
            {
                index = _holdAnimationPlayer.GetBoneTransformIndex("arrow");
                BoneTransformation curArrowTransform = _holdAnimationPlayer.BoneTransformations[index];
                // The origin sits 5 pixels in from the right edge and at half height, so the arrow
                // turns about that point; a 30 by 8 region gives (25, 4).
                spriteBatch.Draw(_arrowTexture,
                    new Vector2(curArrowTransform.Position.X, curArrowTransform.Position.Y), _arrowSpriteBounds,
                             Color.White, curArrowTransform.Rotation, new Vector2(_arrowSpriteBounds.Width - 5, _arrowSpriteBounds.Height / 2),
                             new Vector2(1.0f, 1.0f), SpriteEffects.None, 0);
            }

        }

        public float ReloadSpeed
        {
            get { return _reloadSpeed; }
            set { _reloadSpeed = value; }
        }
    }
}
