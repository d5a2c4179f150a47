/*
 * Statuses a player panel can show, used by RocketPlayerTimer and IPlayerStateSubscriber.
 */
namespace RocketGame
{
    public enum EPilotPlayerStateType
    {
        Empty,
        WaitPlay,
        Ready,
        Play,
        Win,
        Lose,
        WinInfo,
        Jp,
    }
}
