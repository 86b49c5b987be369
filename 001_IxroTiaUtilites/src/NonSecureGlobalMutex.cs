/*
 * Wraps a named System.Threading.Mutex in the Global\ namespace. Its ACL grants the world SID full
 * control, so processes running under other accounts can open and wait on it. Constructors
 * normalise the name and call CreateMutex with the security built by
 * EveryOneHasFullAccessSecurity. WaitOne and ReleaseMutex pass straight through to the mutex, and
 * Dispose closes the handle once.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Our own implementation of a simple mutex which we can define
    /// the ACL for. The .Net supplied Mutex class doesn't offer any way
    /// to change the ACL.
    /// </summary>
    public class NonSecureGlobalMutex : IDisposable
    {
        private Mutex _mutex;
        private const string GLOBAL_PREFIX = @"Global\";

        private static MutexSecurity EveryOneHasFullAccessSecurity
        {
            get
            {
                // A new MutexSecurity is built on each read; the world SID covers every user.
                var mutexSecurity = new MutexSecurity();
                MutexAccessRule mutexAccessRule = 
                    new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl, AccessControlType.Allow);
                mutexSecurity.AddAccessRule(mutexAccessRule);
                return mutexSecurity;
            }
        }

        /// <summary>
        /// Every constructor adds the Global\ prefix, so processes of all sessions share the
        /// mutex. A null name throws here.
        /// </summary>
        public NonSecureGlobalMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            string globalName = name;

            // A name that already starts with Global\ is left unchanged, so "Global\x" and "x"
            // name the same mutex.
            if (!globalName.StartsWith(GLOBAL_PREFIX))
            {
                globalName = GLOBAL_PREFIX + name;
            }
            _mutex = CreateMutex(initiallyOwned, globalName, out createdNew);
        }

        public NonSecureGlobalMutex(bool initiallyOwned, string name)
        {
            bool dummy;
            // createdNew is discarded, so callers of this overload can't tell whether the mutex
            // already existed.
            _mutex = CreateMutex(initiallyOwned, name.StartsWith(GLOBAL_PREFIX) ? name : GLOBAL_PREFIX + name, out dummy);
        }

        public NonSecureGlobalMutex(string name)
        {
            bool dummy;
            _mutex = CreateMutex(false, name.StartsWith(GLOBAL_PREFIX) ? name : GLOBAL_PREFIX + name, out dummy);
        }

        private static Mutex CreateMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            return new Mutex(initiallyOwned, name,  out createdNew, EveryOneHasFullAccessSecurity);
        }

        public bool WaitOne()
        {
            return _mutex.WaitOne();
        }

        public bool WaitOne(TimeSpan timeout)
        {
            return _mutex.WaitOne(timeout);
        }

        public void ReleaseMutex()
        {
            // Throws if the calling thread does not own the mutex.
            _mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool explicitDisposing)
        {
            // Nulling the field makes a second Dispose a no-op. Calling WaitOne afterwards throws
            // NullReferenceException.
            if(_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }
    }
}
