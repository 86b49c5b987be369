/*
 * Fixed strings for service names, display names, scheduled tasks, monitors, an executable and a
 * marker, kept in one static class.
 */
namespace IxroTia.Utilites {
	public static class ServiceNames {
		/// <summary>
		/// Static properties are read at run time by callers. The const fields below are instead
		/// copied into calling assemblies when those assemblies compile, so changing a const also
		/// needs callers rebuilt.
		/// </summary>
		public static string RECORDING_SERVICE {
			get { return "B-Line Medical Recording Service"; }
		}

		public static string STREAMING_SERVICE {
			get { return "B-Line Medical Streaming Service";}
		}

		/// <summary>
		/// These capture node names are identifiers without spaces, except the updater, which uses
		/// a spaced form.
		/// </summary>
		public const string CaptureNodeControllerService = "IxriLorCaptureNodeControl";
		public const string CaptureNodeRouterService = "IxriLorCaptureNodeRouter";
		public const string CaptureNodeRecorderService = "IxriLorCaptureNodeRecorder";
		public const string CaptureNodeStreamingService = "IxriLorCaptureNodeStreaming";
		public const string CaptureNodeSimMergeService = "IxriLorCaptureNodeSimMerge";
		public const string CaptureNodeUpdaterService = "B-Line Medical CaptureNode Updater Service";
		public const string PROXY_SERVICE_NAME = "IxrotiaProxyService";
		public const string EXAM_SYSTEM_SERVICE_NAME = "IxroTiaExamSystemService";

		public static string MAINT_DISPLAY_NAME {
			get {
				return "B-Line Medical Maintenance Service";
			}
		}

		public static string CONTROL_SERVICE {
			get { return "B-Line Medical Control Service"; }
		}

		/// <summary>
		/// The maintenance service has three distinct strings here (MAINT_DISPLAY_NAME, this one
		/// and the process name below), and they are not interchangeable.
		/// </summary>
		public static string MAINTENENCE_SERVICE_NAME {
			get { return "IxroTiaMaintenanceService"; }
		}

		public static string MAINTENENCE_SERVICE_PROCESS_NAME {
			get { return "MaintenanceService"; }
		}

		/// <summary>
		/// W3SVC is the standard Windows service name of the IIS web publishing service.
		/// </summary>
		public static string WEB_SERVICE_NAME {
			get { return "W3SVC"; }
		}

		public static string CENTRALIZATION_MONITOR_NAME {
			get { return "Centralization"; }
		}

		public static string CUBE_MONITOR_NAME {
			get { return "Cube"; }
		}

		public static string MAINTENCE_MONITOR_TASK_NAME {
			get { return "B-Line Medical Monitor"; }
		}

		public static string PROXY_SERVICE_MONITOR_TASK_NAME {
			get { return "B-Line Medical Proxy Service Monitor"; }
		}

		public static string LIVE_CAPTURE_DISABLE_ACTIVITY_MONITOR {
			get { return "SalesDisableLiveCapture"; }
		}

		public static string LDAP_IMPORT_ACTIVITY_MONITOR_NAME {
			get { return "@LdapImportActivityMonitor"; }
		}

		public static string NIGHTLY_REBOOT_ACTIVITY_MONITOR {
			get { return "LastReboot"; }
		}

		public static string ClientUpdateRunnerExe {
			get {
				return "ClientUpdateRunner.exe";
			}
		}

		public static string VIDEO_SPRITE_CENTRALIZER_MARKER { get { return ".recorder.monitor"; } }
	}
}
