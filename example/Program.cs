/*
 * Runs a host and a guest through one full exchange in this process, returning 0 when every step
 * succeeds and 1 at the first failed step or timeout. Room steps go through IRoomHandler and are
 * checked by Step. Game messages go through each handler's PhotonClient, whose OnReceiveEvent
 * handlers complete the TaskCompletionSource objects that Main awaits through Arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nest.Core.Domain;
using Nest.Networking;
using Nest.Networking.Interfaces;
using Nest.Networking.Messages;
using Nest.Photon.Events;

namespace Nest.Photon.Example
{
    /// <summary>
    /// Plays the game's part for a host and a guest on one machine, through the in-process
    /// service stand-in: they meet in a room, the guest signals ready, the host asks the guest to
    /// act and shares a result, then both leave.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main()
        {
            PhotonSettings settings = new PhotonSettings { PhotonAppId = "nest-example", AppVersion = "1.0" };
            PhotonRoomHandler hostHandler = new PhotonRoomHandler(settings);
            PhotonRoomHandler guestHandler = new PhotonRoomHandler(settings);
            IRoomHandler host = hostHandler;
            IRoomHandler guest = guestHandler;
            PhotonClient hostClient = hostHandler.PhotonClient;
            PhotonClient guestClient = guestHandler.PhotonClient;

            host.SetAuth("alice");
            guest.SetAuth("bob");
            // The || chain stops at the first failed step and Main returns 1. The host joins
            // first, so with no open room yet its random join creates one that the guest's random
            // join can then find.
            if (!Step("host connects", await host.ConnectToMaster())
                || !Step("guest connects", await guest.ConnectToMaster())
                || !Step("host joins a random room", await host.JoinOrCreateRandomRoom(2))
                || !Step("guest joins a random room", await guest.JoinOrCreateRandomRoom(2)))
            {
                return 1;
            }
            Print($"room players: {string.Join(", ", host.PlayerIds)}; host is player {hostClient.PlayerNr} (IsHost {host.IsHost}), guest is player {guestClient.PlayerNr} (IsHost {guest.IsHost})");

            // Each source carries one value from an event handler back to Main; TrySetResult turns
            // a repeated event into a no-op instead of an exception.
            TaskCompletionSource<int> ready = new TaskCompletionSource<int>();
            TaskCompletionSource<string> answered = new TaskCompletionSource<string>();
            TaskCompletionSource<string> shared = new TaskCompletionSource<string>();
            hostClient.OnReceiveEvent += (code, sender, message) =>
            {
                if (code == CustomEventCode.ReadySignal) ready.TrySetResult(sender);
            };
            // The guest's side of the game: picks the second action it is offered, and reads results.
            guestClient.OnReceiveEvent += (code, sender, message) =>
            {
                if (message is RequestActionMessage request)
                {
                    // Always takes index 1, so a request must offer at least two actions.
                    PlayerAction chosen = request.Actions[1];
                    Print($"guest was asked to choose between {request.Actions[0].Name} and {request.Actions[1].Name}; it chooses {chosen.Name}");
                    // The request's Id goes back with the answer so the host's actor can pair the
                    // two; the reply goes to the sender alone.
                    guestClient.SendMessageToPlayer(new ResponsePhotonEvent(request.Id, chosen.Id, new object[] { "north", 3 }), sender);
                }
                else if (message is ResultMessage result)
                {
                    shared.TrySetResult(result.Result.Description);
                }
            };

            host.LockRoom();
            Print("host locked the room");
            // Sent only once both handlers are attached, so the host cannot miss it.
            guestClient.SendReadySignal();
            if (!await Arrived(ready.Task, "ready signal")) return 1;
            Print($"host heard the ready signal of player {ready.Task.Result}");

            Player guestPlayer = new Player { Name = "bob" };
            Context context = new Context
            {
                OnPlayerAction = (player, actionId, parameters) => answered.TrySetResult($"{player.Name} chose action {actionId} with parameters {string.Join(", ", parameters)}")
            };
            // The actor lives on the host: it sends through the host's client, speaks for the
            // guest at the guest's player number, and hands the guest's answers to
            // context.OnPlayerAction.
            PhotonClientActor actor = new PhotonClientActor(context, guestPlayer, hostClient, guestClient.PlayerNr, host.IsHost);
            // Worked through: the guest picks move, so answered becomes "bob chose action 2 with
            // parameters north, 3".
            actor.OnRequestAction(new List<PlayerAction> { new PlayerAction { Id = 1, Name = "wait" }, new PlayerAction { Id = 2, Name = "move" } });
            if (!await Arrived(answered.Task, "answer")) return 1;
            Print($"host's game heard: {answered.Task.Result}");

            actor.ReceiveResults(new List<Result> { new Result { Description = "bob moved north 3" } });
            if (!await Arrived(shared.Task, "result")) return 1;
            Print($"guest received the result: {shared.Task.Result}");

            guest.DisconnectFromRoom();
            host.DisconnectFromRoom();
            Print($"both left the room (RoomStatus {host.RoomStatus}, {guest.RoomStatus})");
            if (!Step("guest disconnects", await guest.DisconnectFromMaster())
                || !Step("host disconnects", await host.DisconnectFromMaster()))
            {
                return 1;
            }
            return 0;
        }

        private static bool Step(string name, NetworkResult result)
        {
            Print($"{name}: Success {result.Success}, Info {result.Info}");
            return result.Success;
        }

        /// <summary>
        /// Gives the message at most 10 seconds; false means it did not finish in time.
        /// </summary>
        private static async Task<bool> Arrived(Task message, string what)
        {
            if (await Task.WhenAny(message, Task.Delay(10000)) == message) return true;
            Print($"no {what} arrived");
            return false;
        }

        private static void Print(string line)
        {
            Console.WriteLine($"[Example] {line}");
        }
    }
}
