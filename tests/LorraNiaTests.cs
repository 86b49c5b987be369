/*
 * Tests SR's string tables and LleapConfig's defaults: strings loaded from the plug-in's resources
 * or from dictionaries given to SR.LoadStrings, fallback on missing keys, filling of named
 * patterns, and how the config's list properties treat null. SR.LoadStrings changes state that
 * every later test shares, so only the first test reloads the plug-in's own strings before it
 * checks English texts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LorraNia;
using Xunit;

namespace Tests
{
    public class LorraNiaTests
    {
        /// <summary>The plug-in loads the strings at start through its LocaleLoader.</summary>
        internal static void LoadAsThePluginDoes() =>
            typeof(IxriLor.MeteorPlugin.PluginConfig).Assembly.GetType("IxriLor.MeteorPlugin.LocaleLoader").GetMethod("Load").Invoke(null, null);

        [Fact]
        public void L1_EmbeddedStringsLoadAndFormatNamedPatterns()
        {
            var changed = new List<string>();
            PropertyChangedEventHandler handler = (s, e) => changed.Add(e.PropertyName);
            // The handler is removed in finally, so a throwing load does not leave it subscribed
            // for later tests.
            SR.NotifiableLleap.PropertyChanged += handler;
            try { LoadAsThePluginDoes(); }
            finally { SR.NotifiableLleap.PropertyChanged -= handler; }

            Assert.Contains("PluginDisplayName", changed);
            Assert.Equal("Video Recording", SR.Lleap.PluginDisplayName);
            // After a load, the notifying view gives the same text as the plain one.
            Assert.Equal(SR.Lleap.PluginDisplayName, SR.NotifiableLleap.PluginDisplayName);
            // Methods fill their patterns from the arguments: 4 becomes "Up to 4 inputs can be
            // selected".
            Assert.Equal("Up to 4 inputs can be selected", SR.Lleap.MaxInputsAllowed(4));
            Assert.Equal("Mute on", SR.Lleap.ParamBoolTruePattern("Mute"));
            Assert.Equal("Hr: 72", SR.Lleap.ParamIntPattern("Hr", 72));
            // Every property of LleapStrings has a text.
            Assert.DoesNotContain(SR.Lleap.Strings, kv => kv.Value.StartsWith("Lleap."));
        }

        [Fact]
        public void L1_MissingKeysFallBackOrThrow()
        {
            // A key with no text comes back as its full name with the "Lleap." prefix instead of
            // throwing.
            Assert.Equal("Lleap.NoSuchKey", SR.Lleap.LocalizeKnownKey("NoSuchKey"));
            SR.LoadStrings(new Dictionary<string, string> { { "Lleap.X", "x" } });
            // The unsafe variant throws instead, and its message names the full key.
            var ex = Assert.Throws<System.Exception>(() => SR.Lleap.UnsafeLocalizeKnownKey("NoSuchKey"));
            Assert.Contains("Lleap.NoSuchKey", ex.Message);
        }

        [Fact]
        public void L1_FormatNamedKeepsEscapedBracesAndFormats()
        {
            SR.LoadStrings(new Dictionary<string, string>
            {
                { "Lleap.Esc", "{{name}} is {name}" },
                { "Lleap.Fmt", "{value:0.0}" },
                { "Lleap.Braces", "Use {{braces}} for {name}" },
            });
            // Doubled braces come out as single literal braces and are not filled.
            Assert.Equal("{name} is Hr", SR.Lleap.LocalizeKnownMethod("Esc", new { name = "Hr" }));
            Assert.Equal("Use {braces} for Hr", SR.Lleap.LocalizeKnownMethod("Braces", new { name = "Hr" }));
            // The format after the colon is applied; Replace turns a decimal comma from the
            // current culture into a point.
            Assert.Equal("1.5", SR.Lleap.LocalizeKnownMethod("Fmt", new { value = 1.5 }).Replace(',', '.'));
            // A pattern name that the argument object lacks gives a FormatException.
            Assert.Throws<System.FormatException>(() => SR.Lleap.LocalizeKnownMethod("Fmt", new { other = 1 }));
        }

        [Fact]
        public void L2_LleapConfigNullKeepsOrRestoresTheLists()
        {
            var config = new LleapConfig();
            config.ParametersAsEvents = null;
            // Setting null keeps a list with entries rather than storing null.
            Assert.NotEmpty(config.ParametersAsEvents);

            config.ParametersToRecord = new[] { "pH" };
            config.ParametersToRecord = null;
            // Null after a custom list brings back the default entries.
            Assert.Contains("heartRate>Hr", config.ParametersToRecord);

            var defaults = config.RelatedParameters;
            config.RelatedParameters = new[] { new[] { "a", "b" } };
            config.RelatedParameters = null;
            // Null restores the very instance held before, not an equal copy.
            Assert.Same(defaults, config.RelatedParameters);
        }
    }
}
