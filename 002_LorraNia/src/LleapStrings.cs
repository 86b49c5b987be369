/*
 * Produces localized texts by prefixing each key with "Lleap." and looking it up in SR's loaded
 * table, in some cases filling named placeholders through StringUtil.FormatNamed. Every property
 * reads the table again on each access, so it reflects the latest SR.LoadStrings call. Strings, by
 * contrast, keeps a snapshot taken on its first read.
 */
namespace LorraNia
{
    using System.Collections.Generic;

    /// <summary>
    /// This is the object that contains all localized strings pertaining to the plugin.
    /// Add additional strings here as required.
    /// </summary>
    public class LleapStrings
    {
        /// <summary>
        /// When the text is not loaded, this returns the prefixed key itself, such as
        /// "Lleap.StartRecording", instead of failing.
        /// </summary>
        public string LocalizeKnownKey(string key) => SR.LoadedString("Lleap." + key);
        /// <summary>
        /// Throws instead of falling back, both when no strings are loaded at all and when this key
        /// is absent.
        /// </summary>
        public string UnsafeLocalizeKnownKey(string key) => SR.UnsafeLoadedString("Lleap." + key);
        /// <summary>
        /// Keeps any ':format' part of each placeholder and passes no format provider, so the
        /// current culture applies.
        /// </summary>
        public string LocalizeKnownMethod(string key, object source) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + key), source);
        /// <summary>
        /// Same lookup as LocalizeKnownKey; it returns the raw pattern with its placeholders
        /// unfilled.
        /// </summary>
        public string GetPattern(string key) => SR.LoadedString("Lleap." + key);

        public string PluginDisplayName => LocalizeKnownKey(nameof(PluginDisplayName));

        public string SimCaptureInputLabel => LocalizeKnownKey(nameof(SimCaptureInputLabel));
        public string SimCaptureInputPrompt => LocalizeKnownKey(nameof(SimCaptureInputPrompt));
        public string SimCaptureSelectButton => LocalizeKnownKey(nameof(SimCaptureSelectButton));
        public string ChangeSimCapture => LocalizeKnownKey(nameof(ChangeSimCapture));

        public string CourseInputLabel => LocalizeKnownKey(nameof(CourseInputLabel));
        public string CourseInputNone => LocalizeKnownKey(nameof(CourseInputNone));
        public string ScenarioInputLabel => LocalizeKnownKey(nameof(ScenarioInputLabel));
        public string ScenarioInputNone => LocalizeKnownKey(nameof(ScenarioInputNone));
        public string ScenarioRequiredForCourse => LocalizeKnownKey(nameof(ScenarioRequiredForCourse));
        public string StartRecording => LocalizeKnownKey(nameof(StartRecording));
        public string NoScenarioHelp => LocalizeKnownKey(nameof(NoScenarioHelp));
        public string InputsLoading => LocalizeKnownKey(nameof(InputsLoading));
        public string InputsUnavailable => LocalizeKnownKey(nameof(InputsUnavailable));
        /// <summary>
        /// Because ignoreFormat is true, a placeholder such as {maxInputs:N0} is reduced to {0} and
        /// uses default formatting. For example, a pattern "Up to {maxInputs}" with 5 gives "Up to
        /// 5".
        /// </summary>
        public string MaxInputsAllowed(int maxInputs) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + nameof(MaxInputsAllowed)), null, new { maxInputs }, true);
        public string RecordingStopHelp => LocalizeKnownKey(nameof(RecordingStopHelp));

        /// <summary>
        /// The anonymous object supplies the only names the pattern can use: {name} here, and
        /// {name} and {value} in the two methods below. Any other name makes FormatNamed throw a
        /// FormatException.
        /// </summary>
        public string ParamBoolTruePattern(string name) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + nameof(ParamBoolTruePattern)), null, new { name }, true);
        public string ParamBoolFalsePattern(string name) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + nameof(ParamBoolFalsePattern)), null, new { name }, true);
        public string ParamIntPattern(string name, object value) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + nameof(ParamIntPattern)), null, new { name, value }, true);
        public string ParamStringPattern(string name, object value) => StringUtil.FormatNamed(SR.LoadedString("Lleap." + nameof(ParamStringPattern)), null, new { name, value }, true);

        public string OtherSessionInProgress => LocalizeKnownKey(nameof(OtherSessionInProgress));
        public string OtherSessionJoin => LocalizeKnownKey(nameof(OtherSessionJoin));
        public string OtherSessionRecheck => LocalizeKnownKey(nameof(OtherSessionRecheck));


        private IDictionary<string, string> _strings;
        public IDictionary<string, string> Strings
        {
            get
            {
                // Built once and then reused, so texts loaded later through SR.LoadStrings never
                // reach this dictionary. The parameterized methods have no entry in it.
                if (_strings == null)
                {
                    // Each value is read through its property at this moment, so it holds the text
                    // loaded so far, or the prefixed key if none is loaded.
                    _strings = new Dictionary<string, string>
                    {
                        { nameof(PluginDisplayName), PluginDisplayName },

                        { nameof(SimCaptureInputLabel), SimCaptureInputLabel },
                        { nameof(SimCaptureInputPrompt), SimCaptureInputPrompt },
                        { nameof(SimCaptureSelectButton), SimCaptureSelectButton },
                        { nameof(ChangeSimCapture), ChangeSimCapture },

                        { nameof(CourseInputLabel), CourseInputLabel },
                        { nameof(CourseInputNone), CourseInputNone },
                        { nameof(ScenarioInputLabel), ScenarioInputLabel },
                        { nameof(ScenarioInputNone), ScenarioInputNone },
                        { nameof(ScenarioRequiredForCourse), ScenarioRequiredForCourse },
                        { nameof(StartRecording), StartRecording },
                        { nameof(NoScenarioHelp), NoScenarioHelp },
                        { nameof(InputsLoading), InputsLoading },
                        { nameof(InputsUnavailable), InputsUnavailable },
                        { nameof(RecordingStopHelp), RecordingStopHelp },

                        { nameof(OtherSessionInProgress), OtherSessionInProgress },
                        { nameof(OtherSessionJoin), OtherSessionJoin },
                        { nameof(OtherSessionRecheck), OtherSessionRecheck }
                    };
                }
                return _strings;
            }
        }
    }
}
