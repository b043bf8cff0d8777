using System.Collections.Generic;

namespace Nest.Core.Domain
{
    /// <summary>
    /// Stands for one player in the game: it is asked to act, hears the results, and hands the
    /// player's answers to the game through the Context.
    /// </summary>
    [System.Serializable]
    public abstract class PlayerActor
    {
        public readonly Context Context;
        public readonly Player Player;

        protected PlayerActor(Context context, Player player)
        {
            Context = context;
            Player = player;
        }

        public abstract void OnRequestAction(List<PlayerAction> actions);

        public abstract void ReceiveResults(List<Result> results);

        protected void Callback(int actionId, object[] parameters)
        {
            Context.OnPlayerAction?.Invoke(Player, actionId, parameters);
        }
    }
}
