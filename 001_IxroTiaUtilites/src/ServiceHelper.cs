/*
 * Wraps ServiceController for one-off start, stop and status checks with a timeout set per
 * instance in milliseconds. It also installs or uninstalls a service by running its executable
 * with /install or /uninstall through ProcessExecutor, waiting up to 60 seconds. Display names are
 * resolved to service names by a case-insensitive scan of the installed services. That service
 * name then leads to the executable path through ServiceUtil and to the registry Start value that
 * GetStartMode reads.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using Timeout = System.ServiceProcess.TimeoutException;

namespace IxroTia.Utilites
{
    public class ServiceHelper : IServiceUtil
    {
        private readonly int _timeoutMilliseconds;
        private const string SERVICE_UNINSTALL_COMMAND = "/uninstall";
        private const string SERVICE_INSTALL_COMMAND = "/install";
        private const int SERVICE_INSTALL_TIMEOUT= 60000;

        /// <summary>
        /// The timeout is converted to ticks in Start and Stop: one millisecond is 10,000 ticks, so
        /// 3000 becomes 30,000,000 ticks, or 3 seconds. The long literal keeps the product out of
        /// int range.
        /// </summary>
        public ServiceHelper(int timeoutMilliseconds)
        {
            _timeoutMilliseconds = timeoutMilliseconds;
        }



        public bool GetIsRunning(string displayName)
        {
            using var controller = new ServiceController(displayName);
            // A service that is still starting is reported as running.
            return (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.StartPending);
        }

        public void Start(string displayName)
        {
            using var controller = new ServiceController(displayName);
            // A stop request is issued only from Stopped or StopPending. From any other state the
            // method goes straight to the final check.
            if (controller.Status == ServiceControllerStatus.Stopped || controller.Status == ServiceControllerStatus.StopPending)
            {
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running,
                                             new TimeSpan(_timeoutMilliseconds * 10000L));

            }
            // ServiceController caches Status, so Refresh is needed before the final check reads
            // the current state.
            controller.Refresh();
            if (controller.Status != ServiceControllerStatus.Running)
                throw new ServiceException(string.Format("Service {0} did not start after {1} millisecond timeout",
                                                displayName, _timeoutMilliseconds));
        }

        public void Stop(string displayName)
        {
            using var controller = new ServiceController(displayName);
            // Only a running or starting service is sent a stop request; otherwise the final check
            // decides.
            if (controller.Status == ServiceControllerStatus.StartPending || controller.Status == ServiceControllerStatus.Running)
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(_timeoutMilliseconds * 10000L));
            }
            controller.Refresh();
            if (controller.Status != ServiceControllerStatus.Stopped)
                throw new ServiceException(string.Format("Service {0} did not stop after {1} millisecond timeout",
                                                displayName, _timeoutMilliseconds));
        }

        public bool IsInstalled(string displayName)
        {
            var services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                // The third argument makes the display-name comparison ignore letter case.
                if (System.String.Compare(sc.DisplayName, displayName, true) == 0)
                    return true;
            }
            return false;
        }

        public void Uninstall(string displayName)
        {
            if (IsInstalled(displayName))
            {
                // The display name is turned into a service name because the executable path is
                // looked up by service name.
                var path = GetPathToServiceExecutable(GetServiceName(displayName));
                var process = new ProcessExecutor();
                process.ExecuteAndWait(path, SERVICE_UNINSTALL_COMMAND, SERVICE_INSTALL_TIMEOUT);
            }
        }

        public void Install(string serviceExecutablePath, string displayName)
        {
            // Only the display name decides whether anything runs; the executable receives just
            // the /install switch.
            if (!IsInstalled(displayName))
            {
                var process = new ProcessExecutor();
                process.ExecuteAndWait(serviceExecutablePath, SERVICE_INSTALL_COMMAND, SERVICE_INSTALL_TIMEOUT);
            }   
        }

        public ServiceStartMode GetStartMode(string displayName)
        {
            string sName = GetServiceName(displayName);
            if (sName == null)
                throw new ServiceException(string.Format("Service {0} is not installed.", displayName));
            // The key is opened under HKEY_LOCAL_MACHINE with the service name, not the display
            // name.
            var path = string.Format(@"System\CurrentControlSet\Services\{0}", sName);
            using var regKey = Registry.LocalMachine.OpenSubKey(path);
            // The as int? conversion turns a missing or non-integer value into null, which falls
            // to the default case.
            var regValue = regKey.GetValue("Start");
            // The registry Start value maps to a mode as 2 for Automatic, 3 for Manual and 4 for
            // Disabled; a missing value is invalid too.
            switch (regValue as int?)
            {
                case 2:
                    return ServiceStartMode.Automatic;
                case 3:
                    return ServiceStartMode.Manual;
                case 4:
                    return ServiceStartMode.Disabled;
                default://0 and 1 occur for drivers which are not of interest in our case
                    throw new ServiceException(string.Format("Invalid ServiceStartMode {0}. For non-device service it must be 2 (Automatic) , 3 (Manual) or 4 (Disabled)", regValue));
            }
        }

        private static string GetPathToServiceExecutable(string serviceName)
        {
            return ServiceUtil.GetExecutablePath(serviceName);
        }

        /// <summary>
        /// Returns the service name of the first service whose display name matches, ignoring case,
        /// or null when none does.
        /// </summary>
        private static string GetServiceName(string displayName)
        {
            var services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                if (System.String.Compare(sc.DisplayName, displayName, true) == 0)
                    return sc.ServiceName;
            }
            return null;
        }
    }
}
