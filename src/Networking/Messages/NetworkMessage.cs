using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nest.Networking.Messages
{
    /// <summary>
    /// Base for every message sent between players. It crosses the network as JSON that records
    /// its kind, so FromString gives back the same concrete message.
    /// </summary>
    [System.Serializable]
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$kind")]
    [JsonDerivedType(typeof(ReadyMessage), "ready")]
    [JsonDerivedType(typeof(RequestActionMessage), "request")]
    [JsonDerivedType(typeof(ResponseMessage), "response")]
    [JsonDerivedType(typeof(ResultMessage), "result")]
    public abstract class NetworkMessage
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };
        private static int lastId;

        /// <summary>
        /// A fresh number for every message created here; a parsed message keeps the sender's.
        /// </summary>
        public int Id = System.Threading.Interlocked.Increment(ref lastId);

        [JsonIgnore]
        public string SerializedToString => JsonSerializer.Serialize(this, JsonOptions);

        public static NetworkMessage FromString(string serialized)
        {
            return JsonSerializer.Deserialize<NetworkMessage>(serialized, JsonOptions);
        }
    }
}
