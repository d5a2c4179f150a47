/*
 * Collects the MAC addresses of the machine's physical network adapters, compares them with the
 * set a previous run saved to a file, and saves the current set. MacAddressChecker delegates to
 * the PC module; the empty module passes every check and reports no addresses. Init must run
 * before CheckAdapters or GetMacAddresses, because it gathers the adapters and computes the match
 * flag. When no adapter qualifies, a random per-instance session id is reported as the only
 * address.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Google.Protobuf;
using SolreTec.Common;
using UnityEngine;

using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Utils;
using Object = System.Object;

namespace SolreTec.Common.Internal.Client
{
    public class MacAddressChecker
    {
        /// <summary>
        /// Always the PC implementation here; MacAddressCheckerEmpty is never selected in this
        /// class.
        /// </summary>
        private readonly IMacAddressCheckerModule _module = new MacAddressCheckerPc();

        public void Init()
        {
            _module.Init();
        }
        
        public bool CheckAdapters()
        {
            return _module.CheckAdapters();
        }

        public List<ByteString> GetMacAddresses()
        {
            return _module.GetMacAddresses();
        }

        public void Save()
        {
            _module.Save();
        }
    }

    /// <summary>
    /// Its null address list makes GameClient.InsertMacAddresses leave requests without addresses.
    /// </summary>
    public class MacAddressCheckerEmpty : IMacAddressCheckerModule
    {
        public void Init() {}
        
        public bool CheckAdapters() => true;
        public List<ByteString> GetMacAddresses() => null;
        
        public void Save() {}
    }

    public class MacAddressCheckerPc : IMacAddressCheckerModule
    {
        [Serializable]
        public class NetworkAdapter
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public OperationalStatus OperationalStatus { get; set; }
            public string Mac { get; set; }
            public byte[] MacBytes { get; set; }

            public NetworkAdapter() {}
            
            public NetworkAdapter(NetworkInterface adapter)
            {
                Id = adapter.Id;
                Name = adapter.Name;
                Description = adapter.Description;
                Type = adapter.NetworkInterfaceType;
                OperationalStatus = adapter.OperationalStatus;
                var physicalAddress = adapter.GetPhysicalAddress();
                MacBytes = physicalAddress.GetAddressBytes();

                Mac = ByteString.CopyFrom(MacBytes).ToKeyString();
            }

            public override string ToString()
            {
                return $"{nameof(Id)}: {Id}, {nameof(Name)}: {Name}, {nameof(Description)}: {Description}, {nameof(Type)}: {Type}, {nameof(Mac)}: {Mac}, Status={OperationalStatus}";
            }
        }

        /// <summary>
        /// Matched case-sensitively against both name and description, hence both casings; an
        /// adapter described as "Intel Wireless-AC" is dropped.
        /// </summary>
        private readonly List<string> _excludeKeys = new List<string>
        {
            "virtual",
            "Virtual",
            "Wireless",
            "wireless",
        };

        private const string MacFileName = "mac.device_id";

        private List<NetworkAdapter> _adaptersCurrent = new List<NetworkAdapter>();

        private string _macPath;

        /// <summary>
        /// Generated once per object and reported only when no adapter qualifies.
        /// </summary>
        private ByteString _session;
        private bool _macsCorrect;

        public void Init()
        {
            if (string.IsNullOrEmpty(_macPath))
            {
                _macPath = DataSaver.CombineEndPoint(Cfg.PathInfoFolder, MacFileName);
            }

            if (_session == null || _session.Length == 0)
            {
                _session = ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
            }
            
            org.ElvoMex.Core.Log.Info($"Load MAC collection from {_macPath}");
            
            _adaptersCurrent = GetAdapters();
            if (DataSaver.IsExists(_macPath))
            {
                var adaptersLoaded = DataSaver.Load<List<NetworkAdapter>>(_macPath) ?? new List<NetworkAdapter>();
                // Passes if any current MAC equals any saved MAC, or if the saved list is empty or
                // fails to load. For example, saved {A,B} with current {B,C} passes, while current
                // {C} alone fails.
                _macsCorrect = _adaptersCurrent.Any(current => adaptersLoaded.Any(old => old.Mac == current.Mac)) || adaptersLoaded.Count == 0;
                org.ElvoMex.Core.Log.Info("adapters load:\n" + string.Join("\n", adaptersLoaded));
            }
            else
            {
                // First run with no saved file always passes.
                _macsCorrect = true;
            }

            // No qualifying adapters, for example under disable_mac_collect, always passes
            // regardless of the saved file.
            if (_adaptersCurrent.Count == 0)
            {
                org.ElvoMex.Core.Log.Info($"Mac current Adapters = 0, use session = {_session.ToKeyString()}");
                _macsCorrect = true;
            }
            // The comparison is already done, so the current list overwrites the saved one and the
            // next run compares against it.
            Save();
            
            org.ElvoMex.Core.Log.Info($"MACs correct = {_macsCorrect}" +
                      $"\ncurrent =" +
                      $"\n{string.Join("\n", _adaptersCurrent)}");
        }

        public bool CheckAdapters()
        {
            return _macsCorrect;
        }

        public List<ByteString> GetMacAddresses()
        {
            if (_adaptersCurrent.Count == 0)
            {
                return new List<ByteString> { _session };
            }
            
            // One entry per filtered adapter, in the order the system lists them.
            return _adaptersCurrent.Select(a => ByteString.CopyFrom(a.MacBytes)).ToList();
        }

        public void Save()
        {
            DataSaver.Save(_adaptersCurrent, _macPath);
            org.ElvoMex.Core.Log.Info("Saving network adapters:\n" + string.Join("\n", _adaptersCurrent));
        }

        private List<NetworkAdapter> GetAdapters()
        {
            // This command-line flag empties the adapter list, which leads to the session-id path.
            if (CommandLineArgs.GetFlagBool("disable_mac_collect"))
                return new List<NetworkAdapter>();
            
            return FilterNetworkInterfaces(NetworkInterface.GetAllNetworkInterfaces())
                .Select(s => new NetworkAdapter(s))
                .ToList();
        }

        private List<NetworkInterface> FilterNetworkInterfaces(NetworkInterface[] adapters)
        {
            return adapters
                .Where(a => !_excludeKeys.Any(ex => a.Description.Contains(ex) || a.Name.Contains(ex)) && a.GetPhysicalAddress().GetAddressBytes().Length != 0)
                .ToList();
        }

        /// <summary>
        /// Logs every adapter and then the filtered ones, to show which adapters the filter drops.
        /// </summary>
        private void PrintAllMacAddresses()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            Debug.Log($"*** ALL adapters count = {adapters.Length}");
            
            adapters.Select(s => new NetworkAdapter(s)).ForEach(Debug.Log);
            
            var networkAdapters = FilterNetworkInterfaces(adapters);
            Debug.Log($"*** FILTERED adapters count = {networkAdapters.Count}");
            
            networkAdapters.Select(s => new NetworkAdapter(s)).ForEach(Debug.Log);
        }
    }
}
