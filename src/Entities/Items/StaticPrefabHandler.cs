using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.NetworkedStuff;
using SpaceGame.Entities.AI;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.NetworkedStuff.MapStuff;
using SpaceGame.Network.Packets;
using SpaceGame.Messages;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Pathfinding;
using SpaceGame.Types;

using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Crafting;
using SpaceGame.Entities.Items.Weapons.Guns.Rifles;
using SpaceGame.Entities.Items.Materials.MetalIngots;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Materials.MetalBars;
using SpaceGame.Entities.Items.Food;
using SpaceGame.Entities.Items.Buildables;
using SpaceGame.Entities.Items.Equipment;
using SpaceGame.Entities.Items.Materials.Cells;
using SpaceGame.Entities.Items.Weapons.Guns.HandGuns;
using SpaceGame.Entities.Items.Weapons.Guns.Bows;
using SpaceGame.Entities.Items.Weapons.Guns.CrossBows;
using SpaceGame.Entities.Items.Weapons.Guns.ShotGuns;
using SpaceGame.Entities.Items.Weapons.Guns.Launchers;
using SpaceGame.Entities.Items.Equipment.ChestArmor;
using SpaceGame.Entities.Items.Equipment.HeadArmor;
using SpaceGame.Entities.Items.Buildables.CraftingStations;
using SpaceGame.Entities.Items.Buildables.OreSilo;
using SpaceGame.Entities.Items.Materials.CellMaterials;
using SpaceGame.Entities.Items.Consumables.Food;
using SpaceGame.Entities.Items.Buildables.Miscellaneous;
using SpaceGame.Entities.Items.Resources;
using SpaceGame.Entities.Items.Weapons.One_Handed_Melee_Weapons.Swords;
using SpaceGame.Entities.Items.Weapons.One_Handed_Melee_Weapons;
using SpaceGame.States.StartMenuStuff;
using SpaceGame.Entities.Items.Resources.Ores;
using SpaceGame.Entities.Items.Resources.Cells;
using SpaceGame.Entities.Items.Buildables.SpaceGem;
using SpaceGame.Entities.Items.Materials.Gems;
using SpaceGame.Entities.Items.Buildables.Traps;
using SpaceGame.Entities.Items.Buildables.BoombotCrafter;

namespace SpaceGame.Entities.Items
{
    /// <summary>
    /// Thin static front for building placeable structures.
    /// </summary>
    class StaticPrefabHandler
    {
        public static Prefabs.StaticPrefab GetNewStaticPrefabByStaticPrefabType(Prefabs.StaticPrefabType staticPrefabType) {
            Prefabs.StaticPrefab newPrefab = Prefabs.StaticPrefab.GetNewStaticPrefabByStaticPrefabType(staticPrefabType);
            return newPrefab;
        }

        /// <summary>
        /// The int is cast to the enum without checking that it is a defined member, so any value
        /// reaches the StaticPrefab factory.
        /// </summary>
        public static Prefabs.StaticPrefab GetNewStaticPrefabByStaticPrefabTypeID(int staticPrefabTypeId) {
            Prefabs.StaticPrefabType prefabType = (Prefabs.StaticPrefabType)staticPrefabTypeId;
            return StaticPrefabHandler.GetNewStaticPrefabByStaticPrefabType(prefabType);
        }
    }
}
