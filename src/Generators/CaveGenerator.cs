/*
 * Carves a cave into a rectangle of the map with a cellular automaton. The grid starts as all
 * stone, and each interior cell becomes stone with probability CHANCE_INITIAL_DIRT or air
 * otherwise. NUM_PASSES smoothing passes then make a cell stone when at least 5 of the 9 cells in
 * its 3x3 block are non-air. The border is kept stone throughout, and the result is written tile
 * by tile starting at startPoint.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame.Generators
{
    class CaveGenerator
    {
        static int NUM_PASSES = 5;
        
        static double CHANCE_INITIAL_DIRT = .45;

        private const byte STONE_TILE = 2;
        private const byte AIR_TILE = 0;

        public static void GenerateCave(Map map, IntPoint startPoint, IntPoint endPoint)
        {
            // Both corners are inclusive: start X 10 and end X 19 give a width of 10.
            Int32 width = endPoint.X - startPoint.X + 1;
            Int32 height = endPoint.Y - startPoint.Y + 1;

            byte[,] curTile = new byte[height, width];

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    curTile[y, x] = STONE_TILE;
                }
            }

            // The loops skip the outer ring, so the border stays stone and the cave stays closed;
            // a width or height under 3 leaves no interior and the area remains solid.
            for (int y = 1; y < height - 1; ++y)
            {
                for (int x = 1; x < width - 1; ++x)
                {
                    if (MathUtils.random.NextDouble() < CHANCE_INITIAL_DIRT)
                        curTile[y, x] = STONE_TILE;

                    else
                        curTile[y, x] = AIR_TILE;
                }
            }

            for (int i = 0; i < NUM_PASSES; ++i)
            {
                // Each pass reads the previous grid and returns a new one, so every cell is judged
                // on neighbours from the same generation.
                curTile = DoPass(curTile, width, height);
            }

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    map.SetTileByID(startPoint.X + x, startPoint.Y + y, curTile[y, x], false, 0, true);
                }
            }           
        }

        /// <summary>
        /// Builds the next generation from array1 without changing it. As in GenerateCave, the
        /// border of the new grid is always stone.
        /// </summary>
        static byte[,] DoPass(byte[,] array1, int width, int height)//Width and height of section
        {
            byte[,] array2 = new byte[height, width];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    array2[y, x] = STONE_TILE;
                }
            }

            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    //check neighbors
                    int curCount = 0;

                    for (int x1 = x - 1; x1 <= x + 1; ++x1)
                    {
                        for (int y1 = y - 1; y1 <= y + 1; ++y1)
                        {
                            // The block includes the cell itself, so up to 9 are counted; indices
                            // stay in range because x and y skip the border.
                            if (array1[y1, x1] != AIR_TILE)
                                ++curCount;
                        }
                    }

                    // Example: an air cell with 5 stone neighbours becomes stone, while a stone
                    // cell with only 3 stone neighbours (4 counting itself) becomes air.
                    if (curCount >= 5)
                        array2[y, x] = STONE_TILE;

                    else
                        array2[y, x] = AIR_TILE;
                }//end x
            }//end y

            return array2; //Array 2 contains new setup
        }//end DoPass
    }
}
