/*
 * Drives Photon connection and room setup behind an async interface and mirrors the client's state
 * into ServerStatus, RoomStatus and IsAuthenticated. Progress comes mostly from the StateChanged
 * handler: each async operation sends a Photon request, then polls one of these properties on a
 * thread-pool task until the handler sets the awaited value or 10 seconds pass. ConnectToMaster
 * has to succeed first, because the join and create methods fail with "not connected" unless
 * ServerStatus is Connected or the client is already in a room. Results carry the client's state
 * name in Info, prefixed with Timeout when the wait ran out.
 */
using System.Threading.Tasks;
using Nest.Core.Logging;
using Nest.Networking;
using Nest.Networking.Interfaces;
using Photon.Realtime;

namespace Nest.Photon
{
    public class PhotonRoomHandler : IRoomHandler
    {
        /// <summary>
        /// Milliseconds each wait loop allows, measured from a start time taken inside each
        /// operation (10000 ms = 10 s).
        /// </summary>
        private const int Timeout = 10000;

        /// <summary>
        /// Written both by the state handler on the service thread and by the operations below on
        /// thread-pool tasks; the wait loops read it.
        /// </summary>
        public MasterServerStatus ServerStatus { get; private set; }
        public RoomStatus RoomStatus { get; private set; }
        /// <summary>
        /// Only the Authenticating state clears this, so it stays true through all later states
        /// until authentication starts again.
        /// </summary>
        public bool IsAuthenticated { get; private set; }
        public System.Collections.Generic.List<int> PlayerIds => PhotonClient.PlayerIds;
        public bool IsHost => PhotonClient.IsHost;

        public PhotonClient PhotonClient { get; }

        public PhotonRoomHandler(PhotonSettings settings)
        {
            PhotonClient = new PhotonClient(settings.PhotonAppId, settings.AppVersion);
            // Subscribed before any connect call, so no state change is missed.
            PhotonClient.StateChanged += PhotonClientOnStateChanged;

            ServerStatus = MasterServerStatus.NotConnected;
            RoomStatus = RoomStatus.NotInRoom;
        }

        /// <summary>
        /// Maps Photon client states onto the three status properties; a state not listed here
        /// leaves all of them unchanged. JoinedLobby counts as Joined, which is what CreateLobby
        /// waits for.
        /// </summary>
        private void PhotonClientOnStateChanged(ClientState previous, ClientState current)
        {
            Logger.Log($"State changed from {previous} to {current}");

            switch (current)
            {
                case ClientState.Authenticating:
                    IsAuthenticated = false;
                    break;

                case ClientState.Authenticated:
                    IsAuthenticated = true;
                    break;

                case ClientState.JoiningLobby:
                case ClientState.Joining:
                    RoomStatus = RoomStatus.Connecting;
                    break;

                case ClientState.JoinedLobby:
                case ClientState.Joined:
                    RoomStatus = RoomStatus.Joined;
                    break;

                // Leaving a room reports Failed, the same value DisconnectFromRoom sets up front.
                case ClientState.Leaving:
                    RoomStatus = RoomStatus.Failed;
                    break;

                // Entering a room moves the client from the master server to a game server, so
                // ServerStatus passes through Disconnected and Connecting before
                // ConnectedToGameServer makes it Connected again.
                case ClientState.DisconnectingFromMasterServer:
                case ClientState.DisconnectingFromGameServer:
                case ClientState.Disconnecting:
                case ClientState.Disconnected:
                case ClientState.DisconnectingFromNameServer:
                    ServerStatus = MasterServerStatus.Disconnected;
                    break;

                case ClientState.ConnectedToGameServer:
                case ClientState.ConnectedToMasterServer:
                    ServerStatus = MasterServerStatus.Connected;
                    break;

                case ClientState.ConnectingToGameServer:
                case ClientState.ConnectingToMasterServer:
                case ClientState.ConnectingToNameServer:
                case ClientState.ConnectedToNameServer:
                    ServerStatus = MasterServerStatus.Connecting;
                    break;
            }
        }

        public void SetAuth(string userId)
        {
            PhotonClient.SetAuth(userId);
        }

        public void SetAuth(AuthenticationValues authValues)
        {
            PhotonClient.SetAuth(authValues);
        }

