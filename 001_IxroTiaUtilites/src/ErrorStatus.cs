/*
 * Describes one error by type name, message and optional payload, plus a local time stamp taken
 * when the object is created.
 */
using System;

namespace IxroTia.Utilites
{
    public class ErrorStatus
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public object Payload { get; set; }

        public override string ToString()
        {
            // Puts all four fields on one line, with the time in the "u" pattern.
            return $"{nameof(ErrorStatus)}: {nameof(Type)}={Type}, {nameof(Message)}=\"{Message}\", {nameof(Timestamp)}={Timestamp:u}, {nameof(Payload)}=\"{Payload}\"";
        }
    }
}
