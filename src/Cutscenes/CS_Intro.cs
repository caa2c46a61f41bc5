/*
 * Plays a timed opening sequence driven by millisecond countdowns that Update lowers each frame.
 * Start puts the map at dawn with lighting and the clock off, pushes the parallax layer and the
 * camera below the screen, and seats the player in a new escape pod. Update fades the logo in and
 * out. After a start delay it eases the camera and parallax back, shakes the screen, emits entry
 * particles under the pod, blends the clock from dawn to day, fires the pod thrusters and swings
 * the camera. Start must run before Update, which reads the pod and the scaled parallax speed.
 */
using SpaceGame.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using ProjectMercury;
using SpaceGame.Entities.Vehicles;
using System;
using SpaceGame.Utils;

namespace SpaceGame.Cutscenes
{
    class CS_Intro : Cutscene
    {
        #region Constants
        /// <summary>
        /// The title counters run from the first Update, so the logo is shown at 3 s and hidden at
        /// 8 s.
        /// </summary>
        private int _delayBeforeShowTitle = 3000;
        private int _delayBeforeHideTitle = 8000;
        /// <summary>
        /// Nothing below the title code runs until this reaches zero, so every later delay counts
        /// from 5.5 s. For example, the day blend begins at 5.5 + 10 = 15.5 s.
        /// </summary>
        private int _delayBeforeStart = 5500;
        private int _delayBeforeMusic = 500;
        private int _delayBeforeSay0 = 18000;

        /// <summary>
        /// Read only on the first frame after the start delay. That frame clears it, begins
        /// catch-up and zeroes the pod entry delay, so entry starts at once rather than after 17000
        /// ms.
        /// </summary>
        private bool _scrollingCamera = true;
        private float _beginningCameraScrollSpeed = 1500;

        /// <summary>
        /// The parallax layer starts sliding back 9.5 s after the start delay, at 15 s overall.
        /// </summary>
        private float _parallaxDelay = 9500;

        /// <summary>
        /// Base catch-up speed in offset units per second, before distance scaling.
        /// </summary>
        private float _catchUpInitialSpeed = 200;
        private float _catchUpFallOffStartDist = 400;
        private float _catchUpFallOffPerSecond = 50;

        private int _delayBeforeTimeTransition = 10000;
        bool _transitioningToDay = true;
        /// <summary>
        /// The dawn-to-day blend lasts 5 s once its 10 s delay ends.
        /// </summary>
        float _totalTransitionToDayTime = 5000;


        private int _delayBeforePodEntryStart = 17000;
        /// <summary>
        /// Entry particles and the screen shake last 16 s, unless the thruster camera cuts them
        /// short.
        /// </summary>
        private int _podEntryDuration = 16000;
        




        /// <summary>
        /// Thrusters fire 14 s after the start delay, at 19.5 s overall.
        /// </summary>
        private int _delayBeforeThrustersEngage = 14000;



        /// <summary>
        /// AISpeak runs 23 s after the start delay, at 28.5 s overall.
        /// </summary>
        private int _delayBeforeAISpeak = 23000;
        #endregion

        #region Variables
        Texture2D _logoTexture;
        float _titleAlpha;

        /// <summary>
        /// Milliseconds spent in the dawn blend, clamped to the total.
        /// </summary>
        float _curTransitionToDayTime;
        int _goalTime;
        /// <summary>
        /// Milliseconds counted against the entry delay plus the entry duration.
        /// </summary>
        int _curPodEntryTime;

        ParticleEffect _podEntryParticleEffect;

        PlayerEntity _playerEntity;

        private EscapePod _escapePod;
        Map _map;

        private bool _thrusterStarted;

        /// <summary>
        /// Scaled by screen height in Start, then lowered once the thrusters start.
        /// </summary>
        float _parallaxSpeed = 250;

        bool _catchUp;
        /// <summary>
        /// Thruster camera speed. It falls 900 per second while pushing, then rises 50 per second
        /// while correcting.
        /// </summary>
        float _cameraSpeedPerSecond = 700;

        bool _startedInitialShake;

        bool _thrusterCameraChange;

        bool _correctingCamera;

        bool _titleVisible;
        bool _movedAI;

        /// <summary>
        /// Zero, and so inactive, until PodLanded sets it.
        /// </summary>
        int _delayBeforeAISpeak2;
        #endregion

