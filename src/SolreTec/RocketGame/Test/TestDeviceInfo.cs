/*
 * Pairs a test account id with its token and prints both on one line.
 */
namespace SolreTec.RocketGame.Test
{
    public class TestDeviceInfo
    {
        public int AccountId;
        public string Token;

        public override string ToString()
        {
            return $"{nameof(AccountId)}: {AccountId}, {nameof(Token)}: {Token}";
        }
    }
}
