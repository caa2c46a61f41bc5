/*
 * A potion that, when shattered, clears a roughly circular patch of tiles around where it lands,
 * and when drunk removes the drinker's head and deals heavy damage. Tile clearing happens only
 * while the server is running, but the explosion particles play in either case.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Consumables.Potions
{
    class BlastPotion : Potion
    {
        private static string _textureName = "potion_normal_blast";

        private int _blastRadius = 4;

        public BlastPotion() : base(_textureName)
        {
            Name = "Blast Potion";
            Description = "A purple potion, it appears to be bubbling.";

            NewInventoryItemType = InventoryItemType.BLAST_POTION;

            SpitStartColor = new Color(0.4f, 0.2f, 0.8f);
            SpitEndColor = new Color(0.4f, 0f, 0.8f);
            MagnitudeScale = 3;
        }

        public override void Shatter(Map map)
        {
            base.Shatter(map);

            // The Shattered flag makes repeat calls do nothing, so the blast runs once per potion.
            if (!Shattered)
            {
                IsDead = true;
                
                Shattered = true;

                if (SpaceGame._server._serverRunning)
                {
                    IntPoint loc = map.GetTileLocAtPoint(X, Y);

                    // Scans the 9 by 9 tiles around the landing tile, since (2 * 4 + 1) = 9. It
                    // clears those whose centres, at 32 pixels per tile, lie within (4 - 0.5) * 32
                    // = 112 pixels of the landing tile's centre. An offset of (3, 1), about 101
                    // pixels away, is cleared, while (4, 0), at 128 pixels, is not.
                    for (int i = loc.X - _blastRadius; i <= loc.X + _blastRadius; i++)
                    {
                        for (int j = loc.Y - _blastRadius; j <= loc.Y + _blastRadius; j++)
                        {
                            if (GeomUtils.isWithin(loc.X * 32 + 16, loc.Y * 32 + 16, i * 32 + 16, j * 32 + 16, (_blastRadius - 0.5f) * 32))
                            {
                                map.SetTile(i, j, null, true);
                            }
                        }
                    }
                }


                // The explosion is placed at the potion's centre, shifted by its current velocity.
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/explosion_potion").Trigger(new Vector2(X + (Width / 2) + VelX, Y + (Height / 2) + VelY));
            }
        }

        protected override void DrinkAction()
        {
            // Drinking sets the missing-head flag, plays the same explosion at the player and
            // deals 2000 damage.
            CurPlayerEntity._missingHead = true;

            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/explosion_potion").Trigger(new Vector2(CurPlayerEntity.X + 8, CurPlayerEntity.Y));

            CurPlayerEntity.DealDamage(2000f, this);
        }
    }
}
