/*
 * Exercises status effects, health ticks and static prefab footprints on bare objects, with no
 * running game. Frame builds a GameTime whose elapsed time is the given milliseconds, and each
 * Update or getHealthEffect call consumes it as one step.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Entities.StatusEffects;
using SpaceGame.Prefabs;
using SpaceGame.Utils;
using Xunit;

namespace SpaceGame.Tests
{
    public class EntityCoreTests
    {
        private static GameTime Frame(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        [Fact]
        public void HealOverTimeHealsForItsTimeCappedAtMaxHealthThenEnds()
        {
            LivingEntity entity = new LivingEntity(0, 0, 10, 10);
            entity.Health = 50;
            StatusEffect heal = new StatusEffect(entity, StatusEffectType.HEAL_OVER_TIME, 8000, 5);

            // 5 per second for 2000 ms heals 10, taking health from 50 to 60, and leaves 6000 of
            // the 8000 ms.
            heal.Update(Frame(2000));
            Assert.Equal(60, entity.Health, 3);
            Assert.False(heal.IsDead);
            Assert.Contains(StatusEffectType.HEAL_OVER_TIME, entity.DisplayingStatusEffectTypes);

            // Only the 6000 ms left count, and health stops at the maximum.
            entity.Health = 95;
            heal.Update(Frame(9000));
            Assert.Equal(100, entity.Health, 3);
            Assert.True(heal.IsDead);
        }

        [Fact]
        public void SpitterSpitTakesHealth()
        {
            LivingEntity entity = new LivingEntity(0, 0, 10, 10);
            StatusEffect spit = new StatusEffect(entity, StatusEffectType.SPITTER_SPIT, 3000f, 0.5f);

            // A new LivingEntity starts at 100 here; 0.5 per second over 3 s takes 1.5.
            spit.Update(Frame(3000));

            Assert.Equal(98.5f, entity.Health, 3);
            Assert.True(spit.IsDead);
        }

        [Fact]
        public void SameStatusEffectAgainRenewsTheTimeLeft()
        {
            LivingEntity entity = new LivingEntity(0, 0, 10, 10);
            StatusEffect first = new StatusEffect(entity, StatusEffectType.HEAL_OVER_TIME, 4000, 5);
            entity.AddStatusEffect(first);
            first.Update(Frame(3000));

            // The new effect of the same type is expected to reset the first one's Duration to
            // 4000, not to run beside it.
            entity.AddStatusEffect(new StatusEffect(entity, StatusEffectType.HEAL_OVER_TIME, 4000, 5));

            Assert.Equal(4000, first.Duration);
        }

        [Fact]
        public void HealthEffectGivesItsTicksAsTheyFallDueThenStops()
        {
            HealthEffect effect = new HealthEffect(5, 4, 2);

            // The first 200 ms give nothing and the next 100 ms give 5, so a tick falls due after
            // 300 ms in all, and this effect gives two ticks in total.
            Assert.Equal(0, effect.getHealthEffect(Frame(200)));
            Assert.Equal(5, effect.getHealthEffect(Frame(100)));
            Assert.True(effect.activeEffect);
            // Two ticks fall due, but only one is left.
            Assert.Equal(5, effect.getHealthEffect(Frame(600)));
            Assert.False(effect.activeEffect);
        }

        private class ColumnPrefab : StaticPrefab
        {
            /// <summary>
            /// Two rows of three: the first array dimension is rows, so the footprint is 3 tiles
            /// wide and 2 high. The tile values do not shrink it, since the row of zeros is
            /// occupied too.
            /// </summary>
            public ColumnPrefab() : base("Column", new int[,] { { 999, 999, 999 }, { 0, 0, 0 } })
            {
            }
        }

        [Fact]
        public void StaticPrefabFootprintComesFromItsTileDataAtTheStartTile()
        {
            ColumnPrefab prefab = new ColumnPrefab();
            // Start tile (10, 5) puts the footprint over columns 10 to 12 and rows 5 to 6, with
            // the position at that tile's pixel corner.
            prefab.SetStartTile(new IntPoint(10, 5));

            Assert.Equal(3, prefab.TileWidth);
            Assert.Equal(2, prefab.TileHeight);
            Assert.Equal(new Vector2(10 * Map.TILE_WIDTH, 5 * Map.TILE_HEIGHT), prefab.Position);
            Assert.True(prefab.IsTileOccupied(12, 6));
            Assert.False(prefab.IsTileOccupied(13, 6));
            Assert.False(prefab.IsTileOccupied(10, 7));
            Assert.True(prefab.IsAtPoint(new Vector2(11 * Map.TILE_WIDTH, 6 * Map.TILE_HEIGHT)));
        }
    }
}
