/*
 * Drives a wandering alien that alternates between walking and standing on random timers, fading
 * between its "walk" and "stand" animations through the inherited animation player. The isMoving
 * flag is the shared state: each Update advances the timer of the current phase, and when it runs
 * out, switches phase and draws a new random duration. When a standing phase ends, the facing is
 * reversed half the time.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities
{
    class AlienEntity : RiggedEntity
    {
        /// <summary>
        /// Elapsed time and random length, in milliseconds, of the current walking phase.
        /// </summary>
        double _testCurTime = 0f;
        double _testNextTime = 0f;

        /// <summary>
        /// Elapsed time and random length, in milliseconds, of the current standing phase.
        /// </summary>
        double _waitTime = 0f;
        double _curWaitTime = 0f;

        public AlienEntity(float x, float y, int width, int height)
            : base(x, y, width, height)
        {
            Name = "Alien";
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Enemies/Alien/_alienWalk-WIP"));
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Enemies/Alien/alien_default"));

        StartAnimation("stand");

        // With _testNextTime at 0, the first Update with a non-zero frame time ends this walk at
        // once, and the next one starts a walk with a random facing.
        isMoving = true;

        _speed = 0.5f;

        _testCurTime = 0;
        _testNextTime = 0;

        _waitTime = 0;
        _curWaitTime = 0;

        _animationOffsetX += 20; _animationOffsetY += 23;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            if (isMoving)
            {
                //If yet not transitioning to right animation, transition to
                if (_animationPlayer.CurrentAnimation != "walk" && !_animationPlayer.Transitioning)
                    _animationPlayer.TransitionToAnimation("walk", 0.25f);

                // Adds only the whole-millisecond part of the frame time.
                _testCurTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_testCurTime > _testNextTime)
                {
                    _testCurTime = 0;
                    // The next walk lasts between 650 and 900 ms.
                    _testNextTime = MathUtils.random.NextDouble() * 250f + 650f;
                    isMoving = false;

                }
            }
            else
            {
                //If yet not transitioning to right animation, transition to
                if (_animationPlayer.CurrentAnimation != "stand" && !_animationPlayer.Transitioning)
                    _animationPlayer.TransitionToAnimation("stand", 0.25f);

                _curWaitTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_curWaitTime > _waitTime)
                {
                    _curWaitTime = 0;
                    // The next pause lasts between 500 and 2000 ms.
                    _waitTime = MathUtils.random.NextDouble() * 1500f + 500f;

                    if (MathUtils.random.NextDouble() < 0.5)
                    {
                        // Any Direction other than 1, including 0, becomes 1 with isFlipped set.
                        if (Direction == 1)
                        {
                            Direction = -1; isFlipped = false;
                        }
                        else
                        {
                            Direction = 1; isFlipped = true;
                        }
                    }

                    isMoving = true;
                }
            }
        }
    }
}
