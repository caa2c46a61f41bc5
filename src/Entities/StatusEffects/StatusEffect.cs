using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.StatusEffects
{
    /// <summary>
    /// A timed effect on a living entity. Each update it works at its amount per second:
    /// HEAL_OVER_TIME adds health up to MaxHealth, CHARGE_OVER_TIME adds a player's energy up to
    /// MaxEnergy, SPITTER_SPIT takes health; RESPAWN only shows. Duration is the time left in ms.
    /// </summary>
    class StatusEffect
    {
        private LivingEntity _livingEntity;
        private StatusEffectType _effectType;
        private float _duration;
        private float _amountPerSecond;
        private bool _stacks = false;
        private bool _isDead = false;

        public StatusEffect(LivingEntity livingEntity, StatusEffectType effectType, float duration, float amountPerSecond)
        {
            _livingEntity = livingEntity;
            _effectType = effectType;
            _duration = duration;
            _amountPerSecond = amountPerSecond;
        }

        public void Update(GameTime gameTime)
        {
            if (_isDead)
            {
                return;
            }

            // The last update only counts the time that was left.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (elapsed > _duration)
            {
                elapsed = _duration;
            }
            float amount = _amountPerSecond * elapsed / 1000f;

            switch (_effectType)
            {
                case StatusEffectType.HEAL_OVER_TIME:
                    _livingEntity.Health = System.Math.Min(_livingEntity.Health + amount, _livingEntity.MaxHealth);
                    break;
                case StatusEffectType.CHARGE_OVER_TIME:
                    if (_livingEntity is PlayerEntity)
                    {
                        PlayerEntity player = (PlayerEntity)_livingEntity;
                        player.Energy = System.Math.Min(player.Energy + amount, player.MaxEnergy);
                    }
                    break;
                case StatusEffectType.SPITTER_SPIT:
                    _livingEntity.Health -= amount;
                    break;
            }

            // LivingEntity clears this list before updating its effects, so each live effect
            // shows its type once.
            if (!_livingEntity.DisplayingStatusEffectTypes.Contains(_effectType))
            {
                _livingEntity.DisplayingStatusEffectTypes.Add(_effectType);
            }

            _duration -= elapsed;
            if (_duration <= 0)
            {
                _isDead = true;
            }
        }

        public StatusEffectType EffectType
        {
            get { return _effectType; }
        }

        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public bool Stacks
        {
            get { return _stacks; }
        }

        public bool IsDead
        {
            get { return _isDead; }
        }
    }
}
