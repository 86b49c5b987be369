/*
 * Watches WMI for plug-and-play entities of one device class and calls user callbacks when a
 * matching device from a listed manufacturer appears or disappears. Start builds a query polled
 * every two seconds, or takes a caller's query, and hooks one handler; the handler filters each
 * event by type, class GUID and manufacturer before invoking the callbacks set through
 * SetEventCallbacks.
 */
using System;
using System.Management;

namespace IxroTia.Utilites
{
    public class UsbDeviceEventWatcher
    {
        public UsbDeviceEventWatcher(string deviceClassGuid, string[] manufacturers)
        {
            _deviceClassGuid = deviceClassGuid;
            _manufacturers = manufacturers;
        }

        public void SetEventCallbacks(Action creationEvent, Action deletionEvent)
        {
            _creationEventAction = creationEvent;
            _deletionEventAction = deletionEvent;
        }

        /// <summary>
        /// A caller-supplied query replaces the generated one, but events still pass the handler's
        /// filter, so it must yield TargetInstance objects with Caption, ClassGuid and
        /// Manufacturer.
        /// </summary>
        public void Start(string queryStr = null)
        {
            var query = queryStr ?? GenerateWmiQueryString();
            // A watcher from an earlier Start is stopped first.
            if (_deviceCreationWatcher != null) Stop();

            // Create event query to be able to receive new device events
            _deviceCreationWatcher = new ManagementEventWatcher(query);
            _deviceCreationWatcher.EventArrived += DeviceChangeEventReceived;

            // Start listening for events
            _deviceCreationWatcher.Start();
        }

        public void Stop()
        {
            // Stop listening for events
            _deviceCreationWatcher.EventArrived -= DeviceChangeEventReceived;
            _deviceCreationWatcher.Stop();
            _deviceCreationWatcher.Dispose();
        }

        private string GenerateWmiQueryString()
        {
            // Backslashes and single quotes are escaped for the WQL string literal, so a GUID text
            // a'b becomes a\'b; a null GUID gives an empty literal.
            var classGuid = (_deviceClassGuid ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            return
                "SELECT * FROM __InstanceOperationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' and TargetInstance.ClassGuid='" +
                classGuid + "'";
        }

        private void DeviceChangeEventReceived(object sender, EventArrivedEventArgs e)
        {
            var instance = (ManagementBaseObject) e.NewEvent.GetPropertyValue("TargetInstance");
            var caption = (string) instance.GetPropertyValue("Caption");
            var classGuid = (string) instance.GetPropertyValue("ClassGuid");
            var manufacturer = (string) instance.GetPropertyValue("Manufacturer");

            // Modification events also arrive through __InstanceOperationEvent but match neither
            // branch; class GUID and manufacturer are compared as exact, case-sensitive strings.
            if (e.NewEvent.ClassPath.RelativePath == "__InstanceCreationEvent" &&
                classGuid == _deviceClassGuid && Array.Exists(_manufacturers, m => m == manufacturer))
            {
                Log.Debug(this,
                    string.Format("{0} {1} attached at {2}", manufacturer, caption, DateTime.Now));

                // Callbacks left unset are skipped; they run on the thread that raised
                // EventArrived.
                _creationEventAction?.Invoke();
            }

            if (e.NewEvent.ClassPath.RelativePath == "__InstanceDeletionEvent" &&
                classGuid == _deviceClassGuid && Array.Exists(_manufacturers, m => m == manufacturer))
            {
                Log.Debug(this,
                    string.Format("{0} {1} detached at {2}", manufacturer, caption, DateTime.Now));

                _deletionEventAction?.Invoke();
            }
        }

        private readonly string _deviceClassGuid;
        private readonly string[] _manufacturers;
        private Action _creationEventAction;
        private Action _deletionEventAction;
        private ManagementEventWatcher _deviceCreationWatcher;
    }
}
