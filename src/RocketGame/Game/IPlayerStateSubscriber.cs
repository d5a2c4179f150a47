namespace RocketGame.Game
{
    // A part of a player panel that follows the player's status.
    public interface IPlayerStateSubscriber
    {
        void SetState(EPilotPlayerStateType state);
    }
}
