/*
 * Gives each inventory item kind a fixed integer code. Codes are grouped into blocks that start at
 * explicit values, such as 1000 for armor and 2000 for materials, and a member without an
 * initializer takes the previous value plus one. Codes run from NULL at 0 to PAINTING at 25000,
 * with gaps inside and between blocks.
 */
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.Furniture;

namespace SpaceGame.Items
{
    /// <summary>
    /// The enum is backed by int. C# accepts two members with the same value, so a block that grows
    /// past the next block's explicit start would alias codes without any error.
    /// </summary>
    enum InventoryItemType
    {
        /// <summary>
        /// No other member is 0, so a default value names no item.
        /// </summary>
        NULL = 0,

        //TOOLS - 500################################################################
        SELECT_UTILITY_TOOL = 500,       //Block selection tool

        //ARMOR - 1000-1116
        PATCHWORK_HELMET = 1000,
        /// <summary>
        /// PATCHWORK has no boots or gloves and starts with HELMET, so its offsets 0 to 3 do not
        /// match the sets below.
        /// </summary>
        PATCHWORK_LEGS,
        PATCHWORK_TORSO,
        PATCHWORK_ARMS,
        /// <summary>
        /// From COPPER on, each set starts ten above the previous one and orders BOOTS, GLOVES,
        /// HELMET, LEGS, TORSO, ARMS at offsets 0 to 5; for example, IRON_HELMET is 1030 + 2 =
        /// 1032.
        /// </summary>
        COPPER_BOOTS = 1010,
        COPPER_GLOVES,
        COPPER_HELMET,
        COPPER_LEGS,
        COPPER_TORSO,
        COPPER_ARMS,
        BRONZE_BOOTS = 1020,
        BRONZE_GLOVES,
        BRONZE_HELMET,
        BRONZE_LEGS,
        BRONZE_TORSO,
        BRONZE_ARMS,
        IRON_BOOTS = 1030,
        IRON_GLOVES,
        IRON_HELMET,
        IRON_LEGS,
        IRON_TORSO,
        IRON_ARMS,
        TIN_BOOTS = 1040,
        TIN_GLOVES,
        TIN_HELMET,
        TIN_LEGS,
        TIN_TORSO,
        TIN_ARMS,
        LEATHER_BOOTS = 1050,
        LEATHER_GLOVES,
        LEATHER_HELMET,
        LEATHER_LEGS,
        LEATHER_TORSO,
        LEATHER_ARMS,
        GEM_BOOTS = 1060,
        GEM_GLOVES,
        GEM_HELMET,
        GEM_LEGS,
        GEM_TORSO,
        GEM_ARMS,
        PLATED_HIDE_BOOTS = 1070,
        PLATED_HIDE_GLOVES,
        PLATED_HIDE_HELMET,
        PLATED_HIDE_LEGS,
        PLATED_HIDE_TORSO,
        PLATED_HIDE_ARMS,
        VINTAGE_MINING_SUIT_BOOTS = 1080,
        VINTAGE_MINING_SUIT_GLOVES,
        VINTAGE_MINING_SUIT_HELMET,
        VINTAGE_MINING_SUIT_LEGS,
        VINTAGE_MINING_SUIT_TORSO,
        VINTAGE_MINING_SUIT_ARMS,
        /// <summary>
        /// The mining suits add BACKPACK at offset 6, here 1086.
        /// </summary>
        VINTAGE_MINING_SUIT_BACKPACK,
        PLATINUM_BOOTS = 1090,
        PLATINUM_GLOVES,
        PLATINUM_HELMET,
        PLATINUM_LEGS,
        PLATINUM_TORSO,
        PLATINUM_ARMS,
        STEEL_BOOTS = 1100,
        STEEL_GLOVES,
        STEEL_HELMET,
        STEEL_LEGS,
        STEEL_TORSO,
        STEEL_ARMS,
        HEPHAESTUS_MINING_SUIT_BOOTS = 1110,
        HEPHAESTUS_MINING_SUIT_GLOVES,
        HEPHAESTUS_MINING_SUIT_HELMET,
        HEPHAESTUS_MINING_SUIT_LEGS,
        HEPHAESTUS_MINING_SUIT_TORSO,
        HEPHAESTUS_MINING_SUIT_ARMS,
        HEPHAESTUS_MINING_SUIT_BACKPACK,

