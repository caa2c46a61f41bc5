/*
 * Defines a muzzle flash as a ManualParticle that is placed at a position and never moves, since
 * its velocity is zero. It is drawn additively, ignores gravity and is set to fade from full to
 * zero alpha over its lifetime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Audio;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.IO;
using SpaceGame.Network;
using SpaceGame.Particles;
using SpaceGame.Items;

using Lidgren.Network;
using SpaceGame.Types;
using SpaceGame.UI;
using SpaceGame.UI.Menus;
using SpaceGame.Crafting;
using SpaceGame.Maps;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Entities.Items.Weapons.Guns;
using SpaceGame.Prefabs;
using SpaceGame.States.StartMenuStuff;

namespace SpaceGame.Particles
{
    class MuzzleFlashParticle : ManualParticle
    {
        public MuzzleFlashParticle(Vector2 position, float rotation, Vector2 scale, int lifeTime)
            : base(position, Vector2.Zero, "muzzle flash", lifeTime)
        {

            // Takes a quarter turn off the given rotation, so an input of π/2 radians is stored as
            // 0.
            this._rotation = rotation - (float)Utils.GeomUtils.DegreeToRadian(90.0);
            this._doLerpAlpha = true;
            this._startAlpha = 1;
            this._endAlpha = 0;
            this.Scale = scale;
            this.Additive = true;
            this.AffectedByGravity = false;
        }
    }
}
