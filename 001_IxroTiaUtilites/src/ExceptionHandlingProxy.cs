/*
 * Routes calls through one place that logs them and converts their exceptions. Objects are wrapped
 * behind a remoting transparent proxy, and event handlers behind a plain method. With verbose
 * logging on, each call gets a short id and is logged before and after, with its arguments and
 * duration. Calls on a type named ILogProcessor are not logged this way. An exception not marked
 * IExceptionForClient is logged in full under a unique key and replaced by a generic one naming
 * that key. Client exceptions are logged at info level and kept. Either way ProcessorConfig marks
 * the exception as logged.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Permissions;
using IxroTia.Utilites.ProcessorFramework;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace IxroTia.Utilites
{
    public class ExceptionHandlingProxy
    {
        /// <summary>
        /// T must be an interface or a MarshalByRefObject type for RealProxy. The returned object
        /// forwards every call to Invoke below.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand)]
        public static T Proxy<T>(T instance)
        {
            return (T)new ExceptionHandlingProxy<T>(instance).GetTransparentProxy();
        }

        /// <summary>
        /// Returns a delegate bound to a new event proxy. Subscribing it in place of the raw
        /// handler keeps handler exceptions from reaching whoever raised the event.
        /// </summary>
        public static EventHandler<TEventArgs> Event<TEventArgs>(EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            return new ExceptionHandlingEventProxy<TEventArgs>(handler).ProxyHandler;
        }
    }

    public class ExceptionHandlingProxy<T> : RealProxy
    {
        private readonly T _instance;

        /// <summary>
        /// Passing typeof(T) to the base sets the type that the transparent proxy presents to
        /// callers.
        /// </summary>
        public ExceptionHandlingProxy(T instance) : base(typeof(T))
        {
            _instance = instance;
        }

        [PermissionSet(SecurityAction.LinkDemand)]
        public static T Proxy(T instance)
        {
            return (T)new ExceptionHandlingProxy<T>(instance).GetTransparentProxy();
        }

        [DebuggerStepThrough]
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override IMessage Invoke(IMessage msg)
        {
            // Every call made through the transparent proxy arrives here as a message. Property
            // access arrives as calls to the getter and setter methods.
            var methodCall = (IMethodCallMessage) msg;
            var method = (MethodInfo) methodCall.MethodBase;

            try
            {

                string logId = null;
                string strippedTypeName = null;
                string methodName = null;
                string joinedArgs = null;

                // Argument formatting only happens under verbose logging. A failure while
                // formatting goes to Log.ErrorOnce and does not stop the real call.
                var logVerbose = Log.IsVerboseEnabled();
                if (logVerbose) {
                    try {
                        logId = $"{MathUtil.RandomTokenLetters(4)}{MathUtil.RandomTokenNumbers(2)}";
                        strippedTypeName = (method.DeclaringType == null) ? "NULL" : method.DeclaringType.Name;
                        methodName = method.Name;
                        IEnumerable<object> inArgs = methodCall.InArgs;

                        // Compared by simple type name, so calls into ILogProcessor produce no
                        // verbose lines, neither here nor after the call.
                        if (strippedTypeName == nameof(ILogProcessor)) {
                            logVerbose = false;
                        } else {

                            // For method names containing "auth" or "password", string arguments
                            // are masked and the rest are shown, so ("bob", "secret", 3) logs as
                            // ******, ******, 3.
                            if (methodName.ContainsAny("auth", "password") && inArgs != null) {
                                inArgs = methodCall.InArgs.Select(arg => new {arg, s = arg as string}).Select(a => {
                                    if (a.s != null)
                                        return "******";
                                    return a.arg;
                                });

                            }

                            // Each argument becomes Log.ScalarOrTypeName, passed through Left(25),
                            // and the results are joined with ", ".
                            joinedArgs = inArgs.FoldToDelimitedList(a => Log.ScalarOrTypeName(a).Left(25), ", ");

                            Log.Verbose(typeof(ExceptionHandlingProxy), "Proxying {0} {1}.{2}({3})", logId, strippedTypeName, methodName, joinedArgs);
                        }
                    } catch (Exception logEx) {
                        Log.ErrorOnce(this, StringUtil.SafeFormat("Error logging verbose call to {0}.", () => method.Name), logEx);
                    }
                }

                var sw = Stopwatch.StartNew();
                // The real call gets the original arguments; only the logged copy is masked.
                var result = method.Invoke(_instance, methodCall.InArgs);
                sw.Stop();

                if (logVerbose) {

                    var resultTypeOrScalar = Log.ScalarOrTypeName(result);
                    
                    // Whole milliseconds are divided by 1000 and shown to three places, so 1234 ms
                    // prints as 1.234 seconds.
                    Log.Verbose(typeof(ExceptionHandlingProxy), "Proxyied {0} {1}.{2}({3}) returned {4} in {5:0.000} seconds", logId, strippedTypeName, methodName, joinedArgs, resultTypeOrScalar.Left(25), sw.ElapsedMilliseconds / 1000.0);
                }

                // Only the return value is passed back; the out-argument list is empty.
                return new ReturnMessage(result, null, 0, methodCall.LogicalCallContext, methodCall);
            }
            catch (Exception ex)
            {
                // Method.Invoke wraps the target's exception in TargetInvocationException.
                // Unwrapping it lets the check below see the target's own exception type.
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;

                var uniqueKey = Log.GenerateUniqueKey();
                if (!(ex is IExceptionForClient))
                {
                    // Unlike the verbose line, arguments here are not cut down. When the method
                    // name mentions auth or password, all of them are replaced by a single ******.
                    object loggedArgs = method.Name.ContainsAny("auth", "password") ? (object)"******" : methodCall.InArgs.ToList("\r\n\t");
                    Log.Error(typeof(T), ex, "{0}: An error occurred invoking {1}.{2}(). Arguments:\r\n\t{3}", uniqueKey, Log.TypeName(typeof (T)), method.Name, loggedArgs);
                    // The caller sees only this message, whose key points to the full logged
                    // error.
                    ex = new Exception("An error occurred and was logged as " + uniqueKey + ".");
                }
                else
                    Log.Info(typeof (T), ex.Message);

                ProcessorConfig.MarkLogged(ex);

                // An exception inside a ReturnMessage is thrown by the transparent proxy at the
                // caller.
                return new ReturnMessage(ex, msg as IMethodCallMessage);
            }
        }
    }

    public class ExceptionHandlingEventProxy<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly EventHandler<TEventArgs> _handler;
        private readonly string _methodName;
        private readonly string _declaringTypeName;

        /// <summary>
        /// The method and type names are captured once for logging; with a null handler they stay
        /// null.
        /// </summary>
        public ExceptionHandlingEventProxy(EventHandler<TEventArgs> handler)
        {
            _handler = handler;

            if (handler == null)
                return;

            var method = handler.Method;
            var declaringType = method.DeclaringType;

            _methodName = method.Name;
            _declaringTypeName = declaringType == null ? "null" : Log.TypeName(declaringType);
        }

        public void ProxyHandler(object sender, TEventArgs args)
        {
            string logId = null;

            try
            {
                var logVerbose = Log.IsVerboseEnabled();
                if (logVerbose) {
                    try {
                        logId = $"{MathUtil.RandomTokenLetters(4)}{MathUtil.RandomTokenNumbers(2)}";
                        // Here the check uses the name from Log.TypeName, captured in the
                        // constructor.
                        if (_declaringTypeName == nameof(ILogProcessor)) {
                            logVerbose = false;
                        } else {
                            Log.Verbose(typeof(ExceptionHandlingProxy), "Proxying {0} {1}.{2}({3}, {4})", logId, _declaringTypeName, _methodName, Log.TypeName(sender), Log.PropertiesSimple(args));
                        }
                    } catch (Exception logEx) {
                        Log.ErrorOnce(this, logEx, "Error logging verbose call to {0}.", _methodName);
                    }
                }

                var sw = Stopwatch.StartNew();
                _handler.Invoke(sender, args);
                sw.Stop();

                if (logVerbose) {
                    Log.Verbose(typeof(ExceptionHandlingProxy), "Proxyied {0} {1}.{2}(..) in {3:0.000}.", logId, _declaringTypeName, _methodName, sw.ElapsedMilliseconds / 1000.0);
                }


            }
            catch (Exception ex)
            {
                // Unlike the method proxy, nothing is rethrown. After logging, ProxyHandler
                // returns normally, so the event raiser carries on as if the handler succeeded.
                var uniqueKey = Log.GenerateUniqueKey();
                if (!(ex is IExceptionForClient)) {
                    Log.Error(typeof(ExceptionHandlingProxy), ex, "{0}: An error occurred invoking {1}.{2}(..). Arguments:\n    {3}{4}", uniqueKey, _declaringTypeName, _methodName, sender, Log.Properties(args));
                    ex = new Exception("An error occurred and was logged as " + uniqueKey + ".");
                } else {
                    Log.Info(typeof (ExceptionHandlingProxy), ex.Message);
                }
                ProcessorConfig.MarkLogged(ex);
            }
        }
    }
}
