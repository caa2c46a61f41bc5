// Stand-in for the Lidgren.Network networking library (README, stubs/): the kinds of messages,
// delivery methods and connection states.
namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        /// <summary>
        /// A connection changed its status; the message holds the status as a byte, then the reason.
        /// </summary>
        StatusChanged,
        /// <summary>
        /// What the other side wrote into a message that it sent.
        /// </summary>
        Data
    }

    /// <summary>
    /// Every message travels over one TCP stream per connection, so whatever the method, it arrives
    /// once and in the order sent.
    /// </summary>
    public enum NetDeliveryMethod
    {
        Unreliable,
        UnreliableSequenced,
        ReliableUnordered,
        ReliableSequenced,
        ReliableOrdered
    }

    public enum NetConnectionStatus : byte
    {
        None,
        Connected,
        Disconnected
    }
}