        //APPAREL - 1500-1529
        HEPH_WORK_SHIRT = 1500,
        /// <summary>
        /// Apparel kinds are interleaved, with shirts, pants, hats and shoes mixed, so a piece's
        /// kind cannot be read from its code.
        /// </summary>
        HEPH_WORK_PANTS,
        BLAZE_SANDALS,
        HAT_WIDE_BRIM,
        SHIRT_RED,
        PANTS_DENIM,
        PANTS_CARGO,
        SHIRT_BROWN_LONG_SLEEVE,
        SHIRT_MAROON,
        SHIRT_WHITE,
        PANTS_JORTS,
        PANTS_SPACEFLEX,
        BELT_LEATHER,
        HAT_SAFARI,
        HAT_BANDANA,
        HAT_CADET,
        HAT_CAP,
        HAT_CONVICT,
        HAT_HEADBAND,
        HAT_WINTER,
        SHOES_SLIPPERS,
        SHOES_SUEDE,
        SHOES_SNEAKERS,
        SHOES_SPACEFLEX,
        SHOES_HEPH_WORK,
        SHIRT_COSBY_SWEATER,
        SHIRT_ORANGE_JUMPSUIT,
        SHIRT_SPACEFLEX,
        PANTS_ORANGE_JUMPSUIT,
        SHIRT_BROWN_LEATHER_JACKET,

        //MATERIALS - 2000################################################################
        BROWN_EGG = 2000,
        FEATHER,
        MEAT,
        STICK,
        LOG,
        WOOD_BOARD = 2006,
        PLANT_FIBER,
        BONE,

        /// <summary>
        /// Each cooked code is its raw code plus one, as with RAW_RED_MEAT 2009 and COOKED_RED_MEAT
        /// 2010.
        /// </summary>
        RAW_RED_MEAT,
        COOKED_RED_MEAT,
        RAW_BACON,
        COOKED_BACON,
        RAW_POULTRY,
        COOKED_POULTRY,

        WOOL,
        HIDE,
        SAP,
        BLACK_POWDER,
        SALTPETER,
        TWINE,
        
        BROWN_ROCK,
        GREY_ROCK,
        ROUND_ROCK,

        SPRINGTAIL_NECTAR,
        ANT_BULB,

        SILK_BOLT,
        COTTON_BOLT,
        BUCKLE_IRON,
        BUCKLE_COPPER,
        LEATHER_STRAP,
        SILK,
        /// <summary>
        /// This is set to 2035 after SILK at 2031, so 2032 to 2034 are unused; materials can grow
        /// to 2099 before they meet COPPER_INGOT.
        /// </summary>
        WOOL_BOLT = 2035,

        //INGOTS - 2100################################################################
        COPPER_INGOT = 2100,
        IRON_INGOT,
        BRONZE_INGOT,
        LEAD_INGOT,
        TIN_INGOT,
        SILVER_INGOT,
        GOLD_INGOT,
        STEEL_INGOT,

        //CONTAINERS - 3000################################################################
        BAG = 3000,
        CHEST,
        SATCHEL,

        /// <summary>
        /// This is pinned at 3003, so a member inserted just above it would also get 3003.
        /// </summary>
        TECH_CRATE_LARGE = 3003,
        TECH_CRATE_SMALL,
        TECH_SMALL_FOOTLOCKER,
        TECH_POUCH,

        //SPECIAL - 4000################################################################
        WRIST_LASER = 4000,
        BLOCK_ITEM,
        WRIST_LASER_GRAB,
        MAGNETIC_INDUCTOR,
        AI_ACTIVATOR,
        JETPACK,
        BOOMBOX,
        WRIST_LIGHT,

        //MINING TOOLS - 5100################################################################
        COPPER_PICK = 5100,
        IRON_PICK,
        BRONZE_PICK,
        SILVER_PICK,
        GOLD_PICK,
        GEM_PICK,
        STEEL_PICK,

        //MELEE WEAPONS - 5200################################################################
        BASALT_AXE = 5200,

        IRON_AXE,
        WOODEN_SWORD = 5300,
        IRON_SWORD,
        /// <summary>
        /// This is pinned at 5321, so 5302 to 5320 are unused after IRON_SWORD.
        /// </summary>
        IRON_GREATSWORD = 5321,
        STONE_SPEAR = 5400,
        IRON_SPEAR,
        WOODEN_CLUB = 5500,

