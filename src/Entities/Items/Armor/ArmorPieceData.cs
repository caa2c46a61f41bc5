using System;

namespace SpaceGame.Entities.Items.Armor
{
    /// <summary>
    /// Config data for one armour piece, looked up by the piece's name: the set it belongs to, its
    /// defense and its description.
    /// </summary>
    class ArmorPieceData
    {
        private String _setString;
        private float _defense;
        private String _description;

        public ArmorPieceData() { }

        public String SetString { get { return _setString; } set { _setString = value; } }
        public float Defense { get { return _defense; } set { _defense = value; } }
        public String Description { get { return _description; } set { _description = value; } }
    }
}
