/*
 * Holds fixed string names for the message protocol's fields as constants, so code that uses them
 * spells each name the same way. Because they are public const, their values are copied into any
 * assembly that references them at compile time, so changing one means rebuilding those callers
 * too. Several constants share the same value, so a string alone does not always show which
 * constant produced it.
 */
namespace IxriLor.MeteorPlugin.Util 
{
    public static class ProtocolFieldNames
    {
        public const string CONTENT = "content";
        public const string PING = "ping";
        public const string PREPARE = "prepare";
        /// <summary>
        /// REF and REFERENCE are different strings, ref and reference, so they are not
        /// interchangeable.
        /// </summary>
        public const string REF = "ref";
        public const string SIMULATOR = "simulator";
        public const string SIMULATOR_CONTENT = "simulatorContent";
        /// <summary>
        /// Start and stop names come in pairs for sessions and recordings. startPatient has no stop
        /// counterpart among these constants.
        /// </summary>
        public const string START_SESSION = "startSession";
        public const string STOP_SESSION = "stopSession";
        public const string START_RECORDING = "startRecording";
        public const string STOP_RECORDING = "stopRecording";
        public const string START_PATIENT = "startPatient";
        public const string LOCAL_TIME = "localTime";
        /// <summary>
        /// PAT_TIME and RAW_PAT_TIME use underscores in their values, unlike the camelCase of most
        /// other names here.
        /// </summary>
        public const string PAT_TIME = "pat_time";
        public const string RAW_PAT_TIME = "raw_pat_time";
        /// <summary>
        /// STAT and STATS, like EVENT and EVENTS, differ only by the trailing s.
        /// </summary>
        public const string STAT = "stat";
        public const string STATS = "stats";
        public const string EVENT = "event";
        public const string EVENTS = "events";
        public const string TEXT = "text";
        public const string TYPE = "type";
        public const string PRIORITY = "priority";
        public const string CORRECT = "correct";
        public const string REPORT = "report";
        /// <summary>
        /// ERROR has the value error, which is the same string as AUDIO_STATUS_ERROR and
        /// VIDEO_STATUS_ERROR below.
        /// </summary>
        public const string ERROR = "error";
        public const string WARNING = "warning";
        public const string FRIENDLY_TEXT = "friendlyText";
        public const string INTERNAL_TEXT = "internalText";
        public const string REFERENCE = "reference";
        public const string OK = "ok";
        public const string GROUP = "group";
        public const string IMAGE = "image";
        public const string ID = "id";
        public const string FORMAT = "format";
        public const string RESULT = "result";
        public const string VALUE = "value";
        public const string GRADE = "grade";
        public const string IMAGE_REF = "imageRef";
        public const string TABLE = "table";
        public const string COL = "col";
        public const string ROW = "row";
        public const string ADDRESS = "address";
        public const string NAME = "name";
        public const string USER = "user";
        public const string USER_NAME = "userName";
        public const string SIM_CAPTURE_CONNECTION = "simCaptureConnection";
        public const string ENCRYPTION_PUBLIC_KEY = "encryptionPublicKey";
        public const string EXPONENT_BASE64 = "exponentBase64";
        public const string MODULUS_BASE64 = "modulusBase64";
        public const string KEY = "key";
        public const string SIM_CAPTURE_CENTRAL_CONNECTION = "simCaptureCentralConnection";
        public const string LIST = "list";
        public const string LIST_RESULT = "listResult";
        public const string DATA = "data";
        /// <summary>
        /// SIM_CAPTURES, COURSES and SCENARIOS have values that start with a capital letter, while
        /// their singular forms are lowercase. The case must be kept exactly as written.
        /// </summary>
        public const string SIM_CAPTURES = "SimCaptures";
        public const string SIM_CAPTURE = "simCapture";
        public const string IS_DEFAULT = "isDefault";
        public const string COURSE = "course";
        public const string COURSES = "Courses";
        public const string SCENARIO = "scenario";
        public const string SCENARIOS = "Scenarios";
        public const string MAX_INPUTS_TO_RECORD = "maxInputsToRecord";
        /// <summary>
        /// UNPREPARE pairs with PREPARE above.
        /// </summary>
        public const string UNPREPARE = "unprepare";
        public const string INPUTS = "inputs";
        public const string INPUT = "input";
        public const string CHANNEL = "channel";
        public const string CHANNELS = "channels";
        public const string AUDIO_STATUS = "audioStatus";
        /// <summary>
        /// The audio and video status values overlap: ready, recording and error are the same
        /// strings for both. Only noaudio and novideo differ, so a status string alone does not say
        /// which medium it describes.
        /// </summary>
        public const string AUDIO_STATUS_READY = "ready";
        public const string AUDIO_STATUS_NO_AUDIO = "noaudio";
        public const string AUDIO_STATUS_RECORDING = "recording";
        public const string AUDIO_STATUS_ERROR = "error";
        public const string VIDEO_STATUS = "videoStatus";
        public const string VIDEO_STATUS_READY = "ready";
        public const string VIDEO_STATUS_NO_VIDEO = "novideo";
        public const string VIDEO_STATUS_RECORDING = "recording";
        public const string VIDEO_STATUS_ERROR = "error";
        public const string INDICES = "indices";
        public const string SNAPSHOT_RESULT = "snapshotResult";
        public const string SNAPSHOT_BASE64 = "snapshotBase64";
    }
}
