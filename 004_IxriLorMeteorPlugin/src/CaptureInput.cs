/*
 * Describes one capture input with fixed id, name and status strings plus settable selection and
 * enabled flags, all set through the constructor.
 */
using IxriLor.MeteorPlugin.Util;

namespace IxriLor.MeteorPlugin {
    public class CaptureInput : PropertyChangedBase {
        public CaptureInput(string captureInputId, string name, string videoStatus, string audioStatus, bool isSelected) {
            CaptureInputId = captureInputId;
            Name = name;
            VideoStatus = videoStatus;
            AudioStatus = audioStatus;
            IsSelected = isSelected;
            // Only an exact, case-sensitive "ready" video status enables the input; the flag is
            // not recomputed later.
            IsEnabled = VideoStatus == "ready";
        }
        
        public string CaptureInputId { get; }

        public string Name { get; }

        public string AudioStatus { get; }

        public string VideoStatus { get; }

        public bool IsSelected { get; set; }

        public bool IsEnabled { get; set; }
    }
}
