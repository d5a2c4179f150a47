/*
 * Counter names for load-test players, grouped into bet attempts and their outcomes, bet sums and
 * results, cancel attempts, take attempts, and jackpot, bonus and balance events.
 */
namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    // Load-test counters; the order is the report's order and the order of IDB's columns.
    public enum EPlayerStatsType
    {
        BetCountTry,
        BetCountSuccess,
        BetLucky,
        BetMoreOne,
        BetWrongState,
        BetWrongBetState,
        BetInsufficientBalance,
        BetResponseNull,
        BetTimeout,
        BetUnknownError,
        BetInCurrentBetsWithoutStateId,
        UnhandledBetInWaitState,
        RetryPlaceBet,

        BetSum,
        TakeWin,
        TakeFakeWin,
        Lose,

        CancelBetCountTry,
        CancelBetCountSuccess,
        CancelBetWrongState,
        CancelBetWrongBetState,
        CancelBetTimeout,
        CancelBetUnknownError,
        RetryCancel,

        TakeCountTry,
        TakeCountSuccess,
        TakeLeaveState,
        TakeWrongState,
        TakeWrongBetState,
        TakeTimeout,
        TakeUnknownError,
        RetryTake,

        /// <summary>
        /// Each event counter is followed by its Sum counterpart; since the order sets positions in
        /// the report and in IDB, inserting a member shifts every later one.
        /// </summary>
        JackpotEvent,
        JackpotEventSum,
        GlobalJackpotEvent,
        GlobalJackpotEventSum,
        FinalBonusEvent,
        FinalBonusEventSum,
        BalanceEventCashIn,
        BalanceEventCashInSum,
        BalanceEventCashOut,
        BalanceEventCashOutSum,
    }
}