        /// <summary>
        /// Example: if StateChanged reports ConnectedToMasterServer 2 s after the start, the loop
        /// ends and the result has Success true and no Info; with no such report the loop gives up
        /// after 10000 ms and Info names the client state.
        /// </summary>
        public async Task<NetworkResult> ConnectToMaster()
        {
            // Set before the task starts so a caller checking right after the call sees Connecting
            // instead of an old value; a refused connect puts the old value back.
            MasterServerStatus previous = ServerStatus;
            ServerStatus = MasterServerStatus.Connecting;
            // new Task plus Start runs the body on the thread pool, so the waiting loop does not
            // occupy the caller's thread.
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                bool success = PhotonClient.Connect();
                if (!success)
                {
                    ServerStatus = previous;
                    return new NetworkResult { Success = false, Info = "Failed to connect to name server" };
                }

                // Taken after Connect returns, so the 10000 ms covers only the wait for the state
                // change.
                System.DateTime start = System.DateTime.Now;

                // Checks continuously with no delay; the value changes only when the service loop
                // delivers a state change.
                while (ServerStatus != MasterServerStatus.Connected)
                {
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        // Success is read again here, so a connection reported right at the limit
                        // still counts as true.
                        return new NetworkResult { Success = ServerStatus == MasterServerStatus.Connected, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }

                return new NetworkResult { Success = ServerStatus == MasterServerStatus.Connected };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Marks the status Disconnected right after asking Photon to disconnect, without waiting
        /// for the state change, and reports success in every case.
        /// </summary>
        public async Task<NetworkResult> DisconnectFromMaster()
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                PhotonClient.Disconnect(DisconnectCause.DisconnectByClientLogic);
                ServerStatus = MasterServerStatus.Disconnected;
                return new NetworkResult { Success = true, Info = "Disconnected by client" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Joins a Photon lobby named roomName, not a room; success means StateChanged reached
        /// JoinedLobby. Being in a lobby or room already counts as success and sends no request.
        /// </summary>
        public async Task<NetworkResult> CreateLobby(string roomName, string password = "")
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                if (PhotonClient.InLobby || PhotonClient.InRoom)
                {
                    return new NetworkResult { Success = true, Info = "Already in a lobby" };
                }

                if (ServerStatus != MasterServerStatus.Connected)
                {
                    return new NetworkResult { Success = false, Info = "Client is not connected to master server" };
                }

                RoomStatus = RoomStatus.Connecting;

                PhotonClient.OpJoinLobby(new TypedLobby(roomName, LobbyType.Default));

                System.DateTime start = System.DateTime.Now;

                while (RoomStatus != RoomStatus.Joined)
                {
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        // A timeout here also marks the master connection Disconnected, so later
                        // join calls fail their connection check until a state change sets it
                        // again.
                        ServerStatus = MasterServerStatus.Disconnected;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }
                return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"{PhotonClient.State}" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Matches into a room of capacity maxPlayers, creating one with that capacity when none is
        /// found.
        /// </summary>
        public async Task<NetworkResult> JoinOrCreateRandomRoom(byte maxPlayers = 2)
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                if (PhotonClient.CurrentRoom != null)
                {
                    return new NetworkResult { Success = true, Info = "Already in room" };
                }

                if (ServerStatus != MasterServerStatus.Connected)
                {
                    return new NetworkResult { Success = false, Info = "Client is not connected to master server" };
                }

                RoomStatus = RoomStatus.Connecting;

                System.DateTime start = System.DateTime.Now;

                // ExpectedMaxPlayers restricts matching to rooms whose MaxPlayers equals
                // maxPlayers.
                OpJoinRandomRoomParams opJoinRandomRoomParams = new OpJoinRandomRoomParams()
                {
                    MatchingType = MatchmakingMode.FillRoom,
                    ExpectedMaxPlayers = maxPlayers,
                };

                // The created room gets the same capacity, so later calls with the same maxPlayers
                // can match it; CleanupCacheOnLeave drops a player's cached events when they
                // leave.
                EnterRoomParams enterRoomParams = new EnterRoomParams
                {
                    CreateIfNotExists = true,
                    RejoinOnly = false,
                    RoomOptions = new RoomOptions
                    {
                        CleanupCacheOnLeave = true,
                        MaxPlayers = maxPlayers
                    }
                };
                
                // Retries while the request cannot be sent, for instance in a client state that
                // does not allow it, logging each attempt; the retries use up the same 10000 ms
                // budget as the wait that follows, since both measure from one start time.
                while (!PhotonClient.OpJoinRandomOrCreateRoom(opJoinRandomRoomParams, enterRoomParams))
                {
                    Logger.Log($"Attempt of joining room failed. Current state: {PhotonClient.State}. Retrying...");
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        RoomStatus = RoomStatus.Failed;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }
                Logger.Log($"Attempting to join room");

                // Ends as soon as RoomStatus is Joined or a current room exists. Example: if
                // CurrentRoom appears before the Joined state change is seen, the loop still stops
                // and the block below sets Joined.
                while (RoomStatus != RoomStatus.Joined && PhotonClient.CurrentRoom == null)
                {
                    Logger.Log($"Is connected to room: {PhotonClient.CurrentRoom != null}");
                    Logger.Log($"Is connected to lobby: {PhotonClient.CurrentLobby != null}");
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        RoomStatus = RoomStatus.Failed;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }

                if (PhotonClient.CurrentRoom != null)
                {
                    RoomStatus = RoomStatus.Joined;
                   
                    // A player count of 1 means the local player is alone in the room, so it takes
                    // the master client role that IsHost checks.
                    if (PhotonClient.CurrentRoom.PlayerCount == 1)
                    {
                        PhotonClient.CurrentRoom.SetMasterClient(PhotonClient.LocalPlayer);
                    }
                }
                return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"{PhotonClient.State}" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Hides the current room from matchmaking and lobby listings and closes it to new joins;
        /// the client must be in a room.
        /// </summary>
        public void LockRoom()
        {
            PhotonClient.CurrentRoom.IsVisible = false;
            PhotonClient.CurrentRoom.IsOpen = false;
        }

        /// <summary>
        /// Makes the local player the master client, the role IsHost compares against.
        /// </summary>
        public void TakeOwnership()
        {
            PhotonClient.CurrentRoom.SetMasterClient(PhotonClient.LocalPlayer);
        }

        /// <summary>
        /// Capacity becomes the current player count with a floor of 2: 1 player gives 2, 3 players
        /// give 3.
        /// </summary>
        public void SetMaxPlayers(int count)
        {
            PhotonClient.CurrentRoom.MaxPlayers = (byte)System.Math.Max(2, PhotonClient.CurrentRoom.PlayerCount);
        }

        /// <summary>
        /// Joins roomName if it exists or creates it open and visible; success means StateChanged
        /// reached Joined before the timeout.
        /// </summary>
        public async Task<NetworkResult> JoinOrCreateRoom(string roomName, string password = "")
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                if (PhotonClient.CurrentRoom != null)
                {
                    return new NetworkResult { Success = true, Info = "Already in room" };
                }

                if (ServerStatus != MasterServerStatus.Connected)
                {
                    return new NetworkResult { Success = false, Info = "Client is not connected to master server" };
                }

                // Set before the request so the wait loop below does not end at once because of an
                // old Joined value, from a lobby or an earlier room.
                RoomStatus = RoomStatus.Connecting;

                PhotonClient.OpJoinOrCreateRoom(new EnterRoomParams
                {
                    CreateIfNotExists = true,
                    RoomName = roomName,
                    RoomOptions = new RoomOptions
                    {
                        IsOpen = true,
                        IsVisible = true
                    }
                });

                System.DateTime start = System.DateTime.Now;

                while (RoomStatus != RoomStatus.Joined)
                {
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        // As in CreateLobby, a timeout marks the master connection Disconnected.
                        ServerStatus = MasterServerStatus.Disconnected;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }
                return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"{PhotonClient.State}" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Success needs the server to create roomName and the client to reach Joined within the
        /// timeout.
        /// </summary>
        public async Task<NetworkResult> CreateRoom(string roomName, string password = "")
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                if (PhotonClient.CurrentRoom != null)
                {
                    return new NetworkResult { Success = true, Info = "Already in room" };
                }

                if (ServerStatus != MasterServerStatus.Connected)
                {
                    return new NetworkResult { Success = false, Info = "Client is not connected to master server" };
                }

                RoomStatus = RoomStatus.Connecting;

                PhotonClient.OpCreateRoom(new EnterRoomParams
                {
                    CreateIfNotExists = true,
                    RoomName = roomName,
                    RoomOptions = new RoomOptions
                    {
                        IsOpen = true,
                        IsVisible = true
                    }
                });

                System.DateTime start = System.DateTime.Now;

                while (RoomStatus != RoomStatus.Joined)
                {
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        ServerStatus = MasterServerStatus.Disconnected;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }
                return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"{PhotonClient.State}" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// Joins an existing room only, since CreateIfNotExists is false.
        /// </summary>
        public async Task<NetworkResult> ConnectToRoom(string roomName, string password = "")
        {
            Task<NetworkResult> task = new Task<NetworkResult>(() =>
            {
                if (PhotonClient.CurrentRoom != null)
                {
                    return new NetworkResult { Success = true, Info = "Already in room" };
                }

                if (ServerStatus != MasterServerStatus.Connected)
                {
                    return new NetworkResult { Success = false, Info = "Client is not connected to master server" };
                }

                RoomStatus = RoomStatus.Connecting;

                PhotonClient.OpJoinRoom(new EnterRoomParams
                {
                    CreateIfNotExists = false,
                    RoomName = roomName
                });

                System.DateTime start = System.DateTime.Now;

                while (RoomStatus != RoomStatus.Joined)
                {
                    double time = System.DateTime.Now.Subtract(start).TotalMilliseconds;
                    if (time > Timeout)
                    {
                        ServerStatus = MasterServerStatus.Disconnected;
                        return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"Timeout ({PhotonClient.State})" };
                    }
                }
                return new NetworkResult { Success = RoomStatus == RoomStatus.Joined, Info = $"{PhotonClient.State}" };
            });
            task.Start();
            return await task;
        }

        /// <summary>
        /// RoomStatus turns Failed before the leave request is sent, so it no longer reads Joined
        /// while leaving. Passing true asks Photon to make the player inactive in the room rather
        /// than remove them outright.
        /// </summary>
        public void DisconnectFromRoom(string reason = "Leave")
        {
            RoomStatus = RoomStatus.Failed;
            PhotonClient.OpLeaveRoom(true, false);
        }
    }
}
