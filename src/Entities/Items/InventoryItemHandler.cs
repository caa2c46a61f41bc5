/*
 * Builds a new item object from an InventoryItemType value, and rebuilds items from a Lidgren
 * network message or a SQLite row. Both rebuild paths first read the type number and pass it
 * through GetNewItemByItemTypeID to the switch in GetNewItemByItemType. They then overwrite the
 * fresh item's shared fields, and the extra fields of each kind the item matches with an is-test.
 * The network writer and reader carry no field names, so they must visit fields in the same order;
 * containers recurse, writing a count and then each held item. The database reader looks columns
 * up by name through ReadValue, so a missing column or a NULL falls back to a default.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using Lidgren.Network;
using SpaceGame.Items;
using SignsOfLife.Entities.Items.Bushes;
using SignsOfLife.Entities.Items.HeldItems.Misc.Seeds;
using SignsOfLife.Entities.Items.Materials.Minerals.Gems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.Entities.Items.Armor.TinArmor;
using SpaceGame.Entities.Items.Blueprints;
using SpaceGame.Entities.Items.Consumables;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Deposits;
using SpaceGame.Entities.Items.Explosives;
using SpaceGame.Entities.Items.Furniture;
using SpaceGame.Entities.Items.Furniture.Tech;
using SpaceGame.Entities.Items.HeldItems.BuildUtilityTools;
using SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons;
using SpaceGame.Entities.Items.HeldItems.SweetItems;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Materials.MetalIngots;
using SpaceGame.Entities.Items.Materials.Misc.Scrap;
using SpaceGame.Entities.Items.Placeables;
using SpaceGame.Entities.Items.RiggedItems;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Entities.Items.Weapons.Bows;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.Items.Weapons.Melee.Picks;
using SpaceGame.Entities.Items.Weapons.Melee.Swords;

namespace SpaceGame.Entities.Items
{
    /// <summary>
    /// Makes a fresh item for each InventoryItemType that has a class, and rebuilds items from
    /// their network and database forms. Types without a class give null.
    /// </summary>
    static class InventoryItemHandler
    {
        /// <summary>
        /// Each call runs the constructor again, so the caller gets an object with that class's
        /// defaults and owns it. A value with no case matches nothing and leaves item null. That
        /// includes InventoryItemType.NULL and any integer cast from outside the enum's members.
        /// </summary>
        public static InventoryItem GetNewItemByItemType(InventoryItemType itemType)
        {
            // The switch has no default branch, so the local needs a starting value for C#
            // definite assignment; that value is what an unmatched type returns.
            InventoryItem item = null;
            // Each case maps one enum member to one constructor. Several class names differ from
            // their member, for example HEPH_WORK_SHIRT to ShirtHephaestusWork, TECH_ARMOR_LOCKER
            // to ArmorLocker and SMALL_BATTERY to Battery. Search by the enum member when looking
            // for a type.
            switch (itemType)
            {
                case InventoryItemType.SELECT_UTILITY_TOOL:
                    item = new SelectUtilityTool();
                    break;
                // Armor sets have different pieces. Patchwork has helmet, legs, torso and arms,
                // with no gloves or boots. Only the pieces with a case can be built here.
                case InventoryItemType.PATCHWORK_HELMET:
                    item = new PatchworkHelmet();
                    break;
                case InventoryItemType.PATCHWORK_LEGS:
                    item = new PatchworkLegs();
                    break;
                case InventoryItemType.PATCHWORK_TORSO:
                    item = new PatchworkTorso();
                    break;
                case InventoryItemType.PATCHWORK_ARMS:
                    item = new PatchworkArms();
                    break;
                // Copper has gloves, legs, torso and arms but no helmet or boots case.
                case InventoryItemType.COPPER_GLOVES:
                    item = new CopperGloves();
                    break;
                case InventoryItemType.COPPER_LEGS:
                    item = new CopperLegs();
                    break;
                case InventoryItemType.COPPER_TORSO:
                    item = new CopperTorso();
                    break;
                case InventoryItemType.COPPER_ARMS:
                    item = new CopperArms();
                    break;
                case InventoryItemType.BRONZE_GLOVES:
                    item = new BronzeGloves();
                    break;
                case InventoryItemType.BRONZE_HELMET:
                    item = new BronzeHelmet();
                    break;
                case InventoryItemType.BRONZE_LEGS:
                    item = new BronzeLegs();
                    break;
                case InventoryItemType.BRONZE_TORSO:
                    item = new BronzeTorso();
                    break;
                case InventoryItemType.BRONZE_ARMS:
                    item = new BronzeArms();
                    break;
                // Iron has only gloves, helmet and torso cases.
                case InventoryItemType.IRON_GLOVES:
                    item = new IronGloves();
                    break;
                case InventoryItemType.IRON_HELMET:
                    item = new IronHelmet();
                    break;
                case InventoryItemType.IRON_TORSO:
                    item = new IronTorso();
                    break;
                // Tin has boots, gloves, helmet, legs and torso; there is no arms case.
                case InventoryItemType.TIN_BOOTS:
                    item = new TinBoots();
                    break;
                case InventoryItemType.TIN_GLOVES:
                    item = new TinGloves();
                    break;
                case InventoryItemType.TIN_HELMET:
                    item = new TinHelmet();
                    break;
                case InventoryItemType.TIN_LEGS:
                    item = new TinLegs();
                    break;
                case InventoryItemType.TIN_TORSO:
                    item = new TinTorso();
                    break;
                // Leather has every piece but gloves.
                case InventoryItemType.LEATHER_BOOTS:
                    item = new LeatherBoots();
                    break;
                case InventoryItemType.LEATHER_HELMET:
                    item = new LeatherHelmet();
                    break;
                case InventoryItemType.LEATHER_LEGS:
                    item = new LeatherLegs();
                    break;
                case InventoryItemType.LEATHER_TORSO:
                    item = new LeatherTorso();
                    break;
                case InventoryItemType.LEATHER_ARMS:
                    item = new LeatherArms();
                    break;
                // Gem is the only metal or gem set here with all six pieces: boots, gloves,
                // helmet, legs, torso and arms.
                case InventoryItemType.GEM_BOOTS:
                    item = new GemBoots();
                    break;
                case InventoryItemType.GEM_GLOVES:
                    item = new GemGloves();
                    break;
                case InventoryItemType.GEM_HELMET:
                    item = new GemHelmet();
                    break;
                case InventoryItemType.GEM_LEGS:
                    item = new GemLegs();
                    break;
                case InventoryItemType.GEM_TORSO:
                    item = new GemTorso();
                    break;
                case InventoryItemType.GEM_ARMS:
                    item = new GemArms();
                    break;
                case InventoryItemType.PLATED_HIDE_GLOVES:
                    item = new PlatedHideGloves();
                    break;
                case InventoryItemType.PLATED_HIDE_HELMET:
                    item = new PlatedHideHelmet();
                    break;
                case InventoryItemType.PLATED_HIDE_LEGS:
                    item = new PlatedHideLegs();
                    break;
                case InventoryItemType.PLATED_HIDE_TORSO:
                    item = new PlatedHideTorso();
                    break;
                case InventoryItemType.PLATED_HIDE_ARMS:
                    item = new PlatedHideArms();
                    break;
                // The Vintage and Hephaestus mining suits are the only sets here with a backpack
                // piece. Vintage has no boots, gloves or torso case.
                case InventoryItemType.VINTAGE_MINING_SUIT_HELMET:
                    item = new VintageMiningSuitHelmet();
                    break;
                case InventoryItemType.VINTAGE_MINING_SUIT_LEGS:
                    item = new VintageMiningSuitLegs();
                    break;
                case InventoryItemType.VINTAGE_MINING_SUIT_ARMS:
                    item = new VintageMiningSuitArms();
                    break;
                case InventoryItemType.VINTAGE_MINING_SUIT_BACKPACK:
                    item = new VintageMiningSuitBackpack();
                    break;
                case InventoryItemType.PLATINUM_BOOTS:
                    item = new PlatinumBoots();
                    break;
                case InventoryItemType.PLATINUM_HELMET:
                    item = new PlatinumHelmet();
                    break;
                case InventoryItemType.PLATINUM_LEGS:
                    item = new PlatinumLegs();
                    break;
                case InventoryItemType.PLATINUM_TORSO:
                    item = new PlatinumTorso();
                    break;
                case InventoryItemType.PLATINUM_ARMS:
                    item = new PlatinumArms();
                    break;
                case InventoryItemType.STEEL_BOOTS:
                    item = new SteelBoots();
                    break;
                case InventoryItemType.STEEL_HELMET:
                    item = new SteelHelmet();
                    break;
                case InventoryItemType.STEEL_LEGS:
                    item = new SteelLegs();
                    break;
                case InventoryItemType.STEEL_TORSO:
                    item = new SteelTorso();
                    break;
                case InventoryItemType.STEEL_ARMS:
                    item = new SteelArms();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_BOOTS:
                    item = new HephaestusMiningSuitBoots();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_GLOVES:
                    item = new HephaestusMiningSuitGloves();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_HELMET:
                    item = new HephaestusMiningSuitHelmet();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_LEGS:
                    item = new HephaestusMiningSuitLegs();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_TORSO:
                    item = new HephaestusMiningSuitTorso();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_ARMS:
                    item = new HephaestusMiningSuitArms();
                    break;
                case InventoryItemType.HEPHAESTUS_MINING_SUIT_BACKPACK:
                    item = new HephaestusMiningSuitBackpack();
                    break;
                // Clothing classes put the garment kind first (ShirtHephaestusWork,
                // ShoesBlazeSandals), while the enum members put it first only for some of them.
                case InventoryItemType.HEPH_WORK_SHIRT:
                    item = new ShirtHephaestusWork();
                    break;
                case InventoryItemType.HEPH_WORK_PANTS:
                    item = new PantsHephaestusWork();
                    break;
                case InventoryItemType.BLAZE_SANDALS:
                    item = new ShoesBlazeSandals();
                    break;
                case InventoryItemType.HAT_WIDE_BRIM:
                    item = new HatWideBrim();
                    break;
                case InventoryItemType.SHIRT_RED:
                    item = new ShirtRed();
                    break;
                case InventoryItemType.PANTS_DENIM:
                    item = new PantsDenim();
                    break;
                case InventoryItemType.PANTS_CARGO:
                    item = new PantsCargo();
                    break;
                case InventoryItemType.SHIRT_BROWN_LONG_SLEEVE:
                    item = new ShirtBrownLongSleeve();
                    break;
                case InventoryItemType.SHIRT_WHITE:
                    item = new ShirtWhite();
                    break;
                case InventoryItemType.PANTS_JORTS:
                    item = new PantsJorts();
                    break;
                case InventoryItemType.PANTS_SPACEFLEX:
                    item = new PantsSpaceflex();
                    break;
                case InventoryItemType.BELT_LEATHER:
                    item = new BeltLeather();
                    break;
                case InventoryItemType.HAT_SAFARI:
                    item = new HatSafari();
                    break;
                case InventoryItemType.HAT_BANDANA:
                    item = new HatBandana();
                    break;
                case InventoryItemType.HAT_CADET:
                    item = new HatCadet();
                    break;
                case InventoryItemType.HAT_CAP:
                    item = new HatCap();
                    break;
                case InventoryItemType.HAT_CONVICT:
                    item = new HatConvict();
                    break;
                case InventoryItemType.HAT_HEADBAND:
                    item = new HatHeadband();
                    break;
                case InventoryItemType.HAT_WINTER:
                    item = new HatWinter();
                    break;
                case InventoryItemType.SHOES_SLIPPERS:
                    item = new ShoesSlippers();
                    break;
                case InventoryItemType.SHOES_SUEDE:
                    item = new ShoesSuede();
                    break;
                case InventoryItemType.SHOES_SNEAKERS:
                    item = new ShoesSneakers();
                    break;
                case InventoryItemType.SHOES_SPACEFLEX:
                    item = new ShoesSpaceflex();
                    break;
                case InventoryItemType.SHOES_HEPH_WORK:
                    item = new ShoesHephaestusWork();
                    break;
                case InventoryItemType.SHIRT_COSBY_SWEATER:
                    item = new ShirtCosbySweater();
                    break;
                case InventoryItemType.SHIRT_ORANGE_JUMPSUIT:
                    item = new ShirtOrangeJumpsuit();
                    break;
                case InventoryItemType.SHIRT_SPACEFLEX:
                    item = new ShirtSpaceflex();
                    break;
                case InventoryItemType.PANTS_ORANGE_JUMPSUIT:
                    item = new PantsOrangeJumpsuit();
                    break;
                case InventoryItemType.SHIRT_BROWN_LEATHER_JACKET:
                    item = new ShirtBrownLeatherJacket();
                    break;
                // COOKED_RED_MEAT builds FoodCookedRedMeat, while the raw meats around it build
                // Material classes.
                case InventoryItemType.BROWN_EGG:
                    item = new MaterialBrownEgg();
                    break;
                case InventoryItemType.FEATHER:
                    item = new MaterialFeather();
                    break;
                case InventoryItemType.WOOD_BOARD:
                    item = new MaterialBoard();
                    break;
                case InventoryItemType.PLANT_FIBER:
                    item = new MaterialPlantFiber();
                    break;
                case InventoryItemType.BONE:
                    item = new MaterialBone();
                    break;
                case InventoryItemType.RAW_RED_MEAT:
                    item = new MaterialRawRedMeat();
                    break;
                case InventoryItemType.COOKED_RED_MEAT:
                    item = new FoodCookedRedMeat();
                    break;
                case InventoryItemType.RAW_BACON:
                    item = new MaterialRawBacon();
                    break;
                case InventoryItemType.RAW_POULTRY:
                    item = new MaterialRawPoultry();
                    break;
                case InventoryItemType.WOOL:
                    item = new MaterialWool();
                    break;
                case InventoryItemType.HIDE:
                    item = new MaterialHide();
                    break;
                case InventoryItemType.BLACK_POWDER:
                    item = new MaterialBlackPowder();
                    break;
                case InventoryItemType.BROWN_ROCK:
                    item = new MaterialBrownRock();
                    break;
                case InventoryItemType.GREY_ROCK:
                    item = new MaterialGreyRock();
                    break;
                case InventoryItemType.ROUND_ROCK:
                    item = new MaterialRoundRock();
                    break;
                case InventoryItemType.SPRINGTAIL_NECTAR:
                    item = new MaterialSpringtailNectar();
                    break;
                case InventoryItemType.ANT_BULB:
                    item = new MaterialAntBulb();
                    break;
                case InventoryItemType.COTTON_BOLT:
                    item = new MaterialBoltCotton();
                    break;
                case InventoryItemType.WOOL_BOLT:
                    item = new MaterialBoltWool();
                    break;
                // Only these two ingot types have cases in this method.
                case InventoryItemType.TIN_INGOT:
                    item = new TinIngot();
                    break;
                case InventoryItemType.SILVER_INGOT:
                    item = new SilverIngot();
                    break;
                // Whether an item carries contents through the serializers below depends on its
                // class deriving from ContainerItem, not on its place in this switch.
                case InventoryItemType.BAG:
                    item = new Bag();
                    break;
                case InventoryItemType.SATCHEL:
                    item = new Satchel();
                    break;
                case InventoryItemType.TECH_CRATE_LARGE:
                    item = new TechCrateLarge();
                    break;
                case InventoryItemType.TECH_CRATE_SMALL:
                    item = new TechCrateSmall();
                    break;
                case InventoryItemType.TECH_SMALL_FOOTLOCKER:
                    item = new TechSmallFootlocker();
                    break;
                case InventoryItemType.TECH_POUCH:
                    item = new TechPouch();
                    break;
                case InventoryItemType.WRIST_LASER:
                    item = new WristLaser();
                    break;
                case InventoryItemType.BLOCK_ITEM:
                    // Made whole as dirt: the tile data constructor loads what a block item draws
                    // with; a save or message then gives it its own tile.
                    item = new BlockItem(Config.GetTileConfigData((int)TileType.TILE_DIRT));
                    break;
                // WRIST_LASER_GRAB builds GrabLaser, not a WristLaser.
                case InventoryItemType.WRIST_LASER_GRAB:
                    item = new GrabLaser();
                    break;
                case InventoryItemType.MAGNETIC_INDUCTOR:
                    item = new MagneticInductor();
                    break;
                case InventoryItemType.AI_ACTIVATOR:
                    item = new AIActivator();
                    break;
                case InventoryItemType.JETPACK:
                    item = new Jetpack();
                    break;
                case InventoryItemType.BOOMBOX:
                    item = new Boombox();
                    break;
                case InventoryItemType.WRIST_LIGHT:
                    item = new WristLight();
                    break;
                case InventoryItemType.IRON_PICK:
                    item = new IronPick();
                    break;
                case InventoryItemType.GOLD_PICK:
                    item = new GoldPick();
                    break;
                case InventoryItemType.GEM_PICK:
                    item = new GemPick();
                    break;
                case InventoryItemType.BASALT_AXE:
                    item = new BasaltAxe();
                    break;
                case InventoryItemType.WOODEN_SWORD:
                    item = new WoodenSword();
                    break;
                case InventoryItemType.IRON_SWORD:
                    item = new IronSword();
                    break;
                case InventoryItemType.IRON_GREATSWORD:
                    item = new IronGreatSword();
                    break;
                case InventoryItemType.IRON_SPEAR:
                    item = new IronSpear();
                    break;
                case InventoryItemType.WOODEN_CLUB:
                    item = new WoodenClub();
                    break;
                // Guns and the ammunition they use are separate types with separate cases.
                // Ammunition follows further down.
                case InventoryItemType.FLARE_GUN:
                    item = new FlareGun();
                    break;
                case InventoryItemType.PULSE_RIFLE:
                    item = new PulseRifle();
                    break;
                case InventoryItemType.PISTOL_9MM:
                    item = new Pistol_9mm();
                    break;
                case InventoryItemType.LASER_PISTOL:
                    item = new LaserPistol();
                    break;
                case InventoryItemType.PISTOL_THERMITE:
                    item = new ThermitePistol();
                    break;
                case InventoryItemType.PUMP_SHOTGUN:
                    item = new PumpShotgun();
                    break;
                case InventoryItemType.BLUNDERBUSS:
                    item = new Blunderbuss();
                    break;
                case InventoryItemType.ARNIES_GUN:
                    item = new ArniesGun();
                    break;
                case InventoryItemType.ENERGY_SHOTGUN:
                    item = new EnergyShotgun();
                    break;
                case InventoryItemType.ENERGY_GLOVE:
                    item = new EnergyGlove();
                    break;
                case InventoryItemType.ENERGY_GLOVE_CHARGE:
                    item = new EnergyCharge();
                    break;
                case InventoryItemType.ENTROPY_BLADE:
                    item = new EntropyBlade();
                    break;
                case InventoryItemType.TESLA_GUN:
                    item = new TeslaGun();
                    break;
                case InventoryItemType.ENERGY_CHARGE_CANNON:
                    item = new EnergyChargeCannon();
                    break;
                case InventoryItemType.FLARE_GUN_SHELL:
                    item = new FlareGunShell();
                    break;
                case InventoryItemType.EAT_IT_FLARE_SHELL:
                    item = new EatItFlareShell();
                    break;
                case InventoryItemType.AMMO_9MM:
                    item = new Ammo_9mm();
                    break;
                case InventoryItemType.AMMO_SHOTGUNSHELL:
                    item = new Ammo_ShotgunShell();
                    break;
                case InventoryItemType.WOODEN_BOW:
                    item = new WoodenBow();
                    break;
                // WOODEN_ARROW, STONE_ARROW and STEEL_ARROW build ArrowAmmo classes. They get
                // rotation and shot state in the serializers only if their classes derive from
                // Arrow.
                case InventoryItemType.WOODEN_ARROW:
                    item = new WoodArrowAmmo();
                    break;
                case InventoryItemType.STONE_ARROW:
                    item = new StoneArrowAmmo();
                    break;
                case InventoryItemType.STEEL_ARROW:
                    item = new SteelArrowAmmo();
                    break;
                // WOODEN_BOLT builds WoodBolt, a class of its own next to the arrows.
                case InventoryItemType.WOODEN_BOLT:
                    item = new WoodBolt();
                    break;
                case InventoryItemType.TECH_TABLE:
                    item = new TechTable();
                    break;
                case InventoryItemType.TECH_ARMOIRE:
                    item = new TechArmoire();
                    break;
                case InventoryItemType.TECH_BAR:
                    item = new TechBar();
                    break;
                case InventoryItemType.TECH_CABINET:
                    item = new TechCabinet();
                    break;
                case InventoryItemType.TECH_DESK:
                    item = new TechDesk();
                    break;
                case InventoryItemType.TECH_DRESSER:
                    item = new TechDresser();
                    break;
                case InventoryItemType.TECH_KEG:
                    item = new TechKeg();
                    break;
                case InventoryItemType.TECH_LOCKER:
                    item = new TechLocker();
                    break;
                case InventoryItemType.TECH_MED_CABINET:
                    item = new TechMedCabinet();
                    break;
                case InventoryItemType.TECH_SHELF:
                    item = new TechShelf();
                    break;
                case InventoryItemType.TECH_LAB_CABINET:
                    item = new TechLabCabinet();
                    break;
                case InventoryItemType.TECH_TABLE_LARGE:
                    item = new TechTableLarge();
                    break;
                case InventoryItemType.TECH_WALL_DISPLAY_SMALL:
                    item = new TechWallDisplaySmall();
                    break;
                case InventoryItemType.PIONEER_MAP:
                    item = new PioneerMap();
                    break;
                case InventoryItemType.TECH_COMM_PANEL:
                    item = new TechCommPanel();
                    break;
                case InventoryItemType.TECH_BED:
                    item = new TechBed();
                    break;
                case InventoryItemType.TECH_TOILET:
                    item = new TechToilet();
                    break;
                case InventoryItemType.TECH_SHOWER:
                    item = new TechShower();
                    break;
                case InventoryItemType.TECH_SINK:
                    item = new TechSink();
                    break;
                // TECH_ARMOR_LOCKER builds ArmorLocker, which has no Tech prefix, unlike its
                // neighbours.
                case InventoryItemType.TECH_ARMOR_LOCKER:
                    item = new ArmorLocker();
                    break;
                // TechWallDisplayFrame is the class the serializers test for a display ID.
                // TECH_WALL_DISPLAY_SMALL builds a different class and gets that field only if it
                // derives from TechWallDisplayFrame.
                case InventoryItemType.TECH_WALL_DISPLAY_FRAME:
                    item = new TechWallDisplayFrame();
                    break;
                case InventoryItemType.WORK_TABLE:
                    item = new WorkTable();
                    break;
                case InventoryItemType.CHAIR_WOOD:
                    item = new WoodChair();
                    break;
                case InventoryItemType.TECH_CHAIR:
                    item = new TechChair();
                    break;
                case InventoryItemType.BLAST_POTION:
                    item = new BlastPotion();
                    break;
                case InventoryItemType.SPIKE_POTION:
                    item = new SpikePotion();
                    break;
                case InventoryItemType.LED_LAMP:
                    item = new LEDLamp();
                    break;
                case InventoryItemType.COPPER_ORE:
                    item = new CopperOre();
                    break;
                case InventoryItemType.TIN_ORE:
                    item = new TinOre();
                    break;
                case InventoryItemType.SILVER_ORE:
                    item = new SilverOre();
                    break;
                case InventoryItemType.ANTHRACITE_ORE:
                    item = new AnthraciteOre();
                    break;
                // Ruby and topaz have raw, rough and refined cases; sapphire has only rough and
                // refined. Its classes are spelled SaphireRough and SaphireRefined.
                case InventoryItemType.GEM_RUBY_RAW:
                    item = new RubyRaw();
                    break;
                case InventoryItemType.GEM_RUBY_ROUGH:
                    item = new RubyRough();
                    break;
                case InventoryItemType.GEM_RUBY_REFINED:
                    item = new RubyRefined();
                    break;
                case InventoryItemType.GEM_SAPPHIRE_ROUGH:
                    item = new SaphireRough();
                    break;
                case InventoryItemType.GEM_SAPPHIRE_REFINED:
                    item = new SaphireRefined();
                    break;
                case InventoryItemType.GEM_TOPAZ_RAW:
                    item = new TopazRaw();
                    break;
                case InventoryItemType.GEM_TOPAZ_ROUGH:
                    item = new TopazRough();
                    break;
                case InventoryItemType.GEM_TOPAZ_REFINED:
                    item = new TopazRefined();
                    break;
                case InventoryItemType.TURRET_STEEL:
                    item = new TurretSteel();
                    break;
                case InventoryItemType.FLASHLIGHT:
                    item = new Flashlight();
                    break;
                case InventoryItemType.DRONE_SPIDER_STEEL:
                    item = new DroneSpiderSteel();
                    break;
                case InventoryItemType.HACKED_TURRET_STEEL:
                    item = new HackedTurretSteel();
                    break;
                case InventoryItemType.FRUIT_JUICY:
                    item = new FruitJuicy();
                    break;
                case InventoryItemType.FRUIT_PEBBLY:
                    item = new FruitPebbly();
                    break;
                case InventoryItemType.FRUIT_DELICIOUS:
                    item = new FruitDelicious();
                    break;
                case InventoryItemType.FRUIT_BLOO:
                    item = new FruitBloo();
                    break;
                case InventoryItemType.FRUIT_ORANGE:
                    item = new FruitOrange();
                    break;
                // The seed types get the planted and grow-time fields in the serializers only if
                // their classes derive from Seed. SEEDLING builds Seedling, which also carries a
                // bush ID and health.
                case InventoryItemType.SEED_ACORN:
                    item = new SeedAcorn();
                    break;
                case InventoryItemType.SEED_JUICY:
                    item = new SeedJuicy();
                    break;
                case InventoryItemType.SEED_BLOO:
                    item = new SeedBloo();
                    break;
                case InventoryItemType.SEED_BANA:
                    item = new SeedBana();
                    break;
                case InventoryItemType.SEEDLING:
                    item = new Seedling();
                    break;
                case InventoryItemType.FUNGI_GREY_MUSHROOM:
                    item = new FungiGreyMushroom();
                    break;
                case InventoryItemType.FUNGI_SHORT_MUSHROOM:
                    item = new FungiShortMushroom();
                    break;
                case InventoryItemType.FUNGI_TALL_MUSHROOM:
                    item = new FungiTallMushroom();
                    break;
                case InventoryItemType.FUNGI_WIDE_MUSHROOM:
                    item = new FungiWideMushroom();
                    break;
                case InventoryItemType.FUNGI_SPOREPOD:
                    item = new FungiSporepod();
                    break;
                case InventoryItemType.FUNGI_TRUFFLE:
                    item = new FungiTruffle();
                    break;
                case InventoryItemType.BARREL_BOMB_MEDIUM:
                    item = new BarrelBombMedium();
                    break;
                // Both readers call SetBlueprintType on this object, so its stored blueprint type
                // replaces whatever the constructor set.
                case InventoryItemType.BLUEPRINT:
                    item = new Blueprint();
                    break;
                // Both readers call SetTextID on a Datapad, so the constructor's text choice holds
                // only for items built by this method alone.
                case InventoryItemType.DATAPAD:
                    item = new Datapad();
                    break;
                case InventoryItemType.ACCESS_CARD:
                    item = new AccessCard();
                    break;
                case InventoryItemType.ARTIFACT:
                    item = new Artifact();
                    break;
                // LENS_STANDARD builds Lens, and TOOL_HOE below builds Hoe, without the Tool
                // prefix its neighbours use.
                case InventoryItemType.LENS_STANDARD:
                    item = new Lens();
                    break;
                case InventoryItemType.TOOL_HAMMER:
                    item = new ToolHammer();
                    break;
                case InventoryItemType.TOOL_SAW:
                    item = new ToolSaw();
                    break;
                case InventoryItemType.TOOL_HOE:
                    item = new Hoe();
                    break;
                case InventoryItemType.TOOL_SCISSORS:
                    item = new ToolScissors();
                    break;
                case InventoryItemType.FOOD_RATION:
                    item = new FoodRation();
                    break;
                case InventoryItemType.FOOD_CANNED_BEANS:
                    item = new FoodCannedBeans();
                    break;
                case InventoryItemType.DEPOSIT_BASALT_LOW:
                    item = new BasaltLow();
                    break;
                case InventoryItemType.DEPOSIT_BASALT_MID:
                    item = new BasaltMid();
                    break;
                case InventoryItemType.DEPOSIT_BASALT_FULL:
                    item = new BasaltFull();
                    break;
                case InventoryItemType.BAR_OF_SOAP:
                    item = new BarOfSoap();
                    break;
                case InventoryItemType.SHAMPOO:
                    item = new Shampoo();
                    break;
                case InventoryItemType.DOG_TREAT:
                    item = new DogTreat();
                    break;
                case InventoryItemType.SMALL_BATTERY:
                    item = new Battery();
                    break;
                case InventoryItemType.BANDAGE:
                    item = new Bandage();
                    break;
                case InventoryItemType.ALIEN_CORPSE:
                    item = new AlienCorpse();
                    break;
                // Only scrap numbers 0, 1, 4 and 6 have cases; any other scrap type gives null
                // here.
                case InventoryItemType.SCRAP_ALIEN_SHIP_0:
                    item = new ScrapAlienShip0();
                    break;
                case InventoryItemType.SCRAP_ALIEN_SHIP_1:
                    item = new ScrapAlienShip1();
                    break;
                case InventoryItemType.SCRAP_ALIEN_SHIP_4:
                    item = new ScrapAlienShip4();
                    break;
                case InventoryItemType.SCRAP_ALIEN_SHIP_6:
                    item = new ScrapAlienShip6();
                    break;
                case InventoryItemType.PAINTING:
                    item = new Painting();
                    break;
            }
            // A null here means only that the type has no case; both readers return null for it at
            // once.
            return item;
        }

        /// <summary>
        /// The cast does no range check. An integer that names no member still converts, reaches
        /// the switch, matches nothing and gives null rather than throwing.
        /// </summary>
        public static InventoryItem GetNewItemByItemTypeID(int itemTypeID)
        {
            return GetNewItemByItemType((InventoryItemType)itemTypeID);
        }

        #region Network

        /// <summary>
        /// Field order here must match NetworkDeSerializeInventoryItem: type, id, position, local
        /// position, amount, name, floating and flipped, then the type's own fields, and for a
        /// container its item count and each item in the same form. A null item is written as type
        /// 0 alone.
        /// </summary>
        public static void NetworkSerializeInventoryItem(NetOutgoingMessage outmsg, InventoryItem item)
        {
            // A null slot still writes a marker so the reader stays aligned. The reader gets null
            // from the factory for it and reads nothing more for that slot.
            if (item == null)
            {
                outmsg.Write((int)InventoryItemType.NULL);
                return;
            }
            // This value picks the class on the receiving side, so the receiver can rebuild the
            // item only if GetNewItemByItemType has a case for it.
            outmsg.Write((int)item.NewInventoryItemType);
            outmsg.Write(item.ItemID);
            // The reader takes X and Y with ReadFloat and LocalX and LocalY with ReadInt32.
            // Lidgren picks the Write overload from the static type, so these writes rely on those
            // properties being float and int.
            outmsg.Write(item.X);
            outmsg.Write(item.Y);
            outmsg.Write(item.LocalX);
            outmsg.Write(item.LocalY);
            // Amount goes in the fixed header here, but the reader keeps it in a local and assigns
            // it after all the type blocks.
            outmsg.Write(item.Amount);
            outmsg.Write(item.CustomName);
            outmsg.Write(item.DisplayNameInInventory);
            // Lidgren packs each bool into a single bit, so later fields are not byte aligned.
            // Adding or dropping a bool on one side shifts every field after it.
            outmsg.Write(item.Floating);
            outmsg.Write(item.isFlipped);

            // These are separate ifs, not else-ifs. An item whose class passes several tests
            // writes each block, in this order, and the reader tests in the same order.
            if (item is BlockItem)
            {
                BlockItem blockItem = (BlockItem)item;
                // Only the tile's ID crosses the wire; the reader looks up the rest with
                // SetTileDataByID.
                outmsg.Write(blockItem.TileData.ID);
                outmsg.Write(blockItem._isBackground);
                outmsg.Write(blockItem._tileFlipped);
                // The reader takes this with ReadByte, so it must stay a single byte.
                outmsg.Write(blockItem.GetRotByte());
            }
            if (item is Placeable)
            {
                // The enum is widened to int, so it is a fixed 32-bit field that matches the
                // reader's ReadInt32 before it is cast back.
                outmsg.Write((int)((Placeable)item).AttachedDirection);
            }
            if (item is TechWallDisplayFrame)
            {
                outmsg.Write(((TechWallDisplayFrame)item).GetDisplayID());
            }
            if (item is Datapad)
            {
                outmsg.Write(((Datapad)item).GetTextID());
            }
            if (item is Blueprint)
            {
                // The blueprint's type is sent as an int and restored with SetBlueprintType on the
                // other side.
                outmsg.Write((int)((Blueprint)item).GetInventoryItemType());
            }
            if (item is Seed)
            {
                Seed seed = (Seed)item;
                // Both seed fields are read back with ReadInt32, so they must be written as 32-bit
                // ints.
                outmsg.Write(seed._planted);
                outmsg.Write(seed._growTimeRemainingMS);
            }
            if (item is Seedling)
            {
                Seedling seedling = (Seedling)item;
                outmsg.Write(seedling._planted);
                outmsg.Write(seedling._growTimeRemainingMS);
                // A seedling adds its bush ID and health after the two fields it shares with Seed.
                outmsg.Write(seedling._bushID);
                outmsg.Write(seedling._health);
            }
            if (item is Arrow)
            {
                Arrow arrow = (Arrow)item;
                // Rotation is read back as a float, then the two flags as single bits.
                outmsg.Write(arrow._rotation);
                outmsg.Write(arrow._shot);
                outmsg.Write(arrow._isColliding);
            }
            // Contents come after every other block, so the reader can read the count and then
            // recurse. Each contained item uses this whole layout, so nested containers go to any
            // depth.
            if (item is ContainerItem)
            {
                global::SpaceGame.Containers.Container container = ((ContainerItem)item).GetContainerUI();
                // If Contents holds a null, that slot goes out as a bare NULL type and still
                // counts toward this number.
                outmsg.Write(container.Contents.Count);
                foreach (InventoryItem containedItem in container.Contents)
                {
                    NetworkSerializeInventoryItem(outmsg, containedItem);
                }
            }
        }

        /// <summary>
        /// Returns null for type 0, and for a type without a class, whose fields then stay unread
        /// in the message.
        /// </summary>
        public static InventoryItem NetworkDeSerializeInventoryItem(NetIncomingMessage inmsg)
        {
            // The type must come first, because it decides which class is built and so which
            // blocks follow.
            InventoryItem item = GetNewItemByItemTypeID(inmsg.ReadInt32());
            if (item == null)
            {
                return null;
            }
            // These reads mirror the writer's header order one for one: int, two floats, two ints,
            // amount, string, then three bools.
            item.ItemID = inmsg.ReadInt32();
            item.X = inmsg.ReadFloat();
            item.Y = inmsg.ReadFloat();
            item.LocalX = inmsg.ReadInt32();
            item.LocalY = inmsg.ReadInt32();
            // Amount is read here to keep the stream in step, but it is held in a local until the
            // end.
            int amount = inmsg.ReadInt32();
            item.CustomName = inmsg.ReadString();
            item.DisplayNameInInventory = inmsg.ReadBoolean();
            item.Floating = inmsg.ReadBoolean();
            item.isFlipped = inmsg.ReadBoolean();

            // These are the writer's tests in the same order. Each block reads exactly what the
            // matching write produced, so a change on one side needs the same change on the other.
            if (item is BlockItem)
            {
                BlockItem blockItem = (BlockItem)item;
                // This replaces the dirt tile data that the factory gives every block item.
                blockItem.SetTileDataByID(inmsg.ReadInt32());
                blockItem._isBackground = inmsg.ReadBoolean();
                blockItem._tileFlipped = inmsg.ReadBoolean();
                // The rotation is read as one byte, matching GetRotByte on the writer.
                blockItem.SetRotByte(inmsg.ReadByte());
            }
            if (item is Placeable)
            {
                ((Placeable)item).SetAttached((AttachDirection)inmsg.ReadInt32());
            }
            if (item is TechWallDisplayFrame)
            {
                ((TechWallDisplayFrame)item).SetDisplayID(inmsg.ReadInt32());
            }
            if (item is Datapad)
            {
                ((Datapad)item).SetTextID(inmsg.ReadInt32());
            }
            if (item is Blueprint)
            {
                ((Blueprint)item).SetBlueprintType((InventoryItemType)inmsg.ReadInt32());
            }
            if (item is Seed)
            {
                Seed seed = (Seed)item;
                // The seed fields arrive in the order planted, then grow time.
                seed._planted = inmsg.ReadInt32();
                seed._growTimeRemainingMS = inmsg.ReadInt32();
            }
            if (item is Seedling)
            {
                Seedling seedling = (Seedling)item;
                seedling._planted = inmsg.ReadInt32();
                seedling._growTimeRemainingMS = inmsg.ReadInt32();
                // The seedling's extra fields come in the writer's order: bush ID, then health.
                seedling._bushID = inmsg.ReadInt32();
                seedling._health = inmsg.ReadInt32();
            }
            if (item is Arrow)
            {
                Arrow arrow = (Arrow)item;
                // Rotation and the two flags are read in the writer's order.
                arrow._rotation = inmsg.ReadFloat();
                arrow._shot = inmsg.ReadBoolean();
                arrow._isColliding = inmsg.ReadBoolean();
            }
            if (item is ContainerItem)
            {
                // Contained items are rebuilt by recursion and added one by one, after the
                // container's own fields are set.
                global::SpaceGame.Containers.Container container = ((ContainerItem)item).GetContainerUI();
                int numItems = inmsg.ReadInt32();
                // The loop runs numItems times; a negative count reads nothing.
                for (int i = 0; i < numItems; i++)
                {
                    InventoryItem containedItem = NetworkDeSerializeInventoryItem(inmsg);
                    // A null from NULL or an unknown type is skipped, so the container can end up
                    // with fewer items than numItems.
                    if (containedItem != null)
                    {
                        container.AddItemClean(containedItem);
                    }
                }
            }
            // Set last: with tile data a block item has its final width, which a stack widens.
            item.Amount = amount;
            return item;
        }

        #endregion

        #region Database

        /// <summary>
        /// Rebuilds one row written by the item's SerializeInsert; the contents of a container are
        /// read separately. The InventoryItemType column holds the mob-dropped flag, and Val, Val2,
        /// SecondType, ThirdType, Rotation, Flipped and RotByte hold what each kind of item stores
        /// there. Returns null for a type without a class.
        /// </summary>
        public static InventoryItem DeSerializeInventoryItemDB(SQLiteDataReader reader)
        {
            // Columns are found by name, so their order in the query does not matter. A missing
            // type column gives 0.
            InventoryItem item = GetNewItemByItemTypeID(ReadInt(reader, "InventoryItemTypeID", 0));
            if (item == null)
            {
                return null;
            }
            // Only exactly 1 sets the mob-dropped flag; 0, 2 or a NULL leaves it false.
            item.ItemID = ReadInt(reader, "ItemID", 0);
            item._mobDropped = ReadInt(reader, "InventoryItemType", 0) == 1;
            item.X = ReadFloat(reader, "LastX");
            item.Y = ReadFloat(reader, "LastY");
            // Velocity, the mob-dropped flag and the two attachment IDs exist only in the database
            // form. The network form does not carry them.
            item.VelX = ReadFloat(reader, "LastVelX");
            item.VelY = ReadFloat(reader, "LastVelY");
            item.LocalX = ReadInt(reader, "LastLocalX", 0);
            item.LocalY = ReadInt(reader, "LastLocalY", 0);
            item.Floating = ReadInt(reader, "Floating", 0) == 1;
            // Both attachment IDs default to -1 when the column is missing or NULL.
            item.AttachedBushID = ReadInt(reader, "AttachedBushID", -1);
            item.AttachedTreeID = ReadInt(reader, "AttachedTreeID", -1);

            // Val and Val2 are read once and reused by every block below. An item matching several
            // blocks sees the same numbers in each. For example, a Seedling row with Val 500 and
            // Val2 3000 gets _planted 500 and _growTimeRemainingMS 3000.
            int val = ReadInt(reader, "Val", 0);
            int val2 = ReadInt(reader, "Val2", 0);
            // In the database the one Flipped column goes to _tileFlipped for a block item and to
            // isFlipped for anything else. A block item loaded here keeps its constructor's
            // isFlipped; the network form sends both.
            if (item is BlockItem)
            {
                BlockItem blockItem = (BlockItem)item;
                // For a block item, Val holds the tile ID, and Val2 equal to 1 marks it as
                // background.
                blockItem.SetTileDataByID(val);
                blockItem._isBackground = val2 == 1;
                blockItem._tileFlipped = ReadInt(reader, "Flipped", 0) == 1;
                // In the default unchecked context the byte cast keeps only the low 8 bits, so a
                // stored 257 becomes 1.
                blockItem.SetRotByte((byte)ReadInt(reader, "RotByte", 0));
            }
            else
            {
                item.isFlipped = ReadInt(reader, "Flipped", 0) == 1;
            }
            // Val is cast straight to AttachDirection with no range check, so any stored integer
            // becomes a direction value.
            if (item is Placeable)
            {
                ((Placeable)item).SetAttached((AttachDirection)val);
            }
            // A display frame takes its ID from Val2, while a Datapad and a Blueprint take theirs
            // from Val.
            if (item is TechWallDisplayFrame)
            {
                ((TechWallDisplayFrame)item).SetDisplayID(val2);
            }
            if (item is Datapad)
            {
                ((Datapad)item).SetTextID(val);
            }
            if (item is Blueprint)
            {
                ((Blueprint)item).SetBlueprintType((InventoryItemType)val);
            }
            // A Seed stores planted in Val and grow time in Val2.
            if (item is Seed)
            {
                Seed seed = (Seed)item;
                seed._planted = val;
                seed._growTimeRemainingMS = val2;
            }
            if (item is Seedling)
            {
                Seedling seedling = (Seedling)item;
                seedling._planted = val;
                seedling._growTimeRemainingMS = val2;
                // A Seedling's bush ID and health go in SecondType and ThirdType, because Val and
                // Val2 are already taken.
                seedling._bushID = ReadInt(reader, "SecondType", 0);
                seedling._health = ReadInt(reader, "ThirdType", 0);
            }
            if (item is Arrow)
            {
                // Val is 0 for an arrow never shot, 1 for one in flight and 2 for one stuck.
                Arrow arrow = (Arrow)item;
                arrow._rotation = ReadFloat(reader, "Rotation");
                // Any other Val, such as 3, leaves the arrow neither shot nor colliding.
                arrow._shot = val == 1 || val == 2;
                arrow._isColliding = val == 2;
            }
            // Set last: with tile data a block item has its final width, which a stack widens.
            item.Amount = ReadInt(reader, "Amount", 1);
            // The Amount default is 1, unlike the 0 or -1 defaults of the other int columns, so a
            // row without that column gives a single item.
            return item;
        }

        /// <summary>
        /// A column the row lacks, or a NULL in it, gives defaultValue.
        /// </summary>
        private static int ReadInt(SQLiteDataReader reader, string column, int defaultValue)
        {
            object value = ReadValue(reader, column);
            if (value == null)
            {
                return defaultValue;
            }
            // Convert.ToInt32 takes the boxed long that SQLite gives for INTEGER columns, and also
            // doubles and numeric strings. A double is rounded to even, so 2.5 gives 2. A
            // non-numeric string throws FormatException, and a value beyond int range throws
            // OverflowException.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// There is no default parameter; a missing column or a NULL gives 0.
        /// </summary>
        private static float ReadFloat(SQLiteDataReader reader, string column)
        {
            object value = ReadValue(reader, column);
            if (value == null)
            {
                return 0;
            }
            // The en-US culture makes a point the decimal separator when a value comes back as
            // text, so "1.5" gives 1.5 whatever the machine's locale. Numeric values convert
            // directly.
            return Convert.ToSingle(value, CultureInfo.GetCultureInfo("en-US"));
        }

        /// <summary>
        /// Every lookup scans all columns of the current row. For any non-null item,
        /// DeSerializeInventoryItemDB makes at least sixteen such scans.
        /// </summary>
        private static object ReadValue(SQLiteDataReader reader, string column)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // The match ignores case, so "lastx" finds "LastX". If two columns differ only in
                // case, the earlier one wins.
                if (string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                {
                    // A NULL and a missing column both come back as null, so callers cannot tell
                    // them apart and apply the same default.
                    if (reader.IsDBNull(i))
                    {
                        return null;
                    }
                    return reader.GetValue(i);
                }
            }
            // No column with that name was found; the caller's default applies.
            return null;
        }

        #endregion
    }
}
