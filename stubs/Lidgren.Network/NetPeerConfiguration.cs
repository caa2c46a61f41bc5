// Stand-in for the Lidgren.Network networking library (README, stubs/): the settings of a peer.
namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        /// <summary>
        /// Peers only talk to peers that were made with the same application identifier.
        /// </summary>
        public string AppIdentifier { get; private set; }

        /// <summary>
        /// The port that a server listens on (0: any free port).
        /// </summary>
        public int Port { get; set; }

        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }
    }
}
