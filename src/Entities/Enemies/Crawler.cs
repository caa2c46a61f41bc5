/*
 * Configures the crawler enemy on top of the shared edge-following mob: 30 health, four named
 * animations cut from one sprite sheet at 100 ms per frame, and a blood colour. Its Update first
 * runs the base movement, then eases Speed toward zero while _deployed and back toward
 * _initialSpeed otherwise; on a running server it reads the light level of the centre tile and
 * toggles _deployed, swapping to the static or unstatic animation. The full network form adds a
 * type byte, id and speed to the base state, and NetworkDeserializeCrawler rebuilds a Crawler from
 * it.
 */
using SpaceGame.Entities;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Enemies
{
    class Crawler : CrawlMob
    {
        /// <summary>
        /// Every animation is stored under a name in _compiledSpriteAnimations;
        /// _curCompiledSpriteAnimationName must always name one of them, since CrawlMob indexes by
        /// it on every Update and Draw.
        /// </summary>
        public Crawler()
      : base(32, 32, 4, 100)
    {
      this.Health = this.MaxHealth = 30;

      CompiledSpriteAnimation crawl = new CompiledSpriteAnimation(
        ContentHandler.GetTexture("SpriteSheets/Creatures/crawlerSpriteSheet"), 100);
      crawl.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_crawl_0"));
      crawl.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_crawl_1"));
      crawl.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_crawl_2"));
      crawl.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_crawl_3"));
      crawl.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_crawl_4"));
      this._compiledSpriteAnimations.Add("crawl", crawl);

      CompiledSpriteAnimation death = new CompiledSpriteAnimation(
        ContentHandler.GetTexture("SpriteSheets/Creatures/crawlerSpriteSheet"), 100);
      death.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_death_0"));
      death.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_death_1"));
      death.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_death_2"));
      death.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_death_3"));
      this._compiledSpriteAnimations.Add("death", death);

      CompiledSpriteAnimation stat = new CompiledSpriteAnimation(
        ContentHandler.GetTexture("SpriteSheets/Creatures/crawlerSpriteSheet"), 100);
      stat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_0"));
      stat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_1"));
      stat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_2"));
      this._compiledSpriteAnimations.Add("static", stat);

      CompiledSpriteAnimation unstat = new CompiledSpriteAnimation(
        ContentHandler.GetTexture("SpriteSheets/Creatures/crawlerSpriteSheet"), 100);
      // unstatic replays the static frames in reverse, so leaving the deployed pose runs the same
      // images backward.
      unstat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_2"));
      unstat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_1"));
      unstat.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/crawlerSpriteSheetMap", "crawler_static_0"));
      this._compiledSpriteAnimations.Add("unstatic", unstat);

      this._curCompiledSpriteAnimationName = "crawl";

      this._visibleCollisionThing = ContentHandler.GetTexture("greenpixel");

      this.BoundingRadiusRough = 40; //40 pixel radius bounding sphere

      this.LivingEntityType = LivingEntityType.CRAWLER;
      this.BloodColor = new Color(204, 102, 204);
    }

        #region abstract overitems
        /// <summary>
        /// Starts the death animation from frame 0 and holds its last frame; _dyingTime is its full
        /// length, four frames times 100 ms, 400 ms.
        /// </summary>
        protected override void StartDeath()
        {
            base.StartDeath();

            _deployed = false;


            this._curCompiledSpriteAnimationName = "death";
            CompiledSpriteAnimation ani = _compiledSpriteAnimations[_curCompiledSpriteAnimationName];
            ani.CurFrame = 0;
            ani.PlayOnce = true;
            this._dyingTime = ani.Length;

        }


        public override void Update(GameTime gameTime, Map map)
        {
            // CrawlMob.Update returning early on death only ends the base call; the speed and
            // light logic below still run.
            base.Update(gameTime, map);

            if (_deployed)
            {
                if (this.Speed > 0)
                {
                    // Speed falls by 0.5 per second of game time and is clamped at 0, e.g. 1.0
                    // reaches 0 after two seconds.
                    Speed = Speed - (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * .5f;
                    if (Speed < 0)
                        Speed = 0;

                }
            }
            else
            {
                if (this.Speed < _initialSpeed)
                {
                    // Recovery uses the same rate, capped at _initialSpeed.
                    Speed = Speed + (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * .5f;
                    if (Speed > _initialSpeed)
                        Speed = _initialSpeed;
                }
            }


        // Light changes are decided only where the server is running; the tile indices of the
        // centre are range-checked before the light query.
        if (SpaceGame._server._serverRunning)
        {
          int tileX = (int)(this.CurGlobalCenter.X / Map.TILE_WIDTH);
          int tileY = (int)(this.CurGlobalCenter.Y / Map.TILE_HEIGHT);

          if (tileX > 0 && tileX < map.GetNumCols() && tileY > 0 && tileY < map.GetNumRows())
          {
            byte lightLevel = map.GetLightLevelAtTile(tileX, tileY);

            // Above 180 the mob deploys; each branch acts only on a change of _deployed, so the
            // chosen animation restarts once at frame 0 instead of every tick.
            if (map.GetLightLevelAtTile(tileX, tileY) > 180)
            {
              if (!_deployed)
              {
                _deployed = true;
                // DisruptTime is drawn from 500 to 999 ms, since Random.Next excludes the upper
                // bound.
                this.DisruptTime = MathUtils.random.Next(500, 1000);

                this._curCompiledSpriteAnimationName = "static";
                CompiledSpriteAnimation ani = _compiledSpriteAnimations[_curCompiledSpriteAnimationName];
                ani.CurFrame = 0;
                ani.PlayOnce = true;
              }
            }
            else
            {
              if (_deployed)
              {
                _deployed = false;

                //de-stat...
                this._curCompiledSpriteAnimationName = "unstatic";
                CompiledSpriteAnimation ani = _compiledSpriteAnimations[_curCompiledSpriteAnimationName];
                ani.CurFrame = 0;
                ani.PlayOnce = true;
              }
            }
          }
        }

            // The unstatic animation hands back to crawl once Speed has recovered to half of
            // _initialSpeed; from 0 with an initial 0.8 that takes 0.8 seconds.
            if (_curCompiledSpriteAnimationName == "unstatic" && this.Speed >= _initialSpeed / 2)
            {
                _curCompiledSpriteAnimationName = "crawl";
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

            base.Draw(spriteBatch, screenGameFieldPosition);
        }


        #endregion




        /// <summary>
        /// Sends a type byte, then the id, position and the CrawlMob state fields with Speed and
        /// _lightThreshhold inserted; NetworkDeserializeCrawler starts at the id, so the reader
        /// must consume the type byte first.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)(int)LivingEntityType.CRAWLER);

            outmsg.Write(this.LivingEntityID);
            outmsg.Write(this.X);
            outmsg.Write(this.Y);
            outmsg.Write(this._isClockwise);
            outmsg.Write(this.Speed);
            outmsg.Write(this._lightThreshhold);
            outmsg.Write(this._rotation);
            outmsg.Write(this._destRot);
            outmsg.Write(this._isStuck);
            outmsg.Write(this._stuckDirection);
            outmsg.Write(this._curDirection);
            outmsg.Write(this.MovementState);
            outmsg.Write(this._targetDest.X);
            outmsg.Write(this._targetDest.Y);
        }

        public static Crawler NetworkDeserializeCrawler(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            // A fresh Crawler is built, loading its animations, and the sent fields then overwrite
            // the random speed, winding and light threshold picked by the constructor.
            var crawler = new Crawler();

            crawler.LivingEntityID = id;
            crawler.X = x;
            crawler.Y = y;
            crawler._isClockwise = inmsg.ReadBoolean();
            crawler.Speed = inmsg.ReadFloat();
            crawler._lightThreshhold = inmsg.ReadByte();
            crawler._rotation = inmsg.ReadFloat();
            crawler._destRot = inmsg.ReadFloat();
            crawler._isStuck = inmsg.ReadBoolean();
            crawler._stuckDirection = inmsg.ReadInt32();
            crawler._curDirection = inmsg.ReadInt32();
            crawler.MovementState = inmsg.ReadInt32();
            crawler._targetDest.X = inmsg.ReadFloat();
            crawler._targetDest.Y = inmsg.ReadFloat();

            crawler.PooBrain = true;
            return crawler;
        }
    }
}
