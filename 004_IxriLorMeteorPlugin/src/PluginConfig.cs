/*
 * Provides one lazily created configuration object whose paths all sit under a machine-wide
 * application data folder. Initialize must come first: it creates the folders and writes a JSON
 * file holding a machine-derived plugin id if none exists. It then opens that file as the Config
 * that PluginGuid and the endpoint URLs read. The id is an MD5 hash of BIOS manufacturer and
 * serial strings, so the same BIOS strings give the same Guid.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using IxroTia.Utilites.External;
using IxriLor.MeteorPlugin.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IxriLor.MeteorPlugin {
    public class PluginConfig {
        /// <summary>
        /// ExecutionAndPublication runs the private constructor at most once, even when several
        /// threads first read Instance together.
        /// </summary>
        private static readonly Lazy<PluginConfig> LazyInstance = new Lazy<PluginConfig>(() => new PluginConfig(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static PluginConfig Instance => LazyInstance.Value;

        public static readonly string PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        
        private Config _jsonConfig;

        public string LogDirectory => Path.Combine(LleapAppDataPath, "logs");

        public string DataDirectory => Path.Combine(LleapAppDataPath, "data");

        public string AppTokenFile => Path.Combine(LleapAppDataPath, "token.key");
        
        /// <summary>
        /// The fallback argument is evaluated on every read, so each access runs the BIOS query and
        /// hash even when the file holds a value.
        /// </summary>
        public Guid PluginGuid => _jsonConfig.GetValue(() => PluginId, PluginId);

        public string MeteorApiEndpointUrl => _jsonConfig.GetValue(() => MeteorApiEndpointUrl, "https://api.dev.example");

        public string MeteorUiEndpointUrl => _jsonConfig.GetValue(() => MeteorUiEndpointUrl, "");

        public void Initialize() {
            // Creating the log folder also creates the shared parent folder, which the config file
            // written next needs.
            Directory.CreateDirectory(LogDirectory);
            Directory.CreateDirectory(DataDirectory);
            CreateNewConfigFile();
            Log.Debug(this, "PluginConfigPath="+PluginConfigPath);
            _jsonConfig = new Config(PluginConfigPath);
        }

        private static string LleapAppDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sim Vendor", "Meteor.Laerdal.Lleap.UiPlugin");

        private static string PluginConfigPath => Path.Combine(LleapAppDataPath, "PluginConfig.json");

        private static Guid PluginId => GetDeterministicGuid(GetMachineId());

        private PluginConfig() {
        }

        private static void CreateNewConfigFile() {
            try {
                // An existing file is left untouched, so a stored PluginId survives restarts.
                if (File.Exists(PluginConfigPath)) {
                    return;
                }

                using (var fs = new FileStream(PluginConfigPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
                    using (var sw = new StreamWriter(fs)) {
                        var settings = new JsonSerializerSettings {
                            Converters = new JsonConverter[] { new StringEnumConverter(false) },
                            MissingMemberHandling = MissingMemberHandling.Ignore,
                            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                            NullValueHandling = NullValueHandling.Ignore,
                            PreserveReferencesHandling = PreserveReferencesHandling.None,
                            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                            Formatting = Formatting.Indented
                        };
                        // Writes an indented object with a single PluginId property, computed here
                        // from the BIOS data.
                        sw.Write(JsonConvert.SerializeObject(new { PluginId }, settings));
                    }
                }
            } catch (Exception e) {
                Log.Error(typeof(PluginConfig), "Error ", e);
            }
        }

        public static string GetMachineId() {
            var stringBuilder = new StringBuilder();
            using var managementObjectSearcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            using var managementObjects = managementObjectSearcher.Get();

            // Each BIOS entry adds "Manufacturer:SerialNumber" with no separator between entries;
            // with no entries the result is empty. Searcher, results and entries are disposed.
            foreach (System.Management.ManagementObject managementObject in managementObjects) {
                using var entry = managementObject;
                var manufacturerObject = managementObject["Manufacturer"];
                // Convert.ToString turns a missing or null property into an empty string, so such
                // an entry adds just "Manufacturer:" or ":Serial".
                stringBuilder.Append(Convert.ToString(manufacturerObject));
                stringBuilder.Append(':');
                var serialNumberObject = managementObject["SerialNumber"];
                stringBuilder.Append(Convert.ToString(serialNumberObject));
            }

            return stringBuilder.ToString();
        }

        public static Guid GetDeterministicGuid(string input) {
            var md5 = new MD5CryptoServiceProvider();
            // Encoding.Default varies by runtime and system settings, so the Guid stays stable
            // only while both the encoding and the BIOS strings stay the same.
            var inputBytes = Encoding.Default.GetBytes(input);
            // MD5 yields 16 bytes, which is exactly what the Guid byte-array constructor requires.
            return new Guid(md5.ComputeHash(inputBytes));
        }
    }
}
