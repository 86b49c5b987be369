/*
 * One lazily created instance runs a background thread that repeatedly asks NotifyAddrChange in
 * Iphlpapi.dll to signal an event on the next IP address change. The thread waits for that signal
 * and then raises AddressChanged. The private constructor starts the thread and registers with
 * ApplicationShutdownNotifier, so disposal interrupts and joins it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace IxroTia.Utilites {
	/// <summary>
	/// Notify of network address changes.
	/// </summary>
	public class NetworkAddressChangeNotifier : DisposableBase
	{
		[DllImport("Iphlpapi.dll", SetLastError = true)]
		private static extern uint NotifyAddrChange(ref IntPtr handle, ref NativeOverlapped overlapped);

		/// <summary>
		/// ERROR_IO_PENDING means the wait was queued. Any other return ends the loop and is
		/// logged.
		/// </summary>
		private const uint WsaIoPending = 997;

        private NetworkAddressChangeNotifier()
		{
			_notifyThread = ThreadUtil.Start("NetworkAddressChangeNotifier", NotifyProcess, true);
			ApplicationShutdownNotifier.RegisterForDisposal(this);
		}

		public static NetworkAddressChangeNotifier Instance { get { return LazyInstance.Value; } }

		public event EventHandler<EventArgs> AddressChanged;

		protected override void Dispose(bool disposing) {
			// There is nothing to stop if the thread never started or has already ended.
			if (_notifyThread == null || !_notifyThread.IsAlive)
				return;

            // Interrupt breaks WaitOne with a ThreadInterruptedException, which NotifyProcess
            // catches silently, and Join then waits for the thread to exit.
            _notifyThread.Interrupt();
			_notifyThread.Join();
		}

		private void NotifyProcess() {
			try
			{
				NativeOverlapped overlap = new NativeOverlapped();
				IntPtr handle = IntPtr.Zero;

				using (var wh = new AutoResetEvent(false)) {
					// Request callback on SafeWaitHandle instead
					overlap.EventHandle = wh.SafeWaitHandle.DangerousGetHandle();

					uint ret;
					while (true)
					{
						// Each call arms a single notification, so it is repeated after every
						// signal.
						ret = NotifyAddrChange(ref handle, ref overlap);

						if (ret != WsaIoPending) {
							break;
						}

						wh.WaitOne();
						// Raised on this background thread, with null as the event args.
						EventUtil.SafeTrigger(AddressChanged, this, null);
					}
					Log.Error(this, string.Format("Failed to register for notification, code={0}", ret));
				}
			}
			catch (ThreadInterruptedException) {
			} catch (Exception e)	{
				Log.Error(this, e.ToString());
			}
		}

		private readonly Thread _notifyThread;

		#region LazyLoad
		    private static readonly Lazy<NetworkAddressChangeNotifier> LazyInstance = new Lazy<NetworkAddressChangeNotifier>(() => {
		        return new NetworkAddressChangeNotifier();
		    }, LazyThreadSafetyMode.ExecutionAndPublication);
		#endregion

	}

}
