using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Audio;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.IO;
using SpaceGame.Network;
using SpaceGame.Particles;
using SpaceGame.Sprites;
using SpaceGame.Items;

using Lidgren.Network;
using DeminaRuntime;
using SpaceGame.Entities.AI;
using SpaceGame.Drawing;
using SpaceGame.Types;
using SpaceGame.UI;
using SpaceGame.Resources;
using SpaceGame.UI.Menus;
using SpaceGame.Collisions;
using SpaceGame.Crafting;
using SpaceGame.Maps;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Pathfinding;
using SpaceGame.Helpers;
using SpaceGame.Lighting;
using SpaceGame.Equipment;
using SpaceGame.Biomes;
using SpaceGame.Entities.Items.Weapons.Guns;
using SpaceGame.Resources.Cells;
using SpaceGame.Messages;
using SpaceGame.Prefabs;
using SpaceGame.Network.Handlers;
using SpaceGame.Network.Packets;
using SpaceGame.NetworkedStuff;
using SpaceGame.States.StartMenuStuff;
using SpaceGame.WorldMap;
using SpaceGame.WorldMap.Tiles;
using SpaceGame.WorldMap.Tiles.TileObjects;
using SpaceGame.Items.Weapons;
using SpaceGame.Items.Weapons.Guns;
using SpaceGame.Items.Weapons.One_Handed_Melee_Weapons;
using SpaceGame.Items.Weapons.Guns.Projectiles;
using SpaceGame.Items.Etc;
using SpaceGame.Items.Weapons.One_Handed_Melee_Weapons.Swords;
using SpaceGame.Items.Weapons.Guns.Bows;
using SpaceGame.Items.Weapons.Guns.CrossBows;
using SpaceGame.Items.Weapons.Guns.Rifles;
using SpaceGame.Items.Weapons.Guns.HandGuns;
using SpaceGame.NetworkedStuff.MapStuff;
using SpaceGame.Ships;
using SpaceGame.Items.Food;
using SpaceGame.Items.Equipment;
using SpaceGame.Machinery;
using SpaceGame.Items.Buildables;
using SpaceGame.Items.Materials;
using SpaceGame.Items.Tier1_Things;
using SpaceGame.Tutorials;
using DeminaRuntime.Medias.Data;
using DeminaRuntime.Collections;

namespace SpaceGame.Particles
{
    /// <summary>
    /// Short-lived flash spawned at a muzzle. It stays still, as velocity is zero, and ignores
    /// gravity.
    /// </summary>
    class MuzzleFlashParticle : ManualParticle
    {
        public MuzzleFlashParticle(Vector2 position, float rotation, Vector2 scale, int lifeTime)
            : base(position, Vector2.Zero, "muzzle flash", lifeTime)
        {

            // Shifts the given rotation back a quarter turn so the sprite's axis lines up with the
            // firing direction.
            this._rotation = rotation - (float)Utils.GeomUtils.DegreeToRadian(90.0);
            // Fades from fully opaque to invisible over lifeTime, and is drawn additively so it
            // brightens what lies behind it.
            this._doLerpAlpha = true;
            this._startAlpha = 1;
            this._endAlpha = 0;
            this.Scale = scale;
            this.Additive = true;
            this.AffectedByGravity = false;
        }
    }
}
