namespace b {
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Raised when the module's start fails. The message names the last stage that started.
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : Exception {

        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// Raised when cleaning up after a failed start fails too. It carries both exceptions, so
    /// neither is lost.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException {

        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) {
            this.NestedException = nestedException;
        }

        internal Exception NestedException { get; private set; }
    }

    /// <summary>
    /// How far one stage of the module's start has come.
    /// </summary>
    internal class Progress {
        internal enum State {
            NotStarted,
            Started,
            Completed
        }
    }

    /// <summary>
    /// Runs the handlers of every loaded module once when the domain unloads or the process exits,
    /// the last registered first.
    /// </summary>
    internal class ModuleUninitializer : Stack {
        private static object @lock = new object();

        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private ModuleUninitializer() {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        internal void AddHandler(EventHandler handler) {
            lock (ModuleUninitializer.@lock) {
                this.Push(handler);
            }
        }

        private void SingletonDomainUnload(object source, EventArgs arguments) {
            lock (ModuleUninitializer.@lock) {
                while (this.Count != 0) {
                    ((EventHandler)this.Pop())(source, arguments);
                }
            }
        }
    }

    /// <summary>
    /// Names this module, so its metadata tokens can be resolved.
    /// </summary>
    internal class ThisModule {
    }

    /// <summary>
    /// The module's start: the load message holder at 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct LanguageSupport {
    }
}