        //GUNS - 6000################################################################
        FLARE_GUN = 6000,
        /// <summary>
        /// Because WRIST_LASER is 4000, GunType's FLARE_GUN, PULSE_RIFLE and WRIST_LASER (0 to 2)
        /// match these codes by no single offset.
        /// </summary>
        PULSE_RIFLE,
        PISTOL_9MM = 6100,
        LASER_PISTOL,
        PISTOL_THERMITE,
        PUMP_SHOTGUN,
        BLUNDERBUSS,
        ARNIES_GUN,
        LUPARA_SHOTGUN,

        //TECH GUNS - 6500################################################################
        ENERGY_SHOTGUN = 6500,
        ENERGY_GLOVE = 6900,
        ENERGY_GLOVE_CHARGE,
        ENTROPY_BLADE,
        TESLA_GUN,
        ENERGY_CHARGE_CANNON,

        //SHELLS - 7000################################################################
        FLARE_GUN_SHELL = 7000,
        EAT_IT_FLARE_SHELL,
        AMMO_9MM,
        AMMO_SHOTGUNSHELL,

        //BOWS - 8000################################################################
        WOODEN_BOW = 8000,
        IRON_CROSSBOW = 8100,

        //ARROWS - 9000################################################################
        WOODEN_ARROW = 9000,
        STONE_ARROW,
        STEEL_ARROW,

        /// <summary>
        /// IRON_CROSSBOW 8100 and WOODEN_BOLT 9100 differ by 1000, as WOODEN_BOW and WOODEN_ARROW
        /// do.
        /// </summary>
        WOODEN_BOLT = 9100,

        //FURNITURE - 10000################################################################
        TECH_TABLE = 10000,
        TECH_ARMOIRE,
        TECH_BAR,
        TECH_CABINET,
        TECH_DESK,
        TECH_DRESSER,
        TECH_KEG,
        TECH_LOCKER,
        TECH_MED_CABINET,
        TECH_SHELF,
        TECH_LAB_CABINET,
        TECH_TERMINAL,
        TECH_TABLE_SMALL,
        TECH_TABLE_LARGE,
        TECH_COMPUTER,
        TECH_WALL_DISPLAY_SMALL,
        PIONEER_MAP,

        TECH_COMM_PANEL,
        TECH_BED,

        TECH_TOILET,
        TECH_SHOWER,
        TECH_SINK,
        TECH_ARMOR_LOCKER,
        /// <summary>
        /// This is set to 10024 and skips 10023, because TECH_ARMOR_LOCKER above it is 10022.
        /// </summary>
        TECH_WALL_DISPLAY_FRAME = 10024,

        /// <summary>
        /// ALIEN_PEDESTAL is pinned at 10050, so members added after TECH_WALL_DISPLAY_FRAME can
        /// take codes up to 10049 before they meet it.
        /// </summary>
        ALIEN_PEDESTAL = 10050,

        WORK_TABLE = 10051,

        CHAIR_WOOD = 10100,
        TECH_CHAIR,

        //POTIONS - 12000################################################################
        BLAST_POTION = 12000,
        SPIKE_POTION,
        CRYSTAL_POTION,

        //CRAFTING - 13000################################################################
        TORCH = 13000,
        /// <summary>
        /// This is set to 13002, so 13001 has no member.
        /// </summary>
        LED_LAMP = 13002,
        TECH_PLATFORM,
        FLUORESCENT_LIGHT,

        //WEARABLE - 14000################################################################
        BACKPACK =14000,

        //ORE NODES - 15000################################################################
        COPPER_ORE = 15000,
        /// <summary>
        /// Ores list metals in a different order than ingots, so no fixed offset links them: copper
        /// and iron ore sit 12900 above their ingots, but LEAD_ORE 15002 sits 12899 above
        /// LEAD_INGOT 2103.
        /// </summary>
        IRON_ORE,
        LEAD_ORE,
        TIN_ORE,
        SILVER_ORE,
        ANTHRACITE_ORE,
        GOLD_ORE,

