/*
 * Holds one armor set as seven strings, one per equipment slot from helmet to back, each with a
 * public getter and setter and no checks.
 */
using System;

namespace SpaceGame.Entities.Items.Armor
{
    /// <summary>
    /// Every slot starts as null after the empty constructor, so readers must allow for slots that
    /// were never set.
    /// </summary>
    class ArmorSetData
    {
        private String _helmetString;
        private String _torsoString;
        private String _legsString;
        private String _bootsString;
        private String _glovesString;
        private String _armsString;
        private String _backString;

        public ArmorSetData() { }

        public String HelmetString { get { return _helmetString; } set { _helmetString = value; } }
        public String TorsoString { get { return _torsoString; } set { _torsoString = value; } }
        public String LegsString { get { return _legsString; } set { _legsString = value; } }
        public String BootsString { get { return _bootsString; } set { _bootsString = value; } }
        public String GlovesString { get { return _glovesString; } set { _glovesString = value; } }
        public String ArmsString { get { return _armsString; } set { _armsString = value; } }
        public String BackString { get { return _backString; } set { _backString = value; } }
    }
}
