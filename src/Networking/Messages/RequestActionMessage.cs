using Nest.Core.Domain;

namespace Nest.Networking.Messages
{
    /// <summary>
    /// Asks a player to choose one of the actions.
    /// </summary>
    [System.Serializable]
    public class RequestActionMessage : NetworkMessage
    {
        public PlayerAction[] Actions;

        public RequestActionMessage(PlayerAction[] actions)
        {
            Actions = actions;
        }
    }
}
