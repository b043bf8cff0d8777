// Stand-in for the realtime client SDK (no registry serves it): the client, talking to the
// in-process GameService. An accepted operation returns true and sets its in-progress State at
// once; its outcome comes on a later Service() call, as do the events sent to this client.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        /// <summary>
        /// Guards state, the pending outcome, the inbox and the callback targets; never held while
        /// calling back.
        /// </summary>
        private readonly object sync = new object();
        private readonly List<IConnectionCallbacks> callbackTargets = new List<IConnectionCallbacks>();
        private readonly Queue<EventData> inbox = new Queue<EventData>();
        private ClientState state = ClientState.Disconnected;
        private Action pendingOutcome;

        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string NickName { get; set; }
        public AuthenticationValues AuthValues { get; set; }
        public Player LocalPlayer { get; }
        public Room CurrentRoom { get; private set; }
        public TypedLobby CurrentLobby { get; private set; }
        public bool InLobby => CurrentLobby != null;
        public bool InRoom => CurrentRoom != null;

        public ClientState State
        {
            get { lock (sync) return state; }
        }

        /// <summary>Raised with the previous and the new state.</summary>
        public event Action<ClientState, ClientState> StateChanged;

        public LoadBalancingClient()
        {
            LocalPlayer = new Player(this);
        }

        public void AddCallbackTarget(object target)
        {
            lock (sync) callbackTargets.Add((IConnectionCallbacks)target);
        }

        public void RemoveCallbackTarget(object target)
        {
            lock (sync) callbackTargets.Remove((IConnectionCallbacks)target);
        }

        public bool ConnectToRegionMaster(string region)
        {
            return Begin(s => s == ClientState.Disconnected, ClientState.ConnectingToNameServer, () =>
            {
                SetState(ClientState.ConnectedToNameServer);
                Notify(c => c.OnConnected());
                SetState(ClientState.Authenticating);
                SetState(ClientState.Authenticated);
                SetState(ClientState.ConnectingToMasterServer);
                SetState(ClientState.ConnectedToMasterServer);
                Notify(c => c.OnConnectedToMaster());
            });
        }

        public void Disconnect(DisconnectCause cause)
        {
            Begin(s => s != ClientState.Disconnected, ClientState.Disconnecting, () =>
            {
                LeaveCurrentRoom();
                CurrentLobby = null;
                SetState(ClientState.Disconnected);
                Notify(c => c.OnDisconnected(cause));
            });
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            return Begin(IsOnMasterServer, ClientState.JoiningLobby, () =>
            {
                CurrentLobby = lobby;
                SetState(ClientState.JoinedLobby);
            });
        }

        public bool OpCreateRoom(EnterRoomParams enterRoomParams)
        {
            return EnterRoom(rooms => GameService.Create(rooms, enterRoomParams.RoomName, enterRoomParams.RoomOptions));
        }

        public bool OpJoinRoom(EnterRoomParams enterRoomParams)
        {
            return EnterRoom(rooms => GameService.Join(rooms, enterRoomParams.RoomName));
        }

        public bool OpJoinOrCreateRoom(EnterRoomParams enterRoomParams)
        {
            return EnterRoom(rooms => GameService.JoinOrCreate(rooms, enterRoomParams.RoomName, enterRoomParams.RoomOptions));
        }

        public bool OpJoinRandomOrCreateRoom(OpJoinRandomRoomParams joinRandomParams, EnterRoomParams createParams)
        {
            return EnterRoom(rooms => GameService.JoinRandomOrCreate(rooms, joinRandomParams.ExpectedMaxPlayers, createParams.RoomOptions));
        }

        /// <summary>
        /// The stand-in keeps no event cache and no inactive players, so neither flag changes
        /// anything: a player who leaves is gone from the room.
        /// </summary>
        public bool OpLeaveRoom(bool cleanUp, bool becomeInactive)
        {
            return Begin(s => s == ClientState.Joined, ClientState.Leaving, () =>
            {
                LeaveCurrentRoom();
                SetState(ClientState.ConnectedToMasterServer);
            });
        }

        /// <summary>
        /// Queues the event for each receiver's next Service(): TargetActors when set, else the
        /// Receivers group.
        /// </summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            Room room = CurrentRoom;
            if (room == null) return false;
            lock (GameService.Sync)
            {
                foreach (Player player in room.players.Values)
                {
                    bool receives = raiseEventOptions.TargetActors != null
                        ? Array.IndexOf(raiseEventOptions.TargetActors, player.ActorNumber) >= 0
                        : raiseEventOptions.Receivers == ReceiverGroup.All
                          || (raiseEventOptions.Receivers == ReceiverGroup.Others && player != LocalPlayer)
                          || (raiseEventOptions.Receivers == ReceiverGroup.MasterClient && player.ActorNumber == room.masterClientId);
                    if (!receives) continue;
                    EventData data = new EventData { Code = eventCode, Sender = LocalPlayer.ActorNumber, CustomData = customEventContent };
                    lock (player.Client.sync) player.Client.inbox.Enqueue(data);
                }
            }
            return true;
        }

        /// <summary>
        /// Completes the operation in progress, then hands over the events received, one at a time
        /// in the order they were sent, so an event whose handler throws is the only one lost.
        /// </summary>
        public void Service()
        {
            Action outcome;
            lock (sync)
            {
                outcome = pendingOutcome;
                pendingOutcome = null;
            }
            outcome?.Invoke();
            while (true)
            {
                EventData data;
                lock (sync)
                {
                    if (!inbox.TryDequeue(out data)) return;
                }
                OnEvent(data);
            }
        }

        public virtual void OnEvent(EventData photonEvent)
        {
        }

        private static bool IsOnMasterServer(ClientState s)
        {
            return s == ClientState.ConnectedToMasterServer || s == ClientState.JoinedLobby;
        }

        /// <summary>
        /// Room operations leave the lobby; on failure the client is back on the master server.
        /// </summary>
        private bool EnterRoom(Func<List<Room>, Room> pickRoom)
        {
            return Begin(IsOnMasterServer, ClientState.Joining, () =>
            {
                CurrentLobby = null;
                Room room;
                lock (GameService.Sync)
                {
                    room = pickRoom(GameService.Rooms(this));
                    room?.Add(LocalPlayer);
                }
                CurrentRoom = room;
                SetState(room != null ? ClientState.Joined : ClientState.ConnectedToMasterServer);
            });
        }

        /// <summary>
        /// Takes the local player out of its room; an empty room is removed from the service.
        /// </summary>
        private void LeaveCurrentRoom()
        {
            Room room = CurrentRoom;
            if (room == null) return;
            lock (GameService.Sync)
            {
                room.Remove(LocalPlayer);
                if (room.players.Count == 0) GameService.Rooms(this).Remove(room);
            }
            CurrentRoom = null;
        }

        /// <summary>
        /// Accepts an operation when the current state allows it: sets the in-progress state and
        /// keeps the outcome for the next Service() call.
        /// </summary>
        private bool Begin(Func<ClientState, bool> allowed, ClientState inProgress, Action outcome)
        {
            ClientState previous;
            lock (sync)
            {
                if (!allowed(state)) return false;
                previous = state;
                state = inProgress;
                pendingOutcome = null;
            }
            StateChanged?.Invoke(previous, inProgress);
            lock (sync)
            {
                if (state == inProgress) pendingOutcome = outcome;
            }
            return true;
        }

        private void SetState(ClientState next)
        {
            ClientState previous;
            lock (sync)
            {
                previous = state;
                state = next;
            }
            StateChanged?.Invoke(previous, next);
        }

        private void Notify(Action<IConnectionCallbacks> call)
        {
            IConnectionCallbacks[] targets;
            lock (sync) targets = callbackTargets.ToArray();
            foreach (IConnectionCallbacks target in targets)
            {
                call(target);
            }
        }
    }
}
