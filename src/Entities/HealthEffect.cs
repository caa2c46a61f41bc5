using Microsoft.Xna.Framework;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Health over time in ticks: every 1000 / ticksPerSecond ms one tick gives healthPerTick (a
    /// negative amount hurts), until all ticks are spent and activeEffect turns false.
    /// </summary>
    class HealthEffect
    {
        public bool activeEffect = true;

        private int _healthPerTick;
        private float _tickTime;
        private int _ticksLeft;
        private float _curTime;

        public HealthEffect(int healthPerTick, int ticksPerSecond, int ticks)
        {
            _healthPerTick = healthPerTick;
            _tickTime = 1000f / ticksPerSecond;
            _ticksLeft = ticks;
            activeEffect = ticks > 0;
        }

        /// <summary>
        /// Health change for the time passed: the ticks that fell due, e.g. 250 ms at 4 ticks a
        /// second is one tick. Leftover time carries over to the next call.
        /// </summary>
        public float getHealthEffect(GameTime gameTime)
        {
            float health = 0;
            _curTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            while (activeEffect && _curTime >= _tickTime)
            {
                _curTime -= _tickTime;
                health += _healthPerTick;
                _ticksLeft--;
                if (_ticksLeft <= 0)
                {
                    activeEffect = false;
                }
            }
            return health;
        }
    }
}
