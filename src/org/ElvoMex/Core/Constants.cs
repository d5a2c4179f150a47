/*
 * Builds the event name DynamicModel.Set raises: "Bet" gives "OnBetChanged".
 */
namespace org.ElvoMex.Core
{
    public static class Constants
    {
        public static string OnChanged(string key)
        {
            return "On" + key + "Changed";
        }
    }
}
