using Microsoft.Xna.Framework;
using SpaceGame.Effects;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Consumables.Potions
{
    /// <summary>
    /// Thrown potion that raises a spike trap where it lands.
    /// </summary>
    class SpikePotion : Potion
    {
        private static string _textureName = "potion_normal_spike";

        public SpikePotion() : base(_textureName)
        {
            Name = "Spike Potion";
            Description = "A grey potion, something sharp rattles inside.";

            NewInventoryItemType = InventoryItemType.SPIKE_POTION;

            SpitStartColor = new Color(0.6f, 0.6f, 0.6f);
            SpitEndColor = new Color(0.3f, 0.3f, 0.3f);
        }

        public override void Shatter(Map map)
        {
            base.Shatter(map);

            // The Shattered flag makes the trap rise only once, even if Shatter is called again.
            if (!Shattered)
            {
                IsDead = true;
                Shattered = true;

                // The spikes rise from the spot under the middle of the potion.
                SpikePotionEffect spikes = new SpikePotionEffect();
                spikes.Direction = EffectDirection.DIRECTION_FACING_UP;
                spikes.Position = new Vector2(X + (Width / 2), Y + Height);
                map.Effects.Add(spikes);
            }
        }
    }
}
