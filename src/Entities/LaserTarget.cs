/*
 * Pairs a laser type with a position in global coordinates. The constructor sets both public
 * fields, and they can be changed afterwards.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Types;

namespace SpaceGame.Entities
{
    class LaserTarget
    {
        public LaserType _laserType;
        public Vector2 _globalPos;

        public LaserTarget(LaserType laserType, Vector2 globalPos)
        {
            this._laserType = laserType;
            this._globalPos = globalPos;
        }
    }
}
