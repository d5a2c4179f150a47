/*
 * A bet outcome enum whose only member, Lose, has the value zero.
 */
namespace SolreTec.Common.GameComponents.Stats
{
    public enum BetStatus
    {
        Lose,
    }
}
