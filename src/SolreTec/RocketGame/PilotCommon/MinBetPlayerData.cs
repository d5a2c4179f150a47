/*
 * Row data for the minimum-bet panel: a player index and whether that player's bet meets the
 * minimum.
 */
namespace SolreTec.RocketGame.PilotCommon
{
    public class MinBetPlayerData 
    {
        public int Id;
        public bool Enable;
    }
}
