namespace Nest.Networking.Messages
{
    /// <summary>
    /// Tells the other players that the sender is ready.
    /// </summary>
    [System.Serializable]
    public class ReadyMessage : NetworkMessage
    {
    }
}
