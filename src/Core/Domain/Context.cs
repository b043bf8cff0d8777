namespace Nest.Core.Domain
{
    /// <summary>
    /// What the game shares with its actors. OnPlayerAction is how the game hears which action a
    /// player chose and with which parameters.
    /// </summary>
    [System.Serializable]
    public class Context
    {
        public System.Action<Player, int, object[]> OnPlayerAction;
    }
}
