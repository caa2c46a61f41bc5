
/*
 * Names static prefab kinds from NULL 0. CRAFTING_OVEN = 4 skips 3, so DEACTIVATED_ELEVATOR is 11.
 */
namespace SpaceGame.Prefabs
{
    enum StaticPrefabType
    {
        NULL,
        TECH_REINFORCED_DOOR,
        GLASS_WALL,
        CRAFTING_OVEN = 4,
        RESPAWNER,
        CAMPFIRE,
        TECH_DOOR,
        SMELTING_FURNACE,
        ALIEN_WRECKAGE,
        ESCAPE_POD,
        DEACTIVATED_ELEVATOR
    }
}
