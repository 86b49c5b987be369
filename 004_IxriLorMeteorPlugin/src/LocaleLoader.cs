/*
 * Loads the plugin's localization strings. It reads a Lleap.properties file next to the plugin
 * assembly, or the embedded en_US resource when that file is absent. It then parses the text into
 * key/value pairs, hands them to SR and returns SR's notifiable string set.
 */
using System.Collections.Generic;
using System.IO;
using IxriLor.MeteorPlugin.Util;
using LorraNia;

namespace IxriLor.MeteorPlugin {
    internal static class LocaleLoader {
        public static NotifiableLleapStrings Load() {
            try {
                SR.LoadStrings(ParseProperties(GetPropertiesText()));
            } catch (System.Exception e) {
                // Any failure in reading, parsing or loading is logged and swallowed, so the
                // caller still gets whatever SR already holds.
                Log.Error(typeof(LocaleLoader), "Exception loading strings. No localization strings will be available. Raw keys will be shown.", e);
            }
            return SR.NotifiableLleap;
        }

        private static IDictionary<string, string> ParseProperties(string propertiesText) {
            var parser = new PropertiesParser();
            return parser.ParsePropertiesToDictionary("Lleap", propertiesText);
        }

        private static string GetPropertiesText() {
            var locationToLook = Path.Combine(Path.GetDirectoryName(ReflectionUtil.LocalPath(typeof(LocaleLoader).Assembly)), "Lleap.properties");
            if (!File.Exists(locationToLook)) {
                return ReflectionUtil.GetResourceText(typeof(SR), "Locales.en_US.Lleap.properties");
            }

            return File.ReadAllText(locationToLook);
        }
    }
}
