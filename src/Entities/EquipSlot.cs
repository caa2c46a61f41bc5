namespace SpaceGame.Entities
{
    /// <summary>
    /// Which slot an equip will go into.
    /// </summary>
    enum EquipSlot
    {
        HELMET,
        TORSO,
        LEG,
        BOOT,
        GLOVE,
        ARM,
        /// <summary>
        /// Values are positional, so new slots go at the end to keep the existing numbers.
        /// </summary>
        BACK, //This is only rendered if the player has no backitem.
        HAT,
        SHIRT,
        PANTS,
        SHOES,
        BELT,
        /// <summary>
        /// The MEG entries are gem, lens, core and mount slots separate from clothing.
        /// </summary>
        MEG_GRAPPLE_GEM,
        MEG_MANIPULATE_GEM,
        MEG_EXTRACT_GEM,
        MEG_ILLUMINATE_GEM,
        MEG_LENS,
        MEG_CORE,
        MEG_MOUNT
    }
}