        //GEMS - 15500################################################################
        GEM_RUBY_RAW = 15500,
        /// <summary>
        /// Each gem has raw, rough and refined codes, so code = 15500 + 3 * gem + stage; for
        /// example, GEM_SAPPHIRE_REFINED is 15500 + 3 * 1 + 2 = 15505.
        /// </summary>
        GEM_RUBY_ROUGH,
        GEM_RUBY_REFINED,
        GEM_SAPPHIRE_RAW,
        GEM_SAPPHIRE_ROUGH,
        GEM_SAPPHIRE_REFINED,
        GEM_TOPAZ_RAW,
        GEM_TOPAZ_ROUGH,
        GEM_TOPAZ_REFINED,

        //PET FUN - 16000################################################################
        TURRET_STEEL = 16000,
        CHICKEN_FEED,
        FLASHLIGHT,
        GLOWSTICK,
        RPGlove,
        DRONE_SPIDER_STEEL,
        
        HACKED_TURRET_STEEL,

        //FRUIT_TREES - 17000################################################################
        FRUIT_JUICY = 17000,
        FRUIT_PEBBLY,
        FRUIT_DELICIOUS,
        FRUIT_BLOSSOM,
        FRUIT_BLOO,
        FRUIT_ORANGE,
        FRUIT_SWEETY,
        FRUIT_GROUND,
        FRUIT_BANA,

        /// <summary>
        /// Seeds follow their own order, so no offset maps fruit to seed: FRUIT_JUICY is 17000 but
        /// SEED_JUICY is 17101, and FRUIT_BLOO is 17004 but SEED_BLOO is 17102.
        /// </summary>
        SEED_ACORN = 17100,
        SEED_JUICY,
        SEED_BLOO,
        SEED_BANA,

        SEEDLING = 17150,

        //FUNGI - 17200################################################################
        FUNGI_GREY_MUSHROOM = 17200,
        FUNGI_SHORT_MUSHROOM,
        FUNGI_TALL_MUSHROOM,
        FUNGI_WIDE_MUSHROOM,
        FUNGI_SPOREPOD,
        FUNGI_TRUFFLE,

        /// <summary>
        /// This is listed after the fungi, but its value 18001 lies outside both the 17200 block
        /// and the OTHER block at 19000.
        /// </summary>
        BARREL_BOMB_MEDIUM = 18001,

        //OTHER - 19000################################################################
        BLUEPRINT = 19000,
        SCHEMATIC,
        DATAPAD,
        ACCESS_CARD,
        ARTIFACT,

        LENS_STANDARD,

        //TOOLS - 20000################################################################
        TOOL_HAMMER = 20000,
        /// <summary>
        /// Hand tools use this 20000 block, while SELECT_UTILITY_TOOL sits apart at 500.
        /// </summary>
        TOOL_SAW,
        TOOL_SCREWDRIVER,
        TOOL_HOE,
        TOOL_SCISSORS,
        TOOL_SHOVEL,
        TOOL_SLOTTING,
        TOOL_MORTAR_PESTLE,
        TOOL_BUNSON_BURNER,

        //FOOD - 21000################################################################
        FOOD_RATION = 21000,
        FOOD_MRE,
        FOOD_CANNED_BEANS,

        //RESOURCE DEPOSITS - 22000################################################################
        DEPOSIT_BASALT_LOW = 22000,
        DEPOSIT_BASALT_MID,
        DEPOSIT_BASALT_FULL,

        //OTHER CONSUMABLES - 23000################################################################
        BAR_OF_SOAP = 23001,
        /// <summary>
        /// BAR_OF_SOAP starts at 23001, not 23000, so ALIEN_CORPSE is 23007.
        /// </summary>
        SHAMPOO,
        DOG_TREAT,
        CANNISTER_O2,
        SMALL_BATTERY,
        BANDAGE,
        ALIEN_CORPSE,

        //ALIEN SCRAP - 24000################################################################
        SCRAP_ALIEN_SHIP_0 = 24000,
        /// <summary>
        /// Each SCRAP_ALIEN_SHIP_n equals 24000 + n.
        /// </summary>
        SCRAP_ALIEN_SHIP_1,
        SCRAP_ALIEN_SHIP_2,
        SCRAP_ALIEN_SHIP_3,
        SCRAP_ALIEN_SHIP_4,
        SCRAP_ALIEN_SHIP_5,
        SCRAP_ALIEN_SHIP_6,

        /// <summary>
        /// This is the highest code; a member added after it without an initializer would get
        /// 25001.
        /// </summary>
        PAINTING = 25000
    }
}
