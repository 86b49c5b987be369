/*
 * Static helpers for Windows services and scheduled tasks. They resolve and cache a service's
 * executable path from the registry, and start or stop a service under a per-service lock with
 * waits and retries. They also query existence, status and logon account, and read or change start
 * mode through WMI, enabling dependencies first when asked. Each start and stop overload passes
 * defaults into the five-argument StartStopService. Two static dictionaries are the shared state,
 * each guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace IxroTia.Utilites
{
    public static class ServiceUtil
    {
        /// <summary>
        /// This does not scale but there are very few unique service names
        /// </summary>
        private static readonly IDictionary<string, object> _startStopSyncs = new Dictionary<string, object>();

        /// <summary>
        /// Cache keyed by the exact string passed to GetExecutablePath; entries are never removed.
        /// When the fallback path resolves another name, only that resolved name is cached.
        /// </summary>
        private static readonly IDictionary<string, string> _executablePathByServiceName = new Dictionary<string, string>();

        /// <summary>
        /// Used by every overload that takes no wait; those overloads also pass a retry count of 0,
        /// which means a single attempt.
        /// </summary>
        public const double DEFAULT_WAIT = 30.0d; //secconds

        public static string GetExecutablePath(string serviceName)
        {
            // The lock covers only the lookup. Concurrent misses each read the registry, and the
            // later store replaces the earlier one.
            lock (_executablePathByServiceName)
            {
                string path;
                if (_executablePathByServiceName.TryGetValue(serviceName, out path))
                    return path;
            }

            // The service name is appended directly, so a configured key path must end with a
            // backslash.
            var configRegKeyPath = ConfigurationProxy.GetAppSetting("WindowsServiceRegistryKeyPath", @"System\CurrentControlSet\Services\") + serviceName;
            var regKey = Registry.LocalMachine.OpenSubKey(configRegKeyPath);
            if (regKey == null)
            { //we failed to find the service path from the registry entry, as a last resort attempt to run off the service name via the service controller
                string svcName;
                try
                {
                    using (var c = new ServiceController(serviceName))
                    {
                        svcName = c.ServiceName;
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(string.Format("'{0}' is not recognized as an installed service in the registry list of services or by ServiceController.", serviceName), ex);
                }
                // If ServiceController returns the same name, the registry lookup already failed
                // under it and recursing would repeat forever. Example: a display name resolving
                // to service name foo recurses once with foo.
                if(svcName == serviceName)
                    throw new ArgumentException(string.Format("'{0}' is not recognized as an installed service in the registry list of services or by ServiceController.", serviceName));
                return GetExecutablePath(svcName);
            }

            // ImagePath is a command line that may hold quotes and arguments; it is trimmed before
            // the executable path is taken from it.
            var regValue = (string)regKey.GetValue("ImagePath");
            regKey.Close();
            var exePath = PathUtil.GetExecutablePathFromCommandLine(regValue.Trim());
            lock (_executablePathByServiceName)
            {
                _executablePathByServiceName[serviceName] = exePath;
            }
            return exePath;
        }

        /// <summary>
        /// Overloads without a machine name act on the local machine.
        /// </summary>
        public static bool StartService(string serviceName)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Running, DEFAULT_WAIT, 0);
        }

        public static bool StartService(string serviceName, string targetMachine)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Running, DEFAULT_WAIT, 0, targetMachine);
        }

        public static bool StartService(string serviceName, double waitSeconds, int retryCount)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Running, waitSeconds, retryCount);
        }

        public static bool StartService(string serviceName, double waitSeconds, int retryCount, string targetMachine)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Running, waitSeconds, retryCount, targetMachine);
        }

        public static bool StopService(string serviceName)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Stopped, DEFAULT_WAIT, 0);
        }

        public static bool StopService(string serviceName, string targetMachine)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Stopped, DEFAULT_WAIT, 0, targetMachine);
        }

        public static bool StopService(string serviceName, double waitSeconds, int retryCount)
        {
            return StartStopService(serviceName, ServiceControllerStatus.Stopped, waitSeconds, retryCount);
        }

        public static bool StartStopService(string serviceName, ServiceControllerStatus desiredStatus)
        {
            return StartStopService(serviceName, desiredStatus, DEFAULT_WAIT, 0);
        }

        public static bool StartStopService(string serviceName, ServiceControllerStatus desiredStatus, string targetMachine)
        {
            return StartStopService(serviceName, desiredStatus, DEFAULT_WAIT, 0, targetMachine);
        }

        /// <summary>
        /// A null machine name later selects the local ServiceController constructor.
        /// </summary>
        public static bool StartStopService(string serviceName, ServiceControllerStatus desiredStatus, double waitSeconds, int retryCount)
        {
            return StartStopService(serviceName, desiredStatus, waitSeconds, retryCount, null);
        }

        /// <summary>
        /// Each attempt returns true if the service already has the desired status. Otherwise it
        /// refreshes the status, requests the change and waits up to waitSeconds for it. If that
        /// wait times out, it sleeps and tries again, up to retryCount + 1 attempts, and returns
        /// false if none succeed. Only Running and Stopped are accepted targets.
        /// </summary>
        public static bool StartStopService(string serviceName, ServiceControllerStatus desiredStatus, double waitSeconds, int retryCount, string targetMachine)
        {
            object lockObj;
            lock (_startStopSyncs)
            {
                // Locks are keyed by the exact, case-sensitive name, so a service name and its
                // display name get separate locks.
                if (!_startStopSyncs.TryGetValue(serviceName, out lockObj))
                {
                    lockObj = new object();
                    _startStopSyncs[serviceName] = lockObj;
                }
            }
            //lock on a per-service basis so we don't stop some services in the middle of a start of others and vice versa.
            lock (lockObj)
            {
                var startTime = DateTime.Now;
                var controller = targetMachine != null
                    ? new ServiceController(serviceName, targetMachine)
                    : new ServiceController(serviceName);
                using (controller)
                {
                    for (var i = 0; i < retryCount + 1; i++)
                    {
                        // On the first pass this reads the status as first fetched; the Refresh
                        // below updates it before the change is requested.
                        if (controller.Status == desiredStatus)
                        {
                            Log.Info(typeof(ServiceUtil), "{0} already has {1} status, no start/stop action needed.",
                                     serviceName, desiredStatus);
                            return true;
                        }

                        controller.Refresh();
                        string startStop;
                        switch (desiredStatus)
                        {
                            case ServiceControllerStatus.Stopped:
                                TryStopService(serviceName, controller, desiredStatus);
                                startStop = "Stopped";
                                break;
                            case ServiceControllerStatus.Running:
                                TryStartService(serviceName, controller, desiredStatus);
                                startStop = "Started";
                                break;
                            // Any other status logs and returns false without acting on the
                            // service.
                            default:
                                Log.Fatal(typeof(ServiceUtil),
                                          "StartStopService does not support changing service {0} status to {1}.",
                                          serviceName, desiredStatus);
                                return false;
                        }
                        try
                        {
                            // A timeout surfaces as System.ServiceProcess.TimeoutException, caught
                            // below; other exceptions leave the method.
                            controller.WaitForStatus(desiredStatus, TimeSpan.FromSeconds(waitSeconds));
                            Log.Info(typeof(ServiceUtil), "{0} {1} in {2:0.0} seconds{3}", startStop, serviceName,
                                     (DateTime.Now - startTime).TotalSeconds, Log.IsVerboseEnabled() ? "\r\n\r\n" + Log.GetCompleteStackTrace() : "");
                            return true;
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            // The pause grows each attempt. With waitSeconds 30 and retryCount 2,
                            // the pauses after the three timed-out waits are 30, 60 and 90
                            // seconds.
                            var wait = (i + 1)*waitSeconds;
                            var retrying = (i == retryCount)
                                ? "Last retry attempted"
                                : String.Format("retrying {0} more time{1} in {2} seconds", retryCount - i,
                                                (i == retryCount - 1) ? "" : "s", wait);
                            Log.Fatal(typeof (ServiceUtil), "{0} did not change status to {1} after {2:0.0} seconds, status is still {3} {4}", 
                                serviceName, desiredStatus, waitSeconds, controller.Status, retrying);
                            Thread.Sleep(TimeSpan.FromSeconds(wait));
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// An InvalidOperationException whose inner message starts with the already-running text is
        /// logged as info. Any other InvalidOperationException is logged as an error. Either way it
        /// is swallowed, so the caller still waits for the status. Other exception types propagate.
        /// </summary>
        private static void TryStartService(string serviceName, ServiceController controller, ServiceControllerStatus desiredStatus)
        {
            try
            {
                controller.Start();
            }
            catch (System.InvalidOperationException ex)
            {
                if (ex.InnerException != null 
                    && ex.InnerException.Message.StartsWith("An instance of the service is already running"))
                {
                    Log.Info(typeof(ServiceUtil), "{0} already has {1} status, no start action needed.", serviceName, desiredStatus);
                }
                else
                {
                    Log.Error(typeof(ServiceUtil), ex, "Error occured while trying to start service {0}", serviceName);
                }
            }
        }

        /// <summary>
        /// Same as TryStartService for stopping. The not-started text is matched anywhere in the
        /// inner message.
        /// </summary>
        private static void TryStopService(string serviceName, ServiceController controller, ServiceControllerStatus desiredStatus)
        {
            try
            {
                controller.Stop();
            }
            catch (System.InvalidOperationException ex)
            {
                if (ex.InnerException != null
                    && ex.InnerException.Message.Contains("The service has not been started"))
                {
                    Log.Info(typeof(ServiceUtil), "{0} already has {1} status, no stop action needed.", serviceName, desiredStatus);
                }
                else
                {
                    Log.Error(typeof(ServiceUtil), ex, "Error occured while trying to stop service {0}", serviceName);
                }
            }
        }

        public static bool ServiceExists(string serviceName)
        {
            return ServiceExists(serviceName, ".");
        }

        /// <summary>
        /// Matches either the service name or the display name, ignoring case; "." names the local
        /// machine.
        /// </summary>
        public static bool ServiceExists(string serviceName, string targetMachine)
        {
            return ServiceController.GetServices(targetMachine)
                .Any(service =>
                         String.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase)
                         || String.Equals(service.DisplayName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Null lists the local machine's services.
        /// </summary>
        public static List<ServiceController> ListServices(string targetMachine)
        {
            return targetMachine == null ? ServiceController.GetServices().ToList() : ServiceController.GetServices(targetMachine).ToList();
        }

        /// <summary>
        /// Returns the status as read when the controller first fetches it.
        /// </summary>
        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            var serviceController = new ServiceController(serviceName);
            return serviceController.Status;
        }

        public static string GetServiceLogonUserName(string serviceName)
        {
            // Backslashes and single quotes are escaped for the WQL string literal, so a'b becomes
            // a\'b. A null name becomes an empty string.
            var escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            using (var searcher = new ManagementObjectSearcher(new SelectQuery(String.Format("SELECT Name, StartName FROM Win32_Service WHERE Name = '{0}'", escapedName))))
            {
                var results = searcher.Get();
                // Returns null when no service has that name; the query matches Name only, so a
                // display name finds nothing.
                if (results.Count == 0)
                    return null;
                var serviceObject = results.Cast<ManagementObject>().Select(service => service).First();
                // StartName is the account the service logs on as.
                return serviceObject["StartName"].ToString();
            }
        }


        /// <summary>
        /// Throws ArgumentException for a null or empty name and a plain Exception when
        /// ServiceExists finds no service by name or display name.
        /// </summary>
        private static void ValidateService(string serviceName)
        {
            if (String.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service Name can not be empty", "serviceName");
            if (!ServiceExists(serviceName))
            {
                throw new Exception(string.Format("{0} is not a valid service name.", serviceName));
            }
        }

        public static ServiceStartMode GetServiceStartMode(string serviceName)
        {
            ValidateService(serviceName);
            // WMI looks services up by name, so a display name is turned into the service name.
            using (var controller = new ServiceController(serviceName)) serviceName = controller.ServiceName;
            var service = new ManagementObject(new ManagementPath("Win32_Service.Name='" + serviceName + "'"));
            var startModeString = service["StartMode"].ToString();
            // Starts as Automatic, so any WMI StartMode text other than Disabled or Manual maps to
            // Automatic.
            var starMode = ServiceStartMode.Automatic;
            switch (startModeString)
            {
                case "Disabled":
                    starMode = ServiceStartMode.Disabled;
                    break;
                case "Manual":
                    starMode = ServiceStartMode.Manual;
                    break;
            }
            return starMode;
        }

        /// <summary>
        /// Rejects Disabled. Then it walks the services this one depends on, enabling each existing
        /// one recursively with the same mode before setting this service's own mode, so
        /// dependencies are changed first.
        /// </summary>
        public static void EnableServiceCascaded(string serviceName, ServiceStartMode mode)
        {
            ValidateService(serviceName);
            if (mode == ServiceStartMode.Disabled)
                throw new ArgumentException("Mode can be either Manual or Automatic.", "mode");

            Log.Info(typeof (ServiceUtil), "Enabling service: {0}", serviceName);
            var service = new ServiceController(serviceName);
            foreach (var dependedService in service.ServicesDependedOn)
            {
                if (ServiceExists(dependedService.ServiceName))
                {
                    EnableServiceCascaded(dependedService.ServiceName, mode);
                }
            }
            Log.Info(typeof (ServiceUtil), "Enabling service: {0}", serviceName);
            SetServiceStartMode(serviceName, mode);
        }

        public static void SetServiceStartMode(string serviceName, ServiceStartMode mode)
        {
            ValidateService(serviceName);

            // Returns early when the mode already matches; GetServiceStartMode validates the name
            // a second time.
            if (GetServiceStartMode(serviceName) == mode)
            {
                Log.Info(typeof(ServiceUtil), "{0} already has {1} mode, no action needed.", serviceName, mode.ToString());
                return;
            }

            //Getting object of Service class from WMI namespace    
            using (var controller = new ServiceController(serviceName)) serviceName = controller.ServiceName;
            var service = new ManagementObject(new ManagementPath("Win32_Service.Name='" + serviceName + "'"));

            //Creating arguments for change method we will use
            var methodArgs = new object[] { mode.ToString() };
            // The start mode is changed through the WMI ChangeStartMode method, passing the enum
            // name as its argument; a non-zero return code is a failure.
            var returnCode = Convert.ToUInt32(service.InvokeMethod("ChangeStartMode", methodArgs));
            if (returnCode != 0)
                throw new ServiceException(string.Format("Changing the start mode of {0} to {1} failed with code {2}.", serviceName, mode, returnCode));
        }

        /// <summary>
        /// Looks the task up by name through Task Scheduler, searching all folders; a missing task
        /// is ignored.
        /// </summary>
        public static void DisableTask(string taskName)
        {
            using (var ts = new TaskService())
            {
                var task = ts.FindTask(taskName, true);
                if (task == null) return;
                task.Enabled = false;
            }
        }

        /// <summary>
        /// Same lookup as DisableTask; a missing task is ignored.
        /// </summary>
        public static void EnableTask(string taskName)
        {
            using (var ts = new TaskService())
            {
                var task = ts.FindTask(taskName, true);
                if (task == null) return;
                task.Enabled = true;
            }
        }

        /// <summary>
        /// Returns false for an unknown service, and counts only Running, not StartPending, as
        /// running.
        /// </summary>
        public static bool IsRunning(string serviceName)
        {
            if (!ServiceExists(serviceName)) return false;
            return GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
        }
    }
}
