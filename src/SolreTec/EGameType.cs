/*
 * Kinds of game; Unknown comes first, so it is the default.
 */
namespace SolreTec
{
    public enum EGameType
    {
        Unknown,
        Rocket,
        FruitsSlot,
        MiniApps,
        Mobile,
        Football,
    }
}
