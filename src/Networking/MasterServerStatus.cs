/*
 * Connection states for the master server, as IRoomHandler.ServerStatus reports them.
 */
namespace Nest.Networking
{
    public enum MasterServerStatus
    {
        NotConnected,
        Connecting,
        Connected,
        Disconnected
    }
}
