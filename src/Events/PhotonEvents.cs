/*
 * Concrete events that each fix one CustomEventCode and build the matching NetworkMessage in their
 * constructor, so an event's code and payload type always agree. PhotonClient sends
 * EventData.SerializedToString under EventId, and the receiving client rebuilds the message from
 * that string before handing it to listeners.
 */
using Nest.Core.Domain;
using Nest.Networking.Messages;

namespace Nest.Photon.Events
{
    [System.Serializable]
    public class ReadyPhotonEvent : PhotonEvent
    {
        public override NetworkMessage EventData { get; }

        public ReadyPhotonEvent() : base(CustomEventCode.ReadySignal)
        {
            EventData = new ReadyMessage();
        }
    }

    [System.Serializable]
    public class ResponsePhotonEvent : PhotonEvent
    {
        public override NetworkMessage EventData { get; }

        public ResponsePhotonEvent(int requestId, int actionId, object[] parameters) : base(CustomEventCode.Response)
        {
            EventData = new ResponseMessage(requestId, actionId, parameters);
        }
    }

    [System.Serializable]
    public class RequestPhotonEvent : PhotonEvent
    {
        public override NetworkMessage EventData { get; }

        /// <summary>
        /// The message is built once here; its Id is the key PhotonClientActor caches these actions
        /// under, and a later response must name it in RespondCode.
        /// </summary>
        public RequestPhotonEvent(PlayerAction[] actions) : base(CustomEventCode.Request)
        {
            EventData = new RequestActionMessage(actions);
        }
    }

    public class ResultPhotonEvent : PhotonEvent
    {
        public override NetworkMessage EventData { get; }
        
        public ResultPhotonEvent(Core.Domain.Result result) : base(CustomEventCode.Result)
        {
            EventData = new ResultMessage(result);
        }
    }
}
