// Stand-in for the host's translation of log ids to display text: texts the host registers, else
// the id made readable ("Event.ChestCompression" gives "Chest Compression").
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using static LaerdalSimulatorAPI.SessionLog;

namespace LaerdalSimulatorAPI
{
    public static class Translation
    {
        private static readonly ConcurrentDictionary<string, string> Texts = new ConcurrentDictionary<string, string>();

        /// <summary>Registers the display text of an event, drug or parameter id.</summary>
        public static void Add(string id, string text) => Texts[id] = text;

        public static string TranslateEvent(string eventId) => Text(eventId);

        public static string TranslateComment(CommentType comment) => comment?.Value ?? "";

        public static string TranslateDrug(DrugEventType drug) =>
            drug == null ? "" : string.Join(" ", Text(drug.DrugId), drug.Dose, drug.Unit).Trim();

        public static string TranslateResponse(string paramId) => Text(paramId);

        public static string TranslateResponseValue(string paramId, string value) =>
            Texts.TryGetValue(paramId + "=" + value, out var text) ? text : value;

        public static string TranslateFeedback(InstructorFeedbackType feedback) => feedback?.Text ?? "";

        private static string Text(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            if (Texts.TryGetValue(id, out var text)) return text;
            var last = id.Substring(id.LastIndexOf('.') + 1);
            return Regex.Replace(last, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }
    }
}
