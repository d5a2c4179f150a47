/*
 * Settings for a test-server run, kept as plain public fields so TestCfg can store them as JSON
 * with JsonUtility.
 */
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.RocketGame.Test
{
    public class TestSettings
    {
        public string Host = "203.0.113.10";
        public int Port = 9002;
        public int CancelRate = 20;
        public bool SavePlayersToDb = true; // exp: можно отключить наполнение базы для отдельных тестов
        public int MaxDevices = 1;
        public int BetRate = 70;
        public float MaxWaitBet = 8f;
        public float MaxWaitTake = 15f;
        public float MaxWaitCancelBet = 2f;
        public bool PlayerAdditionalStats = true;
        public int SkipDevices = 0;
        public bool ConsoleDebug = false;
        public bool NativeTransport = false;

        /// <summary>
        /// Prints every setting on one line, so a log shows which configuration a run used.
        /// </summary>
        public override string ToString()
        {
            return $"Host: {Host}, Port: {Port}, CancelRate: {CancelRate}, SavePlayersToDb: {SavePlayersToDb}, " +
                $"MaxDevices: {MaxDevices}, BetRate: {BetRate}, MaxWaitBet: {MaxWaitBet}, MaxWaitTake: {MaxWaitTake}, " +
                $"MaxWaitCancelBet: {MaxWaitCancelBet}, PlayerAdditionalStats: {PlayerAdditionalStats}, ConsoleDebug: {ConsoleDebug}, " +
                $"SkipDevices: {SkipDevices}, NativeTransport: {NativeTransport}";
        }
    }
}
