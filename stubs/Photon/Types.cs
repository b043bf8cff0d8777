// Stand-in for the realtime client SDK (no registry serves it): the plain types, enums and
// option classes that Nest.Photon passes to the client. Written from Nest.Photon's own calls.

namespace Photon.Realtime
{
    public enum ClientState
    {
        Disconnected,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        Authenticated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        DisconnectingFromNameServer,
        DisconnectingFromMasterServer,
        ConnectingToGameServer,
        ConnectedToGameServer,
        DisconnectingFromGameServer
    }

    public enum DisconnectCause { DisconnectByClientLogic }

    public enum LobbyType { Default }

    public enum MatchmakingMode { FillRoom }

    public enum ReceiverGroup { Others, All, MasterClient }

    public enum EventCaching { DoNotCache }

    /// <summary>
    /// Told of the client's connection steps; register with LoadBalancingClient.AddCallbackTarget.
    /// </summary>
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }
    }

    /// <summary>
    /// The stand-in service has a single region, so there is nothing to list.
    /// </summary>
    public class RegionHandler
    {
    }

    public class TypedLobby
    {
        public string Name { get; }

        /// <summary>The stand-in has one kind of lobby, so the type is not kept.</summary>
        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
        }
    }

    public class RoomOptions
    {
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        /// <summary>0 means no limit.</summary>
        public byte MaxPlayers { get; set; }
        public bool CleanupCacheOnLeave { get; set; }
    }

    public class EnterRoomParams
    {
        public string RoomName { get; set; }
        public RoomOptions RoomOptions { get; set; }
        public bool CreateIfNotExists { get; set; }
        public bool RejoinOnly { get; set; }
    }

    public class OpJoinRandomRoomParams
    {
        public MatchmakingMode MatchingType { get; set; }
        /// <summary>0 matches a room of any size.</summary>
        public byte ExpectedMaxPlayers { get; set; }
    }

    public class WebFlags
    {
        public static readonly WebFlags Default = new WebFlags();
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
        /// <summary>When set, only these actors receive the event, whatever Receivers says.</summary>
        public int[] TargetActors { get; set; }
        public EventCaching CachingOption { get; set; }
        public WebFlags Flags { get; set; }
    }
}

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// An event as a receiver gets it: its code, the sender's actor number and the content.
    /// </summary>
    public class EventData
    {
        public byte Code { get; set; }
        public int Sender { get; set; }
        public object CustomData { get; set; }
    }

    /// <summary>
    /// The stand-in delivers every event in order within the process, so every send is reliable.
    /// </summary>
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}
