/*
 * Keeps one shared stack of EventHandler callbacks, guarded by a static lock, and invokes every
 * one of them when the current AppDomain raises DomainUnload or ProcessExit. The rest of the file
 * defines exception types for module load failures. The static constructor creates the lock first
 * and then the single instance, whose constructor subscribes SingletonDomainUnload to both events.
 * Callers register through _ModuleUninitializer.AddHandler. The stack is enumerated and never
 * popped, so handlers run newest first, and each of the two events that fires runs the whole stack
 * again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using Autodesk.Revit.Attributes;

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a handler cannot be pushed while the
        /// stack is being enumerated.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets lockTaken only once the lock is held, so the finally block
            // releases it only if it was actually acquired, even when Enter is interrupted.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate's target in advance, so that it can be called inside the
                // constrained region when the stack is walked at unload.
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock must exist before the instance is built, because once the constructor
            // subscribes to the events, either of them may call SingletonDomainUnload, which locks
            // on it.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate serves both events, so the registered handlers run on whichever of them
            // fires.
            EventHandler value = SingletonDomainUnload;
            AppDomain.CurrentDomain.DomainUnload += value;
            AppDomain.CurrentDomain.ProcessExit += value;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // The Stack enumerator walks from top to bottom, so the most recently added
                // handler is called first; every handler receives the event's own source and
                // arguments.
                IEnumerator enumerator = GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }

    /// <summary>
    /// Inside this namespace the name Exception means this class, which is why the other types
    /// spell out System.Exception.
    /// </summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        protected Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        { }

        public Exception(string message)
            : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException)
        { }

        public ModuleLoadException(string message)
            : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The placeholders take, in order, the runtime type, the message, the inner exception text
        /// and the nested exception text; each is replaced by an empty string when absent.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private System.Exception nestedException;
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one GetObjectData writes, or a deserialized instance loses
            // its nested exception.
            NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public System.Exception NestedException
        {
            get
            {
                return nestedException;
            }
            set
            {
                nestedException = value;
            }
        }

        public override string ToString()
        {
            string innerExceptionText;
            if (InnerException != null)
            {
                innerExceptionText = InnerException.ToString();
            }
            else
            {
                innerExceptionText = string.Empty;
            }

            string nestedExceptionText;
            if (NestedException != null)
            {
                nestedExceptionText = NestedException.ToString();
            }
            else
            {
                nestedExceptionText = string.Empty;
            }

            // base.GetType() still yields the runtime type, so a derived class prints its own
            // name.
            return string.Format(formatString, new object[]
            {
                    base.GetType(),
                    (Message != null) ? Message : string.Empty,
                    (innerExceptionText != null) ? innerExceptionText : string.Empty,
                    (nestedExceptionText != null) ? nestedExceptionText : string.Empty
            });
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public OpenMPWithMultipleAppdomainsException() : base() { }
    }
}
