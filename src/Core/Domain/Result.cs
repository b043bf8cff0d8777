namespace Nest.Core.Domain
{
    /// <summary>
    /// One outcome of the game, shared with every player.
    /// </summary>
    [System.Serializable]
    public class Result
    {
        public string Description;
    }
}
