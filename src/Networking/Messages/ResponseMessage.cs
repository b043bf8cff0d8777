using System.Text.Json.Serialization;

namespace Nest.Networking.Messages
{
    /// <summary>
    /// A player's answer to a request: RespondCode is the request's Id, Response the chosen
    /// action and its parameters.
    /// </summary>
    [System.Serializable]
    public class ResponseMessage : NetworkMessage
    {
        public int RespondCode;
        public ActionResponse Response;

        [JsonConstructor]
        private ResponseMessage()
        {
        }

        public ResponseMessage(int requestId, int actionId, object[] parameters)
        {
            RespondCode = requestId;
            Response = new ActionResponse { ActionId = actionId, Parameters = parameters };
        }
    }

    [System.Serializable]
    public class ActionResponse
    {
        public int ActionId;
        public object[] Parameters;
    }
}
