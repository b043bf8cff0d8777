namespace Nest.Core.Domain
{
    /// <summary>
    /// A player of the game.
    /// </summary>
    [System.Serializable]
    public class Player
    {
        public string Name;
    }
}
