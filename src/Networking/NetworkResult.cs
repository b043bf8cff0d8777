namespace Nest.Networking
{
    /// <summary>
    /// Outcome of a network operation, with a note on what happened.
    /// </summary>
    [System.Serializable]
    public class NetworkResult
    {
        public bool Success;
        public string Info;
    }
}
