/*
 * Wraps a script object received as a COM interface pointer so that its methods can be called by
 * name through late binding. When a call fails and the script engine's site has recorded an error,
 * that error is rethrown instead. ScriptException carries script error details, and its setters
 * are internal.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;


namespace PelriRio.core
{
    public sealed class ParsedScript : IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, and after that CallMethod throws InvalidOperationException.
        /// </summary>
        private object _dispatch;
        private readonly ScriptEngine _engine;

        internal ParsedScript (ScriptEngine engine, IntPtr dispatch)
        {
            _engine = engine;
            // Turns the raw IUnknown pointer into a managed wrapper that reflection can call.
            _dispatch = Marshal.GetObjectForIUnknown (dispatch);
        }

        // Script parsed by the Jint engine behind ScriptEngine: calls go to engine.Invoke.
        internal ParsedScript (ScriptEngine engine, Jint.Engine jsEngine)
        {
            _engine = engine;
            _dispatch = jsEngine;
        }

        public object CallMethod (string methodName, params object[] arguments)
        {
            if (_dispatch == null)
            {
                throw new InvalidOperationException ();
            }
            if (methodName == null)
            {
                throw new ArgumentNullException ("methodName");
            }
            if (_dispatch is Jint.Engine)
            {
                return _engine.Invoke (methodName, arguments);
            }
            try
            {
                return _dispatch.GetType ().InvokeMember (methodName, BindingFlags.InvokeMethod, null, _dispatch, arguments);
            }
            catch
            {
                // When the site has recorded an exception, it replaces the reflection error so
                // callers see the script's own failure; otherwise the original exception is
                // rethrown.
                if (_engine.Site.LastException != null)
                {
                    throw _engine.Site.LastException;
                }
                throw;
            }
        }

        /// <summary>
        /// This is an explicit implementation, so it is reached through an IDisposable reference or
        /// a using block; a second call does nothing.
        /// </summary>
        void IDisposable.Dispose ()
        {
            if (_dispatch != null)
            {
                if (Marshal.IsComObject (_dispatch))
                    Marshal.ReleaseComObject (_dispatch);
                _dispatch = null;
            }
        }
    }

    [Serializable]
    public class ScriptException : Exception
    {
        public ScriptException () : base ("Script Exception")
        {
        }

        public ScriptException (String message) : base (message)
        {
        }

        /// <summary>
        /// Passing a null message makes the base class supply its default text.
        /// </summary>
        public ScriptException (Exception innerException) : base (null, innerException)
        {
        }

        public ScriptException (String message, Exception innerException) : base (message, innerException)
        {
        }

        protected ScriptException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }

        public string Description
        {
            get;
            internal set;
        }

        public int Line
        {
            get;
            internal set;
        }

        public int Column
        {
            get;
            internal set;
        }

        public int Number
        {
            get;
            internal set;
        }

        public string Text
        {
            get;
            internal set;
        }
    }
}
