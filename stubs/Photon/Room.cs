// Stand-in for the realtime client SDK (no registry serves it): a room of the stand-in service
// and the players in it. One Room object is shared by all its players, so every player sees a
// change at once. Guarded by GameService.Sync.
using System.Collections.Generic;
using System.Linq;

namespace Photon.Realtime
{
    public class Player
    {
        internal readonly LoadBalancingClient Client;

        /// <summary>-1 while not in a room.</summary>
        public int ActorNumber { get; internal set; } = -1;

        internal Player(LoadBalancingClient client)
        {
            Client = client;
        }
    }

    public class Room
    {
        internal readonly SortedDictionary<int, Player> players = new SortedDictionary<int, Player>();
        private int lastActorNumber;

        public string Name { get; }
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>0 means no limit.</summary>
        public byte MaxPlayers { get; set; }
        public int masterClientId { get; private set; }

        public Dictionary<int, Player> Players
        {
            get { lock (GameService.Sync) return new Dictionary<int, Player>(players); }
        }

        public int PlayerCount
        {
            get { lock (GameService.Sync) return players.Count; }
        }

        internal Room(string name, RoomOptions options)
        {
            Name = name;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            MaxPlayers = options.MaxPlayers;
        }

        internal bool CanJoin => IsOpen && (MaxPlayers == 0 || players.Count < MaxPlayers);

        public void SetMasterClient(Player player)
        {
            lock (GameService.Sync) masterClientId = player.ActorNumber;
        }

        /// <summary>
        /// Gives the player the next actor number, never reused; the first player is master.
        /// </summary>
        internal void Add(Player player)
        {
            player.ActorNumber = ++lastActorNumber;
            players.Add(player.ActorNumber, player);
            if (players.Count == 1) masterClientId = player.ActorNumber;
        }

        /// <summary>
        /// When the master leaves, the lowest remaining actor number takes the role.
        /// </summary>
        internal void Remove(Player player)
        {
            players.Remove(player.ActorNumber);
            if (masterClientId == player.ActorNumber && players.Count > 0) masterClientId = players.Keys.First();
            player.ActorNumber = -1;
        }
    }
}
