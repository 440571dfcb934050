/*
 * Holds a status report (remaining time, queue position and state), with the state read and
 * written as its enum name rather than its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CynoLia.Client {
    public class StatusFeedback {
        public double RemainingTime { get; set; }

        public int QueuePosition { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; set; }
    }
}
