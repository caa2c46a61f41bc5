/*
 * Keeps two static lists of live projectiles, a top layer and a bottom layer, which callers fill
 * through the Add methods. Ammo is kept in a third, separate list. Each frame, updateProjectiles
 * advances every projectile in both layers, then disposes and drops those reporting IsDead. The
 * two Draw methods each render one layer inside their own SpriteBatch Begin/End pair.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using System.Collections.Generic;

namespace SpaceGame.Entities
{
    class EntityHandler
    {
        /// <summary>
        /// These lists are static, so every caller shares them for the program's lifetime. A
        /// projectile leaves a list only when updateProjectiles finds it dead.
        /// </summary>
        private static List<Projectile> _topProjectiles = new List<Projectile>();
        private static List<Projectile> _bottomProjectiles = new List<Projectile>();
        private static List<Ammo> _ammoProjectiles = new List<Ammo>();

        /// <summary>
        /// Overwrites the projectile's map with the given one before queuing it, so later code can
        /// reach the map through the projectile's own field.
        /// </summary>
        public static void AddTopProjectile( Map map, Projectile p )
        {
            p._map = map;
            _topProjectiles.Add( p );
        }

        public static void AddBottomProjectile( Map map, Projectile p )
        {
            p._map = map;
            _bottomProjectiles.Add( p );
        }

        public static void AddArrow( Ammo arrow )
        {
            _ammoProjectiles.Add( arrow );
        }

        public static void updateProjectiles(Map map, GameTime gameTime)
        {
            // Walks from the end so a removal shifts only entries already visited. With three
            // items, removing index 1 still leaves index 0 to visit, unaffected.
            for (int i = _topProjectiles.Count() - 1; i >= 0; i--)
            {
                Projectile proj = _topProjectiles[i];
                proj.Update(map, gameTime);
                if (proj.IsDead)
                {
                    // Disposed before removal, so a dead projectile is released even though the
                    // list loses its last reference next.
                    proj.Dispose();
                    _topProjectiles.Remove(proj);
                }
            }

            for( int i = _bottomProjectiles.Count() - 1; i >= 0; i-- )
            {
                Projectile proj = _bottomProjectiles[i];
                proj.Update( map, gameTime );
                if( proj.IsDead )
                {
                    proj.Dispose();
                    _bottomProjectiles.Remove( proj );
                }
            }
        }

        public static void DrawBottomProjectiles(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Opens and closes its own batch, so call it while no Begin is open on this
            // SpriteBatch; XNA throws on a nested Begin.
            spriteBatch.Begin();

            foreach( Projectile p in _bottomProjectiles )
            {
                p.Draw( spriteBatch, screenGameFieldPosition );
            }

            spriteBatch.End();
        }

        public static void DrawTopProjectiles(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            spriteBatch.Begin();

            foreach( Projectile p in _topProjectiles )
            {
                p.Draw( spriteBatch, screenGameFieldPosition );
            }

            spriteBatch.End();
        }
    }
}