        public CS_Intro(PlayerEntity playerEntity, Map map)
        {
            _playerEntity = playerEntity;
            _map = map;

            _podEntryParticleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/pod_entry");

            _logoTexture = ContentHandler.GetTexture("Sprites/logotest");

        }

        public override void Start()
        {
            base.Start();
            // Keeps the slide at the same share of the screen per second at any resolution. A
            // 1080-high screen gives 250 × 1.5 = 375.
            _parallaxSpeed *= SpaceGame.SCREEN_HEIGHT / 720.0f;
            // Lighting and the map clock stay off until the day blend finishes.
            Graphics.DrawLighting = false;
            _map._timeMS = _map.DawnStartTime;
            _map.UpdatingTime = false;

            _goalTime = _map.DayStartTime;

            // Pushes the parallax layer down a full screen height; Update slides it back to 0.
            _map.ParallaxMap._offset = new Vector2(0, SpaceGame.SCREEN_HEIGHT);

            // The pod starts 700 tiles across and 4000 above the top, and is given this cutscene.
            _escapePod = new EscapePod(_map, new Vector2((float)Map.TILE_WIDTH * 700, -4000), this);
            _escapePod._map = _map;

            // The offset subtracts the player's size, so the player's right and bottom edges sit
            // at 64 and 192.
            _escapePod.AddPassenger(_playerEntity, new Vector2(64 - _playerEntity.Width, 192- _playerEntity.Height));
            _playerEntity._animationPlayer.StartAnimation("sit");

            // Starts the camera lower by a screen height plus the pod height plus 100, a gap the
            // catch-up closes.
            CameraHandler._cameraOffset = new Vector2(83, SpaceGame.SCREEN_HEIGHT + _escapePod.Height + 100);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            #region Title hiding / Showing.
            if (_titleVisible)
            {
                if (_titleAlpha < 1)
                {
                    // The alpha changes by 0.35 per second, so a full fade takes about 2.86 s. The
                    // clamps stop it overshooting 0 or 1.
                    _titleAlpha += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f) * 0.35f;
                }
                if (_titleAlpha > 1)
                {
                    _titleAlpha = 1;
                }
            }
            else
            {
                if (_titleAlpha > 0)
                {
                    _titleAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f) * 0.35f;
                }
                if (_titleAlpha < 0)
                {
                    _titleAlpha = 0;
                }
            }
            #endregion

            #region Cutscene Title Delays
            if (_delayBeforeShowTitle > 0)
            {
                _delayBeforeShowTitle -= gameTime.ElapsedGameTime.Milliseconds;
                if (_delayBeforeShowTitle <= 0)
                {
                    ShowTitle();
                }
            }


            if (_delayBeforeHideTitle > 0)
            {
                _delayBeforeHideTitle -= gameTime.ElapsedGameTime.Milliseconds;
                if (_delayBeforeHideTitle <= 0)
                {
                    HideTitle();
                }
            }

