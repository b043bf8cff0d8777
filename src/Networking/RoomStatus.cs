/*
 * A client's standing in a room, reported by IRoomHandler.RoomStatus.
 */
namespace Nest.Networking
{
    public enum RoomStatus
    {
        NotInRoom,
        Connecting,
        Joined,
        Failed
    }
}
