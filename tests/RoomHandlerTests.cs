/*
 * Integration tests that run PhotonRoomHandler against the Photon service through the Handlers
 * helpers. Clients in one test share one settings object so they can meet in the same rooms. Each
 * step is checked through the NetworkResult's Success and Info, the handler's status properties,
 * host flags and player lists.
 */
using System;
using System.Threading.Tasks;
using Nest.Networking;
using Photon.Realtime;
using Xunit;

namespace Nest.Photon.Tests
{
    public class RoomHandlerTests
    {
        [Fact]
        public async Task ConnectsOnceAndDisconnects()
        {
            PhotonRoomHandler handler = await Handlers.Connect(Handlers.NewSettings(), "alice");
            Assert.Equal(MasterServerStatus.Connected, handler.ServerStatus);
            Assert.True(handler.IsAuthenticated);

            // A second ConnectToMaster on a handler that is already connected is expected to fail
            // with the name-server message and leave ServerStatus at Connected.
            NetworkResult again = await handler.ConnectToMaster();
            Assert.False(again.Success);
            Assert.Equal("Failed to connect to name server", again.Info);
            Assert.Equal(MasterServerStatus.Connected, handler.ServerStatus);

            Assert.True((await handler.DisconnectFromMaster()).Success);
            Assert.Equal(MasterServerStatus.Disconnected, handler.ServerStatus);
        }

        [Fact]
        public async Task RoomAndLobbyOperationsNeedTheMasterServer()
        {
            // The handler is built but never connected, so each room and lobby operation below
            // should fail with the same text.
            PhotonRoomHandler handler = new PhotonRoomHandler(Handlers.NewSettings());
            Func<Task<NetworkResult>>[] operations =
            {
                () => handler.CreateLobby("main"),
                () => handler.JoinOrCreateRandomRoom(),
                () => handler.JoinOrCreateRoom("table"),
                () => handler.CreateRoom("table"),
                () => handler.ConnectToRoom("table"),
            };
            // Operations are awaited one at a time, and each must report the not-connected Info
            // rather than throw.
            foreach (Func<Task<NetworkResult>> operation in operations)
            {
                NetworkResult result = await operation();
                Assert.False(result.Success);
                Assert.Equal("Client is not connected to master server", result.Info);
            }
        }

        [Fact]
        public async Task JoinsALobbyThenARoomFromIt()
        {
            PhotonRoomHandler handler = await Handlers.Connect(Handlers.NewSettings(), "alice");
            Assert.True((await handler.CreateLobby("main")).Success);
            Assert.Equal(RoomStatus.Joined, handler.RoomStatus);

            // Joining a room from the lobby leaves this client as its only member, so PlayerIds
            // holds just its own PlayerNr.
            Assert.True((await handler.JoinOrCreateRoom("table")).Success);
            Assert.Equal(new[] { handler.PhotonClient.PlayerNr }, handler.PlayerIds);
        }

        [Fact]
        public async Task MatchmakingSharesARoomTheHostControls()
        {
            PhotonSettings settings = Handlers.NewSettings();
            PhotonRoomHandler first = await Handlers.Connect(settings, "first");
            PhotonRoomHandler second = await Handlers.Connect(settings, "second");
            PhotonRoomHandler third = await Handlers.Connect(settings, "third");

            // Rooms of three, so the room still has space when it is locked.
            Assert.True((await first.JoinOrCreateRandomRoom(3)).Success);
            Assert.True((await second.JoinOrCreateRandomRoom(3)).Success);
            // Both matchmade clients must see the same two ids, with the room's creator as host.
            Assert.Equal(2, first.PlayerIds.Count);
            Assert.Equal(first.PlayerIds, second.PlayerIds);
            Assert.True(first.IsHost);
            Assert.False(second.IsHost);

            first.LockRoom();
            // After the lock, the test expects random matchmaking to put the third client alone in
            // a room of its own instead of the locked one.
            Assert.True((await third.JoinOrCreateRandomRoom(3)).Success);
            Assert.Equal(new[] { third.PhotonClient.PlayerNr }, third.PlayerIds);

            // Ownership moves to the guest, and both clients must see the change in IsHost.
            second.TakeOwnership();
            Assert.True(second.IsHost);
            Assert.False(first.IsHost);

            // First is no longer host here, and the test expects MaxPlayers to read 2 rather than
            // the 10 asked for.
            first.SetMaxPlayers(10);
            Assert.Equal(2, first.PhotonClient.CurrentRoom.MaxPlayers);
        }

        [Fact]
        public async Task NamedRoomsAreJoinedLeftAndJoinedAgain()
        {
            PhotonSettings settings = Handlers.NewSettings();
            PhotonRoomHandler owner = await Handlers.Connect(settings, "owner");
            PhotonRoomHandler visitor = await Handlers.Connect(settings, "visitor");
            Assert.True((await owner.CreateRoom("table")).Success);
            Assert.True((await visitor.ConnectToRoom("table")).Success);
            Assert.Equal(owner.PlayerIds, visitor.PlayerIds);

            visitor.DisconnectFromRoom();
            // RoomStatus reads Failed right after leaving, but the client reaches the master
            // server only later, so the state is polled before CurrentRoom is checked.
            Assert.Equal(RoomStatus.Failed, visitor.RoomStatus);
            Handlers.WaitUntil(() => visitor.PhotonClient.State == ClientState.ConnectedToMasterServer);
            Assert.Null(visitor.PhotonClient.CurrentRoom);
            // Once the visitor has gone, the owner's list holds only its own number.
            Assert.Equal(new[] { owner.PhotonClient.PlayerNr }, owner.PlayerIds);

            Assert.True((await visitor.ConnectToRoom("table")).Success);
            // The named room can be joined again after leaving, which brings the owner's count
            // back to 2.
            Assert.Equal(2, owner.PlayerIds.Count);

            PhotonRoomHandler stranger = await Handlers.Connect(settings, "stranger");
            // Asking for a room name that nobody created must fail.
            Assert.False((await stranger.ConnectToRoom("missing")).Success);
        }
    }
}
