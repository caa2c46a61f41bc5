/*
 * Defines a fixed set of material kinds as static instances, each with an int id and a display
 * name, and resolves ids back to those instances. The private constructor means only the fields
 * below exist; each one registers itself in a static table as the type initializes, and unknown
 * ids resolve to NULL.
 */
using System.Collections.Generic;

namespace SpaceGame.Types
{
    public sealed class MaterialType2
    {
        readonly string name;
        readonly int value;

        private MaterialType2(int value, string name)
        {
            this.name = name;
            this.value = value;
            // Add throws on a duplicate id, so every new field needs an unused value or the whole
            // type fails to initialize.
            _materialTypeDict.Add(value, this);
        }

        public override string ToString()
        {
            return name;
        }

        public static MaterialType2 GetMaterialTypeByID(int id)
        {
            if (_materialTypeDict.ContainsKey(id)) {
                return _materialTypeDict[id];
            }

            // Unknown ids, e.g. 12 or 150, fall back to NULL (id 0) rather than returning null.
            return NULL;
        }

        /// <summary>
        /// Must stay above the instance fields: static initializers run top to bottom, so the
        /// constructors need this table to exist already.
        /// </summary>
        static Dictionary<int, MaterialType2> _materialTypeDict =
            new Dictionary<int, MaterialType2>();

        /// <summary>
        /// Ids are grouped: 0 to 11 for basic materials, the 100s for ores and the 200s for ingots.
        /// </summary>
        public static readonly MaterialType2 NULL = new MaterialType2(0, "NULL");
        public static readonly MaterialType2 WOOD = new MaterialType2(1, "WOOD");
        public static readonly MaterialType2 ROCK = new MaterialType2(2, "ROCK");

        public static readonly MaterialType2 FEATHER = new MaterialType2(3, "FEATHER");
        public static readonly MaterialType2 MEAT = new MaterialType2(4, "MEAT");
        public static readonly MaterialType2 EGG = new MaterialType2(5, "EGG");
        public static readonly MaterialType2 STICK = new MaterialType2(6, "STICK");
        public static readonly MaterialType2 BOARD = new MaterialType2(7, "BOARD");
        public static readonly MaterialType2 PLANT_FIBER = new MaterialType2(8, "PLANT_FIBER");
        public static readonly MaterialType2 BONE = new MaterialType2(9, "BONE");
        public static readonly MaterialType2 HIDE = new MaterialType2(10, "HIDE");
        public static readonly MaterialType2 WOOL = new MaterialType2(11, "WOOL");

        // Ore types
        public static readonly MaterialType2 COPPER_ORE = new MaterialType2(100, "COPPER_ORE");
        public static readonly MaterialType2 IRON_ORE = new MaterialType2(101, "IRON_ORE");
        public static readonly MaterialType2 TIN_ORE = new MaterialType2(102, "TIN_ORE");
        public static readonly MaterialType2 LEAD_ORE = new MaterialType2(103, "LEAD_ORE");
        public static readonly MaterialType2 SILVER_ORE = new MaterialType2(104, "SILVER_ORE");
        public static readonly MaterialType2 ANTHRACITE_ORE = new MaterialType2(105, "ANTHRACITE_ORE");
        public static readonly MaterialType2 GOLD_ORE = new MaterialType2(106, "GOLD_ORE");

        // Ore ingots
        public static readonly MaterialType2 COPPER_INGOT = new MaterialType2(200, "COPPER_INGOT");
        /// <summary>
        /// Ore and ingot ids line up only for copper and iron: tin ore is 102 but tin ingot is 204,
        /// and 202 is bronze, so an ingot id can't be found by adding 100 to an ore id.
        /// </summary>
        public static readonly MaterialType2 IRON_INGOT = new MaterialType2(201, "IRON_INGOT");
        public static readonly MaterialType2 BRONZE_INGOT = new MaterialType2(202, "BRONZE_INGOT");
        public static readonly MaterialType2 LEAD_INGOT = new MaterialType2(203, "LEAD_INGOT");
        public static readonly MaterialType2 TIN_INGOT = new MaterialType2(204, "TIN_INGOT");
        public static readonly MaterialType2 SILVER_INGOT = new MaterialType2(205, "SILVER_INGOT");
        public static readonly MaterialType2 GOLD_INGOT = new MaterialType2(206, "GOLD_INGOT");
        public static readonly MaterialType2 STEEL_INGOT = new MaterialType2(207, "STEEL_INGOT");

    }
}
