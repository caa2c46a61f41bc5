namespace SpaceGame.Network
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so both peers need the same ordering;
    /// inserting or removing a member shifts every later number and breaks mixed builds.
    /// </summary>
    enum PacketTypes
    {
        LOGIN,
        MOVE,
        WORLDSTATE,
        CHAT,
        CONNECTED,
        CHUNKREQUEST,
        SURROUNDING_CHUNKREQUEST,
        CHUNK,
        INITIALINFO,
        BLOCKCHANGE,
        INITIALINFOCOMPLETE,
        REQUESTINITIALINFO,
        GROWINGPLANT,
        BACKGROUNDOBJECT,
        PLAYER_UPDATE,//used to update a player who is in the world
        PLAYER_JOIN,//used to let players know there is new data in the world they are not aware of
        INITIALIZE_PLAYER,//instructs a client to use the given data to initialize itself
        EQUIPMENT,
        LIVING_ENTITY_UPDATE,
        REQUEST_LIVING_ENTITY,
        LIVING_ENTITY_STATE,
        LIVING_ENTITY_ACTION,
        PLAYER_HELD_ITEM,
        CREATE_ITEM,
        PLAYER_GUN_FIRE,
        PLAYER_BOW_FIRE,
        WEAPON_ANIMATION,
        WEAPON_ANIMATION_TRANSITION,
        WEAPON_ACTION,
        MELEE_HIT_BLOCK,
        MELEE_HIT_ENTITY,
        PLAYER_DROP_ITEM,
        PLAYER_PICK_UP_ITEM,
        PLAYER_DROP_ITEM_IN_CONTAINER,
        PLAYER_PICK_UP_ITEM_FROM_CONTAINER,
        PLAYER_RESPAWN,
        PLAYER_DEATH,
        DAMAGE_TREE_SEGMENT,
        TREE_SEGMENT_HEALTH,
        PLAYER_INFO_REQUEST,
        LIVING_ENTITY_DAMAGE,
        LIVING_ENTITY_DEATH,
        LIVING_ENTITY_DAMAGED_BY_MELEE,
        LIVING_ENTITY_DAMAGED_BY_PROJECTILE,
        /// <summary>
        /// The lower-case new_ members count on from LIVING_ENTITY_DAMAGED_BY_PROJECTILE like any
        /// other.
        /// </summary>
        new_PLAYER_SPATIAL_STATE,
        new_PLAYER_SPATIAL_STATE_AND_INPUT_STATE,
        new_PLAYER_MOUSE_TILE,
        new_LIVING_ENTITY_ACTION,
        new_LIVING_ENTITY_SPATIAL_STATE,
        ITEM_ID_CORRECTION,
        SUCK_ITEMS,
        BACKGROUND_BLOCKCHANGE,
        STATIC_PREFAB,
        STATIC_PREFAB_STATE_CHANGE,
        LOCAL_ITEM,
        DESTROY_ITEM,
        PLACE_DYNAMIC_ENTITY,
        CREATE_EFFECT,
        SPLIT_STACK,
        ADJUST_ITEM_AMOUNT,
        PLAYER_TRASH_ITEM_IN_CONTAINER,
        PLAYER_FLIP_ITEM,
        PLAYER_ROTATE_ITEM,
        PLAYER_SUCK_ITEMS_UPDATE,
        REMOVE_ITEM,
        /// <summary>
        /// Later packet kinds are added after REMOVE_ITEM, so every earlier member keeps its number.
        /// </summary>
        PLAYER_SUCK_ITEMS,
        CONNECTION_REQUEST,
        REQUEST_SURROUNDING_CHUNKS,
        PLAYER_MELEE_HIT_BLOCK,
        CREATE_ITEM_LOCAL
    }
}
