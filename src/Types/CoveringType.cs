/*
 * Each covering built registers itself in a static table keyed by its byte value, so a covering
 * can be looked up by that byte, and unknown bytes resolve to NULL. The constructor is public, so
 * any new instance joins the same table.
 */
using System.Collections.Generic;

namespace SpaceGame.Types
{
    class CoveringType
    {
        readonly string name;
        readonly byte value;
        readonly int dropId;
        readonly CoveringStyle coveringStyle;

        public CoveringType(byte value, string name, int dropId, CoveringStyle coveringStyle)
        {
            this.name = name;
            this.value = value;
            this.dropId = dropId;
            this.coveringStyle = coveringStyle;
            // Dictionary.Add throws on a byte already taken, so no two coverings can share a
            // value; during static setup that surfaces as a type initialization failure.
            _coveringTypeDict.Add(value, this);
        }

        public override string ToString()
        {
            return name;
        }

        public static CoveringType GetMaterialTypeByID(byte id)
        {
            if (_coveringTypeDict.ContainsKey(id)) {
                return _coveringTypeDict[id];
            }

            return NULL;
        }

        public byte GetValue() { return value; }
        public int GetDropID() { return dropId; }
        public CoveringStyle GetCoveringStyle() { return coveringStyle; }

        /// <summary>
        /// Declared above NULL, GRASS and DIRT_PLANTED because static fields initialize in text
        /// order; moved below them, their constructors would add to a null table.
        /// </summary>
        static Dictionary<byte, CoveringType> _coveringTypeDict =
            new Dictionary<byte, CoveringType>();

        public static readonly CoveringType NULL = new CoveringType(0, "NULL", 0, CoveringStyle.NULL);

        public static readonly CoveringType GRASS = new CoveringType(1, "Grass", 0, CoveringStyle.GRASS);

        public static readonly CoveringType DIRT_PLANTED = new CoveringType(2, "DirtPlanted", 0, CoveringStyle.DIRT_PLANTED);
    }
}
