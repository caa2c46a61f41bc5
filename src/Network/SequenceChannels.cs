/*
 * Names three sequence channels, numbered 0 to 2 in declaration order.
 */
namespace SpaceGame.Network
{
    enum SequenceChannels
    {
        SEQUENCE_CHANNEL_HELD_ITEM,
        SEQUENCE_CHANNEL_STATE_CHANGE,
        SEQUENCE_CHANNEL_SUCK_ITEMS
    }
}
