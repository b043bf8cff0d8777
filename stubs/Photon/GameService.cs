// Stand-in for the hosted multiplayer service, in this process: it keeps the rooms of each
// AppId and AppVersion apart and matches clients into them. Every method runs with Sync held.
using System.Collections.Generic;

namespace Photon.Realtime
{
    internal static class GameService
    {
        internal static readonly object Sync = new object();
        /// <summary>Rooms per app id and version, oldest first.</summary>
        private static readonly Dictionary<(string, string), List<Room>> Apps = new Dictionary<(string, string), List<Room>>();

        internal static List<Room> Rooms(LoadBalancingClient client)
        {
            if (!Apps.TryGetValue((client.AppId, client.AppVersion), out List<Room> rooms))
            {
                rooms = Apps[(client.AppId, client.AppVersion)] = new List<Room>();
            }
            return rooms;
        }

        /// <summary>Null when the name is taken.</summary>
        internal static Room Create(List<Room> rooms, string name, RoomOptions options)
        {
            if (name != null && Find(rooms, name) != null) return null;
            Room room = new Room(name ?? System.Guid.NewGuid().ToString(), options ?? new RoomOptions());
            rooms.Add(room);
            return room;
        }

        /// <summary>Null when the room is missing, closed or full.</summary>
        internal static Room Join(List<Room> rooms, string name)
        {
            Room room = Find(rooms, name);
            return room != null && room.CanJoin ? room : null;
        }

        internal static Room JoinOrCreate(List<Room> rooms, string name, RoomOptions options)
        {
            return Find(rooms, name) != null ? Join(rooms, name) : Create(rooms, name, options);
        }

        /// <summary>
        /// Takes the oldest open, visible room with space and the expected size (0: any), else
        /// creates a room with a new name.
        /// </summary>
        internal static Room JoinRandomOrCreate(List<Room> rooms, byte expectedMaxPlayers, RoomOptions options)
        {
            Room room = rooms.Find(r => r.CanJoin && r.IsVisible && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers));
            return room ?? Create(rooms, null, options);
        }

        private static Room Find(List<Room> rooms, string name)
        {
            return rooms.Find(r => r.Name == name);
        }
    }
}
