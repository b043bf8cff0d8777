/*
 * Wraps a Photon LoadBalancingClient that drives itself and exchanges serialized network messages.
 * The constructor registers the instance for its own connection callbacks and starts a background
 * loop that calls Service every 200 ms; incoming events and state changes are dispatched from that
 * loop, so nothing arrives without it. Outgoing events are sent reliably as the message's
 * serialized string under the event's byte code. Incoming events are decoded with
 * NetworkMessage.FromString and passed to OnReceiveEvent together with the code and the sender's
 * actor number.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Nest.Core.Logging;
using Nest.Networking;
using Nest.Networking.Messages;
using Photon.Realtime;

namespace Nest.Photon
{
    public class PhotonClient : LoadBalancingClient, IConnectionCallbacks
    {
        /// <summary>
        /// Milliseconds between Service calls; this delay bounds how quickly incoming events and
        /// state changes are seen.
        /// </summary>
        private const int ServiceIntervals = 200;

        private readonly Thread serviceThread;
        /// <summary>
        /// Gets the event code, the sender's actor number and the decoded message, which is null
        /// when the event carried no data; listeners attach with +=, as PhotonClientActor does.
        /// </summary>
        public Action<byte, int, NetworkMessage> OnReceiveEvent;

        public int PlayerNr => LocalPlayer.ActorNumber;
        public Room Room => CurrentRoom;
        /// <summary>
        /// Actor numbers of everyone in the current room; reads Room directly, so the client must
        /// be in a room.
        /// </summary>
        public System.Collections.Generic.List<int> PlayerIds => Room.Players.Select(p => p.Key).ToList();
        /// <summary>
        /// True only while in a room whose master client is the local actor; PhotonRoomHandler sets
        /// that role in JoinOrCreateRandomRoom and TakeOwnership.
        /// </summary>
        public bool IsHost => Room != null && Room.masterClientId == PlayerNr;

        public PhotonClient(string appId, string appVersion = "1.0") : base()
        {
            this.AppId = appId;
            this.AppVersion = appVersion;

            SubscribeToCallbacks();

            // The service loop runs on the thread pool from construction on, so callbacks such as
            // OnEvent and StateChanged fire there rather than on the caller's thread.
            serviceThread = new Thread(() => Task.Run(ServiceHandler));
            serviceThread.Start();
        }

        /// <summary>
        /// Has no stop condition; each pass waits ServiceIntervals, logs, then calls Service once.
        /// </summary>
        private async Task ServiceHandler()
        {
            while (true)
            {
                await Task.Delay(ServiceIntervals);
                Logger.Log("[Photon Client] Service");
                try
                {
                    Service();
                }
                catch (Exception e)
                {
                    // A listener that throws loses its event but must not end the loop.
                    Logger.Log($"[Photon Client] Service failed: {e.Message}");
                }
            }
        }

        ~PhotonClient()
        {
            // Undoes the AddCallbackTarget registration made by the constructor.
            UnsubscribeFromCallbacks();
        }

        private void SubscribeToCallbacks()
        {
            AddCallbackTarget(this);
        }

        private void UnsubscribeFromCallbacks()
        {
            RemoveCallbackTarget(this);
        }

        /// <summary>
        /// Uses the id both as the display name and as the authentication user id; set it before
        /// Connect so the values go out with the connection.
        /// </summary>
        public void SetAuth(string userId)
        {
            NickName = userId;
            AuthValues = new AuthenticationValues(userId);
        }

        /// <summary>
        /// The nickname is taken from the given values' UserId.
        /// </summary>
        public void SetAuth(AuthenticationValues authValues)
        {
            AuthValues = authValues;
            NickName = authValues.UserId;
        }

        /// <summary>
        /// Connects through the EU region's master server. The bool only says whether the attempt
        /// was started; PhotonRoomHandler learns the outcome from state changes.
        /// </summary>
        public bool Connect()
        {
            return base.ConnectToRegionMaster("EU");
        }

        /// <summary>
        /// Connection callbacks are left empty; progress is tracked through StateChanged in
        /// PhotonRoomHandler instead.
        /// </summary>
        void IConnectionCallbacks.OnConnectedToMaster()
        {
        }

        public void OnConnected()
        {
            
        }

        public void OnDisconnected(DisconnectCause cause)
        {
            
        }

        public void OnRegionListReceived(RegionHandler regionHandler)
        {
            
        }

        public void OnCustomAuthenticationResponse(System.Collections.Generic.Dictionary<string, object> data)
        {
            
        }

        public void OnCustomAuthenticationFailed(string debugMessage)
        {
            
        }
        
        /// <summary>
        /// Broadcasts a ReadyPhotonEvent to everyone in the room, the sender included.
        /// </summary>
        public void SendReadySignal()
        {
            Events.ReadyPhotonEvent readyPhotonEvent = new Events.ReadyPhotonEvent();
            SendMessageToAll(readyPhotonEvent);
        }

        /// <summary>
        /// TargetActors limits delivery to the one actor playerNr; DoNotCache means a player who
        /// joins later never receives the event.
        /// </summary>
        public void SendMessageToPlayer(PhotonEvent photonEvent, int playerNr)
        {
            RaiseEventOptions options = new RaiseEventOptions
            {
                CachingOption = EventCaching.DoNotCache,
                Flags = WebFlags.Default,
                Receivers = ReceiverGroup.All,
                TargetActors = new[] { playerNr },
            };
            
            System.Diagnostics.Debug.WriteLine($"Sending event {photonEvent.EventId} to player {playerNr}");
            OpRaiseEvent(photonEvent.EventId, photonEvent.EventData.SerializedToString, options, SendOptions.SendReliable);
        }
        
        /// <summary>
        /// Sent reliably to everyone in the room, so the sender's own OnEvent also sees the
        /// message.
        /// </summary>
        public void SendMessageToAll(PhotonEvent photonEvent)
        {
            RaiseEventOptions options = new RaiseEventOptions
            {
                Receivers = ReceiverGroup.All
            };
            OpRaiseEvent(photonEvent.EventId, photonEvent.EventData.SerializedToString, options, SendOptions.SendReliable);
        }
        
        /// <summary>
        /// Runs on the service loop's thread. Every received event is forwarded, Photon's own event
        /// codes included, so listeners must filter on the code; the payload is turned back into a
        /// message through its string form.
        /// </summary>
        public override void OnEvent(EventData photonEvent)
        {
            base.OnEvent(photonEvent);

            OnReceiveEvent?.Invoke(photonEvent.Code, photonEvent.Sender, photonEvent.CustomData != null ? NetworkMessage.FromString(photonEvent.CustomData.ToString()) : null);
        }
    }
}
