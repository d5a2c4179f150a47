/*
 * The seven states a test player moves through around a bet and a round.
 */
namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public enum EPlayerState
    {
        StateReady,
        StateBet,
        StateBetAwait,
        StateCancelBetAwait,
        StatePlay,
        StateTakeAwait,
        StateWaitNextRound,
    }
}
