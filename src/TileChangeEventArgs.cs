/*
 * Event data for a tile change: tile coordinates, the new tile value and a fluid amount, all fixed
 * at construction.
 */
using System;

namespace SpaceGame
{
    public class TileChangeEventArgs : EventArgs
    {
        public readonly int x, y, tileValue;
        public readonly float fluidContent;

        public TileChangeEventArgs(int x, int y, int tileValue, float fluidContent)
        {
            this.x = x;
            this.y = y;
            this.tileValue = tileValue;
            this.fluidContent = fluidContent;
        }

        /// <summary>
        /// The three-argument form sets the fluid content to 0.
        /// </summary>
        public TileChangeEventArgs(int x, int y, int tileValue) {
            this.x = x;
            this.y = y;
            this.tileValue = tileValue;
            this.fluidContent = 0f;
        }
    }
}
