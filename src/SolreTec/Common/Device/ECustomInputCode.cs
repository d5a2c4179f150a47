/*
 * Codes of a player device's buttons and scroll moves; None is the default.
 */
namespace SolreTec.Common.Device
{
    public enum ECustomInputCode
    {
        None,
        FirstButton,
        SecondButton,
        DoubleButton,
        ScrollMoveDown,
        ScrollMoveUp,
    }
}
