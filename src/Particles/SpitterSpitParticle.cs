using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Entities.StatusEffects;

namespace SpaceGame.Particles
{
    /// <summary>
    /// A drop of a spitter's acid. It sticks where it lands like any collision particle, and a
    /// player it sticks to is burnt by it, as by the spitter's claws: 0.5 health a second for 3
    /// seconds, renewed by every further drop.
    /// </summary>
    class SpitterSpitParticle : CollisionParticle
    {
        private static string _particleName = "blood_1";

        public SpitterSpitParticle(Entity emittingEntity, Vector2 position, Vector2 velocity, int lifeTime)
            : base(emittingEntity, position, velocity, _particleName, lifeTime)
        {
        }

        public override void HitPlayer(PlayerEntity playerEntity)
        {
            playerEntity.AddStatusEffect(new StatusEffect(playerEntity, StatusEffectType.SPITTER_SPIT, 3000f, 0.5f));
        }
    }
}
