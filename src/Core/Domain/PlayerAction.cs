namespace Nest.Core.Domain
{
    /// <summary>
    /// Something a player may choose to do; a response names it by Id.
    /// </summary>
    [System.Serializable]
    public class PlayerAction
    {
        public int Id;
        public string Name;
    }
}
