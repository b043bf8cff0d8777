/*
 * Checks the game messages that pass between a host and a guest. The first three tests start from
 * Handlers.HostAndGuest, attach OnReceiveEvent handlers or build a PhotonClientActor, and send.
 * They then block in Handlers.WaitUntil until the expected events are in before asserting. The
 * last test connects nothing and feeds hand-made EventData straight to the host client's OnEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Nest.Core.Domain;
using Nest.Networking.Messages;
using Nest.Photon.Events;
using Xunit;

namespace Nest.Photon.Tests
{
    public class EventTests
    {
        [Fact]
        public async Task ReadySignalReachesEveryPlayer()
        {
            (PhotonRoomHandler host, PhotonRoomHandler guest) = await Handlers.HostAndGuest();
            // Concurrent queues, since event handlers fill them while the test polls their counts.
            ConcurrentQueue<(byte code, int sender, NetworkMessage message)> atHost = new(), atGuest = new();
            host.PhotonClient.OnReceiveEvent += (code, sender, message) => atHost.Enqueue((code, sender, message));
            guest.PhotonClient.OnReceiveEvent += (code, sender, message) => atGuest.Enqueue((code, sender, message));

            // The guest's own handler counts too: the signal is expected at every player, its
            // sender included.
            guest.PhotonClient.SendReadySignal();

            Handlers.WaitUntil(() => atHost.Count == 1 && atGuest.Count == 1);
            foreach ((byte code, int sender, NetworkMessage message) in atHost.Concat(atGuest))
            {
                Assert.Equal(CustomEventCode.ReadySignal, code);
                Assert.Equal(guest.PhotonClient.PlayerNr, sender);
                Assert.IsType<ReadyMessage>(message);
            }
        }

        [Fact]
        public async Task AskedPlayersAnswerReachesTheGame()
        {
            (PhotonRoomHandler host, PhotonRoomHandler guest) = await Handlers.HostAndGuest();
            Player player = new Player { Name = "guest" };
            (Player player, int actionId, object[] parameters)? heard = null;
            Context context = new Context { OnPlayerAction = (p, actionId, parameters) => heard = (p, actionId, parameters) };
            // The actor runs on the host's client and speaks for the guest, so requests go to the
            // guest's player number and answers come back through context.OnPlayerAction into
            // heard.
            PhotonClientActor actor = new PhotonClientActor(context, player, host.PhotonClient, guest.PhotonClient.PlayerNr, isHost: true);

            RequestActionMessage asked = null;
            guest.PhotonClient.OnReceiveEvent += (code, sender, message) =>
            {
                if (code != CustomEventCode.Request) return;
                asked = (RequestActionMessage)message;
                PlayerAction chosen = asked.Actions[1];
                // Answers with the second action's Id and the request's Id, replying only to the
                // sender.
                guest.PhotonClient.SendMessageToPlayer(new ResponsePhotonEvent(asked.Id, chosen.Id, new object[] { "north", 3 }), sender);
            };

            // A response to no request makes the actor throw; the host must still hear the real one.
            guest.PhotonClient.SendMessageToPlayer(new ResponsePhotonEvent(-1, 1, new object[0]), host.PhotonClient.PlayerNr);
            // Worked through: the guest picks index 1, move with Id 7, so heard should hold the
            // guest Player, 7, and north and 3.
            actor.OnRequestAction(new List<PlayerAction> { new PlayerAction { Id = 4, Name = "stay" }, new PlayerAction { Id = 7, Name = "move" } });

            Handlers.WaitUntil(() => heard != null);
            Assert.Equal(new[] { "stay", "move" }, asked.Actions.Select(a => a.Name));
            Assert.Same(player, heard.Value.player);
            Assert.Equal(7, heard.Value.actionId);
            // Compared by text, which holds whether the parameters come back as a string and an
            // int or as JSON values.
            Assert.Equal(new[] { "north", "3" }, heard.Value.parameters.Select(p => p.ToString()));
        }

        [Fact]
        public async Task OnlyTheHostSharesResults()
        {
            (PhotonRoomHandler host, PhotonRoomHandler guest) = await Handlers.HostAndGuest();
            ConcurrentQueue<string> shared = new ConcurrentQueue<string>();
            guest.PhotonClient.OnReceiveEvent += (code, sender, message) =>
            {
                if (code == CustomEventCode.Result) shared.Enqueue(((ResultMessage)message).Result.Description);
            };
            Context context = new Context();
            // Built with isHost false, this actor must not share its results.
            PhotonClientActor atGuest = new PhotonClientActor(context, new Player { Name = "host" }, guest.PhotonClient, host.PhotonClient.PlayerNr, isHost: false);
            PhotonClientActor atHost = new PhotonClientActor(context, new Player { Name = "guest" }, host.PhotonClient, guest.PhotonClient.PlayerNr, isHost: true);

            // Sent first, so it would arrive before the host's results if it were sent at all.
            atGuest.ReceiveResults(new List<Result> { new Result { Description = "not shared" } });
            atHost.ReceiveResults(new List<Result> { new Result { Description = "guest wins" }, new Result { Description = "host loses" } });

            Handlers.WaitUntil(() => shared.Contains("host loses"));
            // Exactly the host's two results, in the order sent; anything from the guest-side
            // actor would make this fail.
            Assert.Equal(new[] { "guest wins", "host loses" }, shared);
        }

        [Fact]
        public void ResponsesFromOtherPlayersOrToUnknownRequestsAreRefused()
        {
            PhotonRoomHandler host = new PhotonRoomHandler(Handlers.NewSettings());
            bool heard = false;
            Context context = new Context { OnPlayerAction = (p, actionId, parameters) => heard = true };
            new PhotonClientActor(context, new Player { Name = "guest" }, host.PhotonClient, 2, isHost: true);
            // Builds a raw response event from the given sender to request -1, which no message Id
            // can be since Ids count up from 1. CustomData is the message's JSON text.
            EventData Response(int sender) => new EventData
            {
                Code = CustomEventCode.Response,
                Sender = sender,
                CustomData = new ResponsePhotonEvent(-1, 1, new object[0]).EventData.SerializedToString,
            };

            // Player 3 is not the actor's player, so the response is dropped quietly, with no
            // callback and no exception.
            host.PhotonClient.OnEvent(Response(3));
            Assert.False(heard);
            // From player 2 the same response passes the sender check and fails on the unknown
            // request.
            Assert.Throws<InvalidOperationException>(() => host.PhotonClient.OnEvent(Response(2)));
        }
    }
}
