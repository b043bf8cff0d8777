namespace Nest.Networking.Messages
{
    /// <summary>
    /// Carries one game result to the players.
    /// </summary>
    [System.Serializable]
    public class ResultMessage : NetworkMessage
    {
        public Core.Domain.Result Result;

        public ResultMessage(Core.Domain.Result result)
        {
            Result = result;
        }
    }
}
