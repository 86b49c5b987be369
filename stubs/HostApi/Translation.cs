// Stand-in for the host's translation of log ids to display text: the id made readable
// ("Event.ChestCompression" gives "Chest Compression").
using System.Text.RegularExpressions;
using static LaerdalSimulatorAPI.SessionLog;

namespace LaerdalSimulatorAPI
{
    public static class Translation
    {
        public static string TranslateEvent(string eventId) => Text(eventId);

        public static string TranslateComment(CommentType comment) => comment?.Value ?? "";

        public static string TranslateDrug(DrugEventType drug) =>
            drug == null ? "" : string.Join(" ", Text(drug.DrugId), drug.Dose, drug.Unit).Trim();

        public static string TranslateResponse(string paramId) => Text(paramId);

        public static string TranslateResponseValue(string paramId, string value) => value;

        public static string TranslateFeedback(InstructorFeedbackType feedback) => feedback?.Text ?? "";

        private static string Text(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            var last = id.Substring(id.LastIndexOf('.') + 1);
            return Regex.Replace(last, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }
    }
}
