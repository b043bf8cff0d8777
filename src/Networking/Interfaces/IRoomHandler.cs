/*
 * Seven operations run asynchronously and report a NetworkResult with Success and Info, while
 * SetAuth, LockRoom, TakeOwnership, SetMaxPlayers and DisconnectFromRoom return nothing. The
 * properties report where the client stands, and the example calls SetAuth before ConnectToMaster.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nest.Networking.Interfaces
{
    /// <summary>
    /// Connects the game to a multiplayer service and moves it through lobbies and rooms.
    /// </summary>
    public interface IRoomHandler
    {
        MasterServerStatus ServerStatus { get; }
        RoomStatus RoomStatus { get; }
        bool IsAuthenticated { get; }
        List<int> PlayerIds { get; }
        bool IsHost { get; }

        void SetAuth(string userId);
        Task<NetworkResult> ConnectToMaster();
        Task<NetworkResult> DisconnectFromMaster();
        Task<NetworkResult> CreateLobby(string roomName, string password = "");
        /// <summary>
        /// maxPlayers defaults to 2, a two-player room.
        /// </summary>
        Task<NetworkResult> JoinOrCreateRandomRoom(byte maxPlayers = 2);
        Task<NetworkResult> JoinOrCreateRoom(string roomName, string password = "");
        Task<NetworkResult> CreateRoom(string roomName, string password = "");
        Task<NetworkResult> ConnectToRoom(string roomName, string password = "");
        void LockRoom();
        void TakeOwnership();
        void SetMaxPlayers(int count);
        void DisconnectFromRoom(string reason = "Leave");
    }
}
