/*
 * Names the single axe kind, BASALT_AXE, whose value is 0.
 */
namespace SpaceGame.Entities.Items.Weapons.Melee
{
    enum AxeType
    {
        BASALT_AXE
    }
}
