/*
 * Links a game player to a PhotonClient by sending the player's action requests out as Photon
 * events and feeding matching responses back into the player. Each request's actions are cached
 * under the request message's Id, and a response is accepted only when its RespondCode names a
 * cached entry. The actor listens on the client's shared OnReceiveEvent, so it ignores any event
 * whose sender is not its own player number.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Logging;
using Nest.Networking.Messages;
using Nest.Photon.Events;

namespace Nest.Photon
{
    public class PhotonClientActor : PlayerActor
    {
        private readonly PhotonClient client;
        private readonly int playerNr;
        /// <summary>
        /// Concurrent because OnRequestAction writes it while ResponseMessageProcessor, called from
        /// the client's service thread, reads it.
        /// </summary>
        private readonly IDictionary<int, List<PlayerAction>> cachedRequests;
        public readonly bool IsHost;

        public PhotonClientActor(Context context, Player player, PhotonClient client, int playerNr, bool isHost) : base(context, player)
        {
            this.client = client;
            this.playerNr = playerNr;
            this.IsHost = isHost;
            client.OnReceiveEvent += ResponseMessageProcessor;

            cachedRequests = new ConcurrentDictionary<int, List<PlayerAction>>();
        }

        /// <summary>
        /// Only the host actor sends results; on other actors each result event is built and then
        /// dropped.
        /// </summary>
        public override void ReceiveResults(List<Core.Domain.Result> results)
        {
            results.ForEach(r =>
            {
                ResultPhotonEvent ev = new ResultPhotonEvent(r);
                if (IsHost)
                {
                    ResponseMessageProcessor(ev.EventId, playerNr, ev.EventData);
                    client.SendMessageToAll(ev);
                }
            });
        }

        public override void OnRequestAction(List<PlayerAction> actions)
        {
            RequestPhotonEvent ev = new RequestPhotonEvent(actions.ToArray());
            // IDictionary.Add throws ArgumentException if a request with the same Id is already
            // cached.
            cachedRequests.Add(ev.EventData.Id, actions);
            if (IsHost)
            {
                ResponseMessageProcessor(ev.EventId, playerNr, ev.EventData);
            }
            // Addressed to this actor's own player number, the same number the response filter
            // below requires as sender.
            client.SendMessageToPlayer(ev, playerNr);
        }
        
        /// <summary>
        /// Called for every event the client receives. Only Response events from this actor's
        /// player number pass; the response must answer a cached request, otherwise
        /// InvalidOperationException, before its action id and parameters go to Callback.
        /// </summary>
        private void ResponseMessageProcessor(byte code, int sender, NetworkMessage message)
        {
            if (sender != playerNr) return;
            if (code != CustomEventCode.Response) return;
            
            ResponseMessage response = message as ResponseMessage;

            if (!cachedRequests.ContainsKey(response.RespondCode))
            {
                throw new System.InvalidOperationException("Response code not found in cached requests");
            }
            
            Callback(response.Response.ActionId, response.Response.Parameters);
        }
    }
}
