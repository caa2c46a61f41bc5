/*
 * Keeps the current player in a static property, so there is one player slot for the whole
 * program.
 */
using SpaceGame.Entities;
using Microsoft.Xna.Framework;

namespace SpaceGame
{
    class PlayerHandler
    {
        private static PlayerEntity _curPlayer;

        public static PlayerEntity CurPlayer
        {
            get { return PlayerHandler._curPlayer; }
            set { PlayerHandler._curPlayer = value; }
        }

        public static void PlayerEnteredChunk(PlayerEntity playerEntity) {
            
        }

        public static void PlayerEnteredTile(PlayerEntity playerEntity) {

        }
    }
}
