/*
 * Base for outgoing events: pairs a byte event code with the network message sent as its payload.
 */
using Nest.Networking.Messages;

namespace Nest.Photon
{
    [System.Serializable]
    public abstract class PhotonEvent
    {
        public byte EventId;
        public abstract NetworkMessage EventData { get; }

        public PhotonEvent()
        {
            
        }
        
        public PhotonEvent(byte eventId)
        {
            EventId = eventId;
        }
    }
}
