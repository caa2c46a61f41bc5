/*
 * Pairs a player's name with an integer id; both fields stay publicly writable.
 */
namespace SpaceGame.IO
{
    class PlayerData
    {
        public PlayerData(string playerName, int playerId)
        {
            _playerName = playerName;
            _playerId = playerId;
        }
        public string _playerName;
        public int _playerId;
    }
}
