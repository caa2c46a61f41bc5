/*
 * Offers two static ways to get a new static prefab. Passing an enum value forwards straight to
 * StaticPrefab's own factory. Passing an integer id first casts it to StaticPrefabType and then
 * takes that same enum path, so both routes end in the same factory call.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Network;
using SpaceGame.Items;
using SpaceGame.UI;
using SpaceGame.Maps;
using SpaceGame.Types;

using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Crafting;
using SpaceGame.Entities.Items.Materials.MetalIngots;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.States.StartMenuStuff;

namespace SpaceGame.Entities.Items
{
    class StaticPrefabHandler
    {
        public static Prefabs.StaticPrefab GetNewStaticPrefabByStaticPrefabType(Prefabs.StaticPrefabType staticPrefabType) {
            Prefabs.StaticPrefab newPrefab = Prefabs.StaticPrefab.GetNewStaticPrefabByStaticPrefabType(staticPrefabType);
            return newPrefab;
        }

        public static Prefabs.StaticPrefab GetNewStaticPrefabByStaticPrefabTypeID(int staticPrefabTypeId) {
            // C# enum casts do not check range, so an id with no matching member is passed on as
            // that raw value. The factory decides what happens with it.
            Prefabs.StaticPrefabType prefabType = (Prefabs.StaticPrefabType)staticPrefabTypeId;
            return StaticPrefabHandler.GetNewStaticPrefabByStaticPrefabType(prefabType);
        }
    }
}
