using System;
using System.Collections.Generic;

namespace SpaceGame.Utils
{
    /// <summary>
    /// Traces a ray through grid cells the way Xiaolin Wu's line algorithm walks a line: the start
    /// may lie anywhere inside a cell, the walk takes one cell per step along the longer axis, and
    /// the position on the other axis is carried as a fraction. Of the two cells that Wu's
    /// algorithm would shade at each step, the one the line passes closer to is kept.
    /// </summary>
    class WuLine
    {
        /// <summary>
        /// Cells from the cell holding (startX, startY) to the cell (endX, endY), both included, in
        /// order from the start. Cell (i, j) covers i to i + 1 and j to j + 1, so the start point
        /// (2.5, 3.2) lies in cell (2, 3); the line ends at the centre of the end cell.
        /// </summary>
        public static List<IntPoint> FindLine(double startX, double startY, int endX, int endY)
        {
            List<IntPoint> cells = new List<IntPoint>();

            // Shifted by half a cell, every cell centre lies on whole numbers, so the nearest
            // cell to a position is found by rounding.
            double fromX = startX - 0.5;
            double fromY = startY - 0.5;
            double dx = endX - fromX;
            double dy = endY - fromY;

            bool steep = Math.Abs(dy) > Math.Abs(dx);
            double fromMajor = steep ? fromY : fromX;
            double fromMinor = steep ? fromX : fromY;
            double deltaMajor = steep ? dy : dx;
            double deltaMinor = steep ? dx : dy;
            int endMajor = steep ? endY : endX;

            int startMajor = (int)Math.Floor(fromMajor + 0.5);
            int step = endMajor >= startMajor ? 1 : -1;
            double gradient = deltaMajor == 0 ? 0 : deltaMinor / deltaMajor;

            // The minor position where the line crosses the first cell's centre line.
            double intery = fromMinor + gradient * (startMajor - fromMajor);

            for (int major = startMajor; ; major += step)
            {
                int minor = (int)Math.Floor(intery + 0.5);
                cells.Add(steep ? new IntPoint(minor, major) : new IntPoint(major, minor));

                if (major == endMajor)
                {
                    break;
                }
                intery += gradient * step;
            }

            return cells;
        }
    }
}
