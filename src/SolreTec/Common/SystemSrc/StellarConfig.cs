/*
 * Keeps one StellarConfigData for the whole process. It is loaded from a JSON file in the
 * persistent data folder when the instance is first used, and written back by DataSaver after
 * every change. CreateData replaces all of the data and UpdateFlags replaces only the flag
 * dictionary; both save at once.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.SystemSrc
{
    // Client config the server pushes, kept in a file between runs.
    public class StellarConfig
    {
        private static StellarConfig _instance;

        private readonly string _path = DataSaver.CombineEndPoint(Cfg.PathInfoFolder, "stellar_config.json");

        /// <summary>
        /// Created lazily on first access; with the constructor private, this is the only way to
        /// get an instance.
        /// </summary>
        public static StellarConfig Instance => _instance ??= new StellarConfig();

        public StellarConfigData StellarConfigData { get; private set; }

        private StellarConfig()
        {
            // Without the file, StellarConfigData stays null until CreateData is called.
            if (DataSaver.IsExists(_path))
            {
                StellarConfigData = DataSaver.Load<StellarConfigData>(_path);
            }
        }

        public void CreateData(StellarConfigData data)
        {
            StellarConfigData = data;
            Save();
        }

        public void Save()
        {
            DataSaver.Save(StellarConfigData, _path);
        }

        public void UpdateFlags(List<PClientFlag> flags)
        {
            // Flag keys must be unique: ToDictionary throws on a duplicate before anything is
            // assigned or saved.
            StellarConfigData.Flags = flags.ToDictionary(f => f.Key, f => f.Value);
            Save();
        }
    }

    public class StellarConfigData
    {
        public bool DisableLogoFlag { get; set; }
        public Dictionary<string, string> Flags { get; set; } = new Dictionary<string, string>();
    }
}
