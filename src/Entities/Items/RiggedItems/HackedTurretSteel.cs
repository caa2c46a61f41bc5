/*
 * A steel turret that targets only players. The constructor swaps in the hacked sprite, gun cover
 * and top animation, and recomputes the corners for the new bounds. FindTarget picks the nearest
 * living player within 500 of the turret centre who is in line of sight from the barrel. Fire
 * spawns a 9mm round along the turret's aim that harms players but not mobs.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Utils;
using System;

namespace SpaceGame.Entities.Items.RiggedItems
{
    //This is for enhanced style - a single turret that will shoot at humans.
    class HackedTurretSteel : TurretSteel
    {
        public HackedTurretSteel()
        {
            _spriteBounds = ContentHandler.GetItemTextureBounds("turret_steel_hacked");

            // Called after the bounds are replaced, so the corners match the hacked sprite.
            findCorners();

            Name = "Hacked Steel Turret";
            Description = "This turret has been modified to fire at humans, while ignoring anything else. It has also been modified to feel pain if it accidentally harms a chicken.";
            NewInventoryItemType = InventoryItemType.HACKED_TURRET_STEEL;
            _topAnimationPlayer.StartAnimation("hacked");
            _gunCoverTextureBounds = ContentHandler.getTextureBounds("steel_turret_guncover_hacked", TurretSteel._compiledTextureDictPath);
        }

        /// <param name="bulletSpawnLocation">Global spawn location.</param>
        protected override void Fire(Vector2 bulletSpawnLocation, Map map)
        {
            Projectile temp = new Round_9mm(bulletSpawnLocation.X, bulletSpawnLocation.Y, 5, 5, _topRotation + (float)Math.PI / 2f, this); //Add 90 degrees (in radians) because the graphics are facing straight up.
            // The round's chunk comes from the turret centre, not from the spawn point.
            temp.CurChunk = map.GetChunkAtPoint(CurGlobalCenter);
            temp.HarmsPlayers = true;
            temp.HarmsMobs = false;
            EntityHandler.AddTopProjectile(map, temp);
        }

        protected override LivingEntity FindTarget(Map map, Vector2 globalBarrelLocation)
        {
            LivingEntity target = null;
            float shortestMagnitude = 0;

            // Range is measured from the turret centre, but ranking uses distance from the barrel.
            // Line of sight is tested only when a player would beat the current best, so the
            // result is the closest visible player. Ties keep the earlier player, and null means
            // none qualified.
            foreach (PlayerEntity player in map.Players)
            {
                if (player.Health <= 0) continue; //No point in shooting a dead body!
                if (GeomUtils.isWithin(CurGlobalCenter.X,
                CurGlobalCenter.Y,
                player.CurGlobalCenter.X,
                player.CurGlobalCenter.Y, 500))
                {
                    float mag = GeomUtils.distance(player.CurGlobalCenter.X, player.CurGlobalCenter.Y, globalBarrelLocation.X, globalBarrelLocation.Y);
                    if (target == null || mag < shortestMagnitude)
                    {
                        if (map.IsLineOfSight(globalBarrelLocation, player.CurGlobalCenter))
                        {
                            target = player;
                            shortestMagnitude = mag;
                        }
                    }
                }
            }
            return target;
        }
    }
}