            if (_delayBeforeStart > 0)
            {
                _delayBeforeStart -= gameTime.ElapsedGameTime.Milliseconds;
            }
            else
            {
                #endregion




                // The pod is updated until it reports dead, then dropped, which ends its updates
                // and its drawing.
                if (_escapePod != null)
                {
                    _escapePod.Update(gameTime);
                    if (_escapePod.IsDead)
                    {

                        _escapePod = null;
                    }
                }



                #region Camera Movement Starting Thing
                // The first frame after the start delay only switches modes; catch-up movement
                // begins on the next frame.
                if (_scrollingCamera)
                {
                    _scrollingCamera = false;
                    _catchUp = true;
                    _delayBeforePodEntryStart = 0;
                }
                else if (_catchUp)
                {
                    // Speed scales with distance over screen height, so each frame closes the same
                    // fraction of the gap. At 16 ms on a 720-high screen, 0.016 × 200 / 720 is
                    // about 0.44%.
                    float speed = gameTime.ElapsedGameTime.Milliseconds / 1000.0f * _catchUpInitialSpeed;

                    float dist = Math.Abs(CameraHandler._cameraOffset.Y);
                    float scalar = dist / SpaceGame.SCREEN_HEIGHT * 1f;
                    speed *= scalar;

                    //scale with distance from screen height


                    if (dist <= speed)
                    {
                        // Snaps to zero and ends catch-up when one step would reach or pass it.
                        CameraHandler._cameraOffset.Y = 0;
                        _catchUp = false;
                    }


                    // Moves toward zero from either side.
                    if (CameraHandler._cameraOffset.Y < 0)
                    {
                        CameraHandler._cameraOffset.Y += speed;
                    }
                    else if (CameraHandler._cameraOffset.Y > 0)
                    {
                        CameraHandler._cameraOffset.Y -= speed;
                    }
                }
                #endregion
                #region Transition to day thing
                if (_delayBeforeTimeTransition > 0)
                {
                    _delayBeforeTimeTransition -= gameTime.ElapsedGameTime.Milliseconds;
                }

                // A linear blend. Halfway through, per = 0.5 sets the map time to dawn start plus
                // half the dawn duration.
                if (_delayBeforeTimeTransition <= 0 && _transitioningToDay)
                {
                    _curTransitionToDayTime += gameTime.ElapsedGameTime.Milliseconds;
                    if (_curTransitionToDayTime >= _totalTransitionToDayTime)
                    {
                        // Clamping makes per exactly 1 on the last frame, so the time lands on
                        // dawn's end before the map clock takes over.
                        _curTransitionToDayTime = _totalTransitionToDayTime;
                        _transitioningToDay = false;
                        Graphics.DrawLighting = true;
                        _map.SpawningEnabled = true;
                        _map.UpdatingTime = true;
                    }

                    float per = _curTransitionToDayTime / _totalTransitionToDayTime;

                    _map._timeMS = (int)(_map.DawnStartTime + _map.DawnDuration * per);
                }
                #endregion
                #region Increase OverWorld Visibility



                if (_parallaxDelay > 0)
                {
                    _parallaxDelay -= gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_parallaxDelay <= 0)
                {
                    // Uses the same distance-scaled easing as the camera catch-up, and stops once
                    // Y is 0 or below.
                    if (_map.ParallaxMap._offset.Y > 0)
                    {
                        float speed = gameTime.ElapsedGameTime.Milliseconds / 1000.0f * _parallaxSpeed;

                        float dist = Math.Abs(_map.ParallaxMap._offset.Y);
                        float scalar = dist / (float)SpaceGame.SCREEN_HEIGHT;
                        speed *= scalar; //Scale the parallax speed with distance so that it is quicker at the start.

                        if (dist <= speed)
                        {
                            _map.ParallaxMap._offset.Y = 0;
                        }

                        if (_map.ParallaxMap._offset.Y > 0)
                        {
                            _map.ParallaxMap._offset.Y -= speed;
                          
                        }
                        else if (_map.ParallaxMap._offset.Y < 0)
                        {
                            _map.ParallaxMap._offset.Y += speed;
                        

                        }
                    }
                }
                #endregion


                #region Slowly Drop Down Escape Pod
                // The pod entry delay was zeroed on the first frame, so this branch is skipped and
                // the entry phase runs straight away.
                if (_curPodEntryTime < _delayBeforePodEntryStart)
                {
                    _curPodEntryTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                else if (_curPodEntryTime < _delayBeforePodEntryStart + _podEntryDuration)
                {
                    _curPodEntryTime += gameTime.ElapsedGameTime.Milliseconds;

                    if (!_startedInitialShake)
                    {
                        _startedInitialShake = true;
                        // Started once, lasting the whole entry duration.
                        CameraHandler.ShakeScreen(12, _podEntryDuration);
                    }

                    // Particles go 100 above the pod's bottom centre, converted to screen space by
                    // subtracting the field position.
                    _podEntryParticleEffect.Trigger(new Vector2(_escapePod.X + _escapePod.Width/2, _escapePod.Y + _escapePod.Height - 100) - _map._screenGameFieldPosition);
                }
               
                #endregion


                #region Start Thrusters thing
                if (_delayBeforeThrustersEngage > 0)
                {
                    _delayBeforeThrustersEngage -= gameTime.ElapsedGameTime.Milliseconds;
                    if (!_movedAI)
                    {
                        if (_delayBeforeThrustersEngage <= 10000)
                        {
                            _movedAI = true;
                        }
                    }
                    if (_delayBeforeThrustersEngage <= 0)
                    {
                        // Clamping to zero keeps this block from re-entering, so the thrusters
                        // engage only once.
                        _delayBeforeThrustersEngage = 0;
                        _thrusterStarted = true;


                        _escapePod.EngageHighThrusters();



                        _thrusterCameraChange = true;
                        CameraHandler.ShakeScreen(5, 10000);
                    }
                }
                #endregion

                #region Camera Movement for Thrusters
                if (_thrusterCameraChange)
                {
                    // Frame time in seconds.
                    float s = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;
                    if (!_correctingCamera)
                    {
                        // Cleared every frame so that catch-up cannot work against the thruster
                        // push.
                        _catchUp = false;
                        float speed = s * _cameraSpeedPerSecond;
                        // The speed falls 900 per second from 700, so the push lasts about 0.78 s.
                        // It moves the camera about 700² / (2 × 900) ≈ 272 units.
                        _cameraSpeedPerSecond -= s * 900f;

                        if (_cameraSpeedPerSecond <= 0)
                        {
                            _cameraSpeedPerSecond = 0;
                            _correctingCamera = true;
                            // This also ends the entry particles, because with the entry delay at
                            // 0 that branch runs only while the time is below 16000.
                            _curPodEntryTime = _podEntryDuration;

                        }
                        else
                        {
                            CameraHandler._cameraOffset.Y += speed;
                        }
                    }
                    else
                    {
                        float correctingSpeed = s * _cameraSpeedPerSecond;
                        // Correction speeds up by 50 per second, starting from zero.
                        _cameraSpeedPerSecond += s * 50f;

                        // Scales the speed by offset / 300. At an offset of 150 the camera moves
                        // at half speed, so it slows as it nears zero and is clamped there.
                        float normalize = CameraHandler._cameraOffset.Y / 300;


                        CameraHandler._cameraOffset.Y -= correctingSpeed * normalize;

                        if (CameraHandler._cameraOffset.Y <= 0)
                        {
                            CameraHandler._cameraOffset.Y = 0;
                        }
                    }
                }
                #endregion

                #region Slow Down parallax.
                if (_thrusterStarted)
                {
                    // Drops 400 per second to a floor of 50. From 375 this takes about 0.81 s.
                    _parallaxSpeed -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * 400;
                    if (_parallaxSpeed < 50)
                    {
                        _parallaxSpeed = 50;
                    }
                }
                #endregion


                #region Say 0
                // Calls AISpeak once, when the counter reaches zero; afterwards the counter stays
                // non-positive.
                if (_delayBeforeAISpeak > 0)
                {
                    _delayBeforeAISpeak -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_delayBeforeAISpeak <= 0)
                    {
                        AISpeak();
                    }
                }
                #endregion

                #region Spawn AI and Speak again.
                // Counts down only after PodLanded arms it, and only once the start delay has
                // expired.
                if (_delayBeforeAISpeak2 > 0)
                {
                    _delayBeforeAISpeak2 -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_delayBeforeAISpeak2 <= 0)
                    {
                        _delayBeforeAISpeak2 = 0;
                        AISpeakAfterLand();
                    }
                }
                #endregion

                
            }
        }
      

        private void AISpeak()
        {
        }

        private void AISpeakAfterLand()
        {
        }


        /// <summary>
        /// Only sets the flag; Update does the fading.
        /// </summary>
        private void ShowTitle()
        {
            _titleVisible = true;


        }

        private void HideTitle()
        {
            _titleVisible = false;
           
        }

        /// <summary>
        /// Centres the camera with a transition of 1000 and arms AISpeakAfterLand for 2000 ms
        /// later.
        /// </summary>
        public void PodLanded()
        {
            CameraHandler.CenterCameraWithTransition(1000);
            _delayBeforeAISpeak2 = 2000;

        }

        public override void DrawBelowBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.DrawBelowBackground(spriteBatch, screenGameFieldPosition);

            if (_escapePod != null)
            {
                _escapePod.DrawBelowBackground(spriteBatch, screenGameFieldPosition);
            }

        }

        public override void DrawEntities(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.DrawEntities(spriteBatch, screenGameFieldPosition);

            if (_escapePod != null)
            {

                _escapePod.Draw(spriteBatch, _map._screenGameFieldPosition);
            }


        }

        public override void DrawScreenOver(SpriteBatch spriteBatch)
        {
            // Skipped while the alpha is 0. The logo uses its own Begin and End with default
            // settings.
            if (_titleAlpha > 0)
            {
                spriteBatch.Begin();
                // Centres the logo using integer division. A 1280-wide screen and a 400-wide logo
                // give x = 640 − 200 = 440.
                spriteBatch.Draw(_logoTexture, new Vector2(SpaceGame.SCREEN_WIDTH / 2 - _logoTexture.Width/2, SpaceGame.SCREEN_HEIGHT/2 - _logoTexture.Height/2), Color.White * _titleAlpha);
                spriteBatch.End();
            }


        }
    }
}
