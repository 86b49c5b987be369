/*
 * Runs every discovered IRunAtStartup implementation once at startup and disposes them at
 * shutdown. Execute creates all implementations, sorts them by Priority and runs the synchronous
 * ones on the calling thread. It then runs the asynchronous ones, still in priority order, on a
 * single thread-pool work item. Any type whose name matches a file named disable_<TypeName> in the
 * root of c:\ is skipped. Shutdown disposes the ones that implement IDisposable and clears the
 * stored array, so a later Execute would discover and run them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using IxroTia.Utilites;

namespace IxroTia.Utilites
{
    public static class RunAtStartupHelper
    {
        private static IRunAtStartup[] _runables;

        public static void Execute()
        {
            // The stored array marks that Execute already ran; it is null again only after
            // Shutdown.
            if (_runables != null) return; //already ran
            _runables = ReflectionUtil.FindAndCreateAll<IRunAtStartup>();

            var disableFiles = new HashSet<string>();

            try
            {
                // Example: c:\disable_Foo.txt becomes disable_Foo without its extension, then Foo
                // after dropping the first 8 characters, then foo, which matches a type named Foo
                // in any letter case. Only SecurityException is caught, which leaves the set
                // empty.
                disableFiles = new HashSet<string>(new DirectoryInfo(@"c:\").GetFiles("disable_*", SearchOption.TopDirectoryOnly).Select(di => Path.GetFileNameWithoutExtension(di.Name)).Select(name => name.Substring(8).ToLower()));
            }
            catch (SecurityException)
            {}


            // Ascending order, so a priority of 100 runs before one of 5000.
            Array.Sort(_runables, (x, y) => x.Priority.CompareTo(y.Priority));

            var sync = _runables.Where(r => !r.Asynchronous).ToArray();
            var asyncRunnables = _runables.Where(r => r.Asynchronous).ToArray();
            Log.Debug(typeof(RunAtStartupHelper), "Starting the following processes synchronously {0}.", sync.Select(a => a.ToString()).Join("\r\n    "));
            Run(sync, disableFiles);
            if (asyncRunnables.Length > 0)
            {
                Log.Debug(typeof(RunAtStartupHelper), "Starting the following processes Asynchronously {0}.", asyncRunnables.Select(a => a.ToString()).Join("\r\n    "));
                // All asynchronous runnables share one work item, so they run one after another
                // and only after every synchronous one has returned.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Run(asyncRunnables, disableFiles);
                });
            }
        }

        private static void Run(Array runables, HashSet<string> disableFiles)
        {
            foreach (IRunAtStartup runable in runables)
            {
                if (runable != null)
                {
                    try
                    {
                        // Matching uses the simple type name in lower case, not the full name.
                        if (disableFiles.Contains(runable.GetType().Name.ToLower()))
                        {
                            Log.Info(typeof(RunAtStartupHelper), "Disabling {0}", runable.GetType().Name);
                        }
                        else
                        {
                            runable.Execute();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the loop goes on to the next runnable.
                        Log.Error(typeof(RunAtStartupHelper), StringUtil.SafeFormat("An error occurred executing {0}", runable.GetType().FullName), ex);
                    }
                }
            }
        }

        public static void Shutdown()
        {
            var runables = _runables;
            if (runables == null) return;
            // Shutdown locks on the array it read, so a second check inside the lock guards
            // against two Shutdown calls racing each other.
            lock (runables)
            {
                if (_runables == null) return;
                foreach (IRunAtStartup r in _runables)
                {
                    // Only disposable runnables are touched, in the same priority order used to
                    // run them.
                    if (r is IDisposable disposable)
                    {
                        try
                        {
                            disposable.Dispose();
                            Log.Info(typeof(RunAtStartupHelper), string.Format("Disposed {0}", r));
                        }
                        catch (Exception ex)
                        {
                            Log.Error(typeof(RunAtStartupHelper), "An error occurred shutting down " + r.GetType().FullName, ex);
                        }
                    }
                }
                // Clearing the field lets the null check at the top of this method and of Execute
                // see that shutdown happened.
                _runables = null;
            }
        }
    }
}
