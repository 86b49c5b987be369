/*
 * Models a capture node with its error lists, recorder and system configuration, linked
 * simulators, status and capture inputs. Its Validate is the middle link of a chain:
 * CaptureHost.Validate calls it, and it calls CaptureInput.Validate for each input, which calls
 * Channel.Validate for each channel. A missing identifier anywhere in the tree comes out as a
 * ValidationException that names that property.
 */
namespace MeteorClient.JsonModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Newtonsoft.Json;

    public class CaptureNode
    {
        public CaptureNode()
        {
        }

        public CaptureNode(string captureNodeId, IList<string> errors = default(IList<string>), IList<string> recorderErrors = default(IList<string>), RecorderConfig recorderConfig = default(RecorderConfig), SystemInfo systemInfo = default(SystemInfo), object simMergeConfig = default(object), IList<string> simMergeErrors = default(IList<string>), IList<string> simulators = default(IList<string>), string status = default(string), DateTime? timeStamp = default(DateTime?), IList<CaptureInput> captureInputs = default(IList<CaptureInput>))
        {
            CaptureNodeId = captureNodeId;
            Errors = errors;
            RecorderErrors = recorderErrors;
            RecorderConfig = recorderConfig;
            SystemInfo = systemInfo;
            SimMergeConfig = simMergeConfig;
            SimMergeErrors = simMergeErrors;
            Simulators = simulators;
            Status = status;
            TimeStamp = timeStamp;
            CaptureInputs = captureInputs;
        }

        [JsonProperty(PropertyName = "captureNodeId")]
        public string CaptureNodeId { get; set; }

        /// <summary>
        /// Because of JsonIgnore, Json.NET skips this list in both directions, whereas
        /// RecorderErrors and SimMergeErrors below do travel in JSON.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        [JsonIgnore]
        public IList<string> Errors { get; set; }

        [JsonProperty(PropertyName = "recorderErrors")]
        public IList<string> RecorderErrors { get; set; }

        [JsonProperty(PropertyName = "recorderConfig")]
        public RecorderConfig RecorderConfig { get; set; }

        [JsonProperty(PropertyName = "systemInfo")]
        public SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET keeps an incoming JSON object or array here as a JObject or
        /// JArray instead of a typed model.
        /// </summary>
        [JsonProperty(PropertyName = "simMergeConfig")]
        public object SimMergeConfig { get; set; }

        [JsonProperty(PropertyName = "simMergeErrors")]
        public IList<string> SimMergeErrors { get; set; }

        [JsonProperty(PropertyName = "simulators")]
        public IList<string> Simulators { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// DateJsonConverter from Microsoft.Rest writes the value as a date-only string, so any
        /// time of day is lost on a round trip.
        /// </summary>
        [JsonProperty(PropertyName = "timeStamp")]
        [JsonConverter(typeof(DateJsonConverter))]
        public DateTime? TimeStamp { get; set; }

        [JsonProperty(PropertyName = "captureInputs")]
        public IList<CaptureInput> CaptureInputs { get; set; }

        public virtual void Validate()
        {
            if (CaptureNodeId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureNodeId");
            }
            // Inputs are optional and null entries are skipped; each non-null input is checked in
            // list order.
            if (CaptureInputs != null)
            {
                foreach (var element in CaptureInputs)
                {
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
        }
    }
}
