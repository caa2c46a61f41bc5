using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SpaceGame.Utils
{
    /// <summary>
    /// Angle, distance, rotation and line helpers in screen space, where Y grows downward. An
    /// angle of 0 points right (+X) and angles grow clockwise on screen, the same way SpriteBatch
    /// rotates sprites: 90 degrees points down (+Y).
    /// </summary>
    class GeomUtils
    {
        /// <summary>
        /// GeomUtils holds no state, so there is nothing to prepare; the call keeps the helpers'
        /// start-up in line with MathUtils.
        /// </summary>
        public static void Initialize()
        {
        }

        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Unit vector for an angle in degrees. For example, 0 gives (1, 0) and -90 gives (0, -1),
        /// which points up on screen.
        /// </summary>
        public static Vector2 angleDegToVector(double angleDeg)
        {
            return angleRadToVector(DegreeToRadian(angleDeg));
        }

        public static Vector2 angleRadToVector(double angleRad)
        {
            return new Vector2((float)Math.Cos(angleRad), (float)Math.Sin(angleRad));
        }

        /// <summary>
        /// Angle in radians of the direction from (x1, y1) toward (x2, y2), in the range -PI to PI.
        /// angleRadToVector of the result points from the first point to the second.
        /// </summary>
        public static float getAimAngleRad(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Atan2(y2 - y1, x2 - x1);
        }

        public static float getAimAngleDeg(float x1, float y1, float x2, float y2)
        {
            return (float)RadianToDegree(getAimAngleRad(x1, y1, x2, y2));
        }

        /// <summary>
        /// The angle of a direction vector in radians; the inverse of angleRadToVector.
        /// </summary>
        public static double DirectionVector2AngleRad(Vector2 direction)
        {
            return Math.Atan2(direction.Y, direction.X);
        }

        public static float DirectionToRotRad(Vector2 direction)
        {
            return (float)DirectionVector2AngleRad(direction);
        }

        /// <summary>
        /// Signed difference a - b wrapped into (-180, 180], so the shorter way round is taken: 350
        /// and 10 give -20. A negative result means b lies clockwise of a. Radian values whose gap
        /// stays under 180 come back as the plain difference.
        /// </summary>
        public static float diffAngleDeg(float a, float b)
        {
            float diff = (a - b) % 360f;
            if (diff > 180f)
            {
                diff -= 360f;
            }
            else if (diff <= -180f)
            {
                diff += 360f;
            }
            return diff;
        }

        public static float distance(float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// True when the two points are at most range apart; a point exactly at range counts.
        /// </summary>
        public static bool isWithin(float x1, float y1, float x2, float y2, float range)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            return dx * dx + dy * dy <= range * range;
        }

        /// <summary>
        /// Left and top edges are inside, right and bottom edges are not, as with
        /// Rectangle.Contains.
        /// </summary>
        public static bool IsWithinBounds(float x, float y, Rectangle bounds)
        {
            return x >= bounds.Left && x < bounds.Right && y >= bounds.Top && y < bounds.Bottom;
        }

        /// <summary>
        /// Rotates point around center by rotation radians, clockwise on screen for a positive
        /// rotation, matching a sprite drawn with the same rotation.
        /// </summary>
        public static Vector2 rotatePoint(Vector2 point, Vector2 center, float rotation)
        {
            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            float dx = point.X - center.X;
            float dy = point.Y - center.Y;
            return new Vector2(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
        }

        /// <summary>
        /// The vector turned a quarter turn clockwise on screen, with the same length.
        /// </summary>
        public static Vector2 Perpendicular(Vector2 vector)
        {
            return new Vector2(-vector.Y, vector.X);
        }

        /// <summary>
        /// Every grid point on the line from (x0, y0) to (x1, y1), both ends included, in order from
        /// the start. Each step moves one cell along the longer axis, so consecutive points touch
        /// by an edge or a corner.
        /// </summary>
        public static List<IntPoint> bresenham2d(int x0, int y0, int x1, int y1)
        {
            List<IntPoint> points = new List<IntPoint>();

            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int stepX = x0 < x1 ? 1 : -1;
            int stepY = y0 < y1 ? 1 : -1;
            int error = dx + dy;

            int x = x0;
            int y = y0;
            while (true)
            {
                points.Add(new IntPoint(x, y));
                if (x == x1 && y == y1)
                {
                    break;
                }

                int doubledError = 2 * error;
                if (doubledError >= dy)
                {
                    error += dy;
                    x += stepX;
                }
                if (doubledError <= dx)
                {
                    error += dx;
                    y += stepY;
                }
            }

            return points;
        }
    }
}
