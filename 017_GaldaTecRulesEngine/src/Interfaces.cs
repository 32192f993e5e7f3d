using HardCore.Blackboard;

namespace GaldaTec.RulesEngine
{
    /// <summary>
    /// Client display hooks driven by state loads, events and input.
    /// </summary>
    public interface ClientRender
    {
        void CompletelyNewState(GameState state);
        void ShowEvent(string ev,GameState ultimateState);
        void YourTeamIs(string state);
        void KeyboardInput(char input);
        void GameOn();
        string GetCommand();
        void RenderFreshlyLoadedState(GameState state);
    }

    /// <summary>
    /// App class implements this to decide whether a 
    /// player's request is allowed.
    /// </summary>
    public interface MayI
    {
        /// <summary>
        /// An exception here counts as a refusal in DoIt.HandleRequest.
        /// </summary>
        bool PleaseMayI(string team, int player, string request, GameState state);
    }

    /// <summary>
    /// App driver implements this to react to events
    /// </summary>
    public interface IEventProcessor
    {
        /// <summary>
        /// May change state; a non-null return is fed back to the server as a new request from team
        /// "server".
        /// </summary>
        string ProcessEvent(Database state, StaticData staticData, string ev);
    }

    /// <summary>
    /// Init game
    /// </summary>
    public interface Init
    {
        /// <summary>
        /// Called after the Global row exists with lastProcessedIndex -1.
        /// </summary>
        void Init(GameState state, string config);
    }

    public interface IStatusBuilder
    {
        string BuildStatusString(GameState state);
    }
}
