/*
 * Models a capture host linked to its capture node and live sessions, and can act as a combo-box
 * entry through its base class. Validate checks the host's own required identifiers, then hands
 * off to CaptureNode.Validate, which walks down through the inputs and channels.
 */
namespace MeteorClient.JsonModels
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class CaptureHost : ComboBoxListItem
    {
        public CaptureHost()
        {
        }

        public CaptureHost(string clientId, string captureHostId, string captureNodeId, string name, bool active, bool inUse, string locationId = default(string), CaptureNode captureNode = default(CaptureNode), LiveSession session = default(LiveSession), object location = default(object))
        {
            CaptureHostId = captureHostId;
            CaptureNodeId = captureNodeId;
            CaptureNode = captureNode;
            InUse = inUse;
        }

        [JsonProperty(PropertyName = "captureHostId")]
        public string CaptureHostId { get; set; }

        [JsonProperty(PropertyName = "captureNodeId")]
        public string CaptureNodeId { get; set; }

        [JsonProperty(PropertyName = "captureNode")]
        public CaptureNode CaptureNode { get; set; }

        [JsonProperty(PropertyName = "inUse")]
        public bool InUse { get; set; }

        [JsonProperty(PropertyName = "sessions")]
        public IList<LiveSession> Sessions { get; set; }

        [JsonProperty(PropertyName = "webRtcSessionId")]
        public string WebRtcSessionId { get; set; }

        public virtual void Validate()
        {
            // The checks run in order and throw on the first missing value, so a host lacking both
            // identifiers reports only CaptureHostId.
            if (CaptureHostId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureHostId");
            }
            if (CaptureNodeId == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "CaptureNodeId");
            }
            // The nested node is optional and is validated only when present; Sessions and
            // WebRtcSessionId are not checked.
            if (CaptureNode != null)
            {
                CaptureNode.Validate();
            }
        }
    }
}
