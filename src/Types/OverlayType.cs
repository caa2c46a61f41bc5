/*
 * Defines a fixed set of overlay kinds as static instances, each carrying a byte value, display
 * name, drop id and OverlayStyle. Every instance registers itself by value in a static dictionary
 * as it is constructed. GetMaterialTypeByID maps a stored byte back to its instance and falls back
 * to NULL for any byte not registered.
 */
using System.Collections.Generic;

namespace SpaceGame.Types
{
    class OverlayType
    {
        /// <summary>
        /// Must stay declared above the static instances. Static initializers run in textual order,
        /// so moving it below them would leave it null when their constructors call Add.
        /// </summary>
        private static Dictionary<byte, OverlayType> _overlayTypeDict = new Dictionary<byte, OverlayType>();

        /// <summary>
        /// Value 0, no drop id, and the fallback returned for unknown ids.
        /// </summary>
        public static readonly OverlayType NULL = new OverlayType( 0, "NULL", 0, OverlayStyle.NULL );
        public static readonly OverlayType COPPER_ORE = new OverlayType( 2, "Copper Ore", 15000, OverlayStyle.ORE );
        public static readonly OverlayType IRON_ORE = new OverlayType( 3, "Iron Ore", 15001, OverlayStyle.ORE );
        public static readonly OverlayType LEAD_ORE = new OverlayType( 4, "Lead Ore", 15002, OverlayStyle.ORE );
        public static readonly OverlayType TIN_ORE = new OverlayType( 5, "Tin Ore", 15003, OverlayStyle.ORE );
        public static readonly OverlayType SILVER_ORE = new OverlayType( 6, "Silver Ore", 15004, OverlayStyle.ORE );
        public static readonly OverlayType ANTHRACITE_ORE = new OverlayType( 7, "Anthracite Ore", 15005, OverlayStyle.ORE );
        public static readonly OverlayType GOLD_ORE = new OverlayType( 8, "Gold Ore", 15006, OverlayStyle.ORE );

        private readonly string name;
        private readonly byte value;
        private readonly int dropId;
        private readonly OverlayStyle overlayStyle;

        /// <summary>
        /// Any instance reusing an existing value makes Dictionary.Add throw, so values must be
        /// unique across all instances, including ones created outside this class.
        /// </summary>
        public OverlayType( byte value, string name, int dropId, OverlayStyle overlayStyle )
        {
            this.name = name;
            this.value = value;
            this.dropId = dropId;

            this.overlayStyle = overlayStyle;

            _overlayTypeDict.Add( value, this );
        }

        /// <summary>
        /// Yields the display name passed to the constructor, for example "Iron Ore" for IRON_ORE.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Never returns null: id 3 gives IRON_ORE, while an unregistered id such as 1 gives NULL,
        /// whose getters still work.
        /// </summary>
        public static OverlayType GetMaterialTypeByID( byte id )
        {
            if( _overlayTypeDict.ContainsKey( id ) )
            {
                return _overlayTypeDict[id];
            }
            else
            {
                return OverlayType.NULL;
            }
        }

        public byte GetValue()
        {
            return value;
        }

        public int GetDropID()
        {
            return dropId;
        }

        public OverlayStyle GetOverlayStyle()
        {
            return overlayStyle;
        }
        
    }
}
