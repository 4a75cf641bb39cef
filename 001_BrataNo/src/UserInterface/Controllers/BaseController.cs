/*
 * Base class for UI controllers. The constructor takes the session, service registry and logger
 * from the application context and records the dispatcher of the thread that builds the
 * controller. Refresh, AttachHandlers, DetachHandlers and Dispose each forward to a protected
 * virtual hook whose default does nothing. The InvokeInGuiThread family runs a delegate directly
 * when the caller is already on that dispatcher's thread. Otherwise it queues the delegate there
 * and returns without waiting.
 */
using BrataNo.Core.Context;
using BrataNo.Core.Session;
using BrataNo.UserInterface.Mediators;
using BrataNo.Core.Services;
using System;
using System.Windows;
using BrataNo.Core.Logger;
using System.Windows.Threading;

namespace BrataNo.UserInterface.Controllers
{
    public abstract class BaseController : DependencyObject, IController
    {
        /// <summary>
        /// This is the dispatcher of whichever thread ran the constructor, and the marshalling
        /// helpers treat it as the GUI thread. A controller built on a worker thread would marshal
        /// to that worker's dispatcher instead.
        /// </summary>
        private readonly Dispatcher guiThreadDispatcher;

        protected ApplicationContext Context
        {
            get;
            private set;
        }

        protected Session Session
        {
            get;
            private set;
        }

        protected Mediator Mediator
        {
            get;
            private set;
        }

        protected ServiceRegistry Services
        {
            get;
            private set;
        }

        protected ILogger Logger
        {
            get;
            private set;
        }

        /// <summary>
        /// Session, Services and Logger are read once here. A null context therefore throws
        /// NullReferenceException, and a later reassignment of the context's session is not
        /// reflected in these properties.
        /// </summary>
        public BaseController(ApplicationContext context, Mediator mediator)
        {
            this.guiThreadDispatcher = Dispatcher.CurrentDispatcher;

            this.Context = context;
            this.Session = Context.Session;
            this.Services = Context.Services;
            this.Mediator = mediator;
            this.Logger = Session.Logger;
        }

        public void Refresh()
        {
            this.RefreshHook();
        }

        public void AttachHandlers()
        {
            this.AttachHandlersHook();
        }

        public void DetachHandlers()
        {
            this.DetachHandlersHook();
        }

        public void Dispose()
        {
            this.DisposeHook();
        }

        /// <summary>
        /// Off the GUI thread, BeginInvoke queues f at the dispatcher's default priority and
        /// returns at once, so the caller cannot rely on f having run. On the GUI thread, f runs
        /// synchronously before this method returns.
        /// </summary>
        protected void InvokeInGuiThread(Action f)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(f);
            }
            else
            {
                f();
            }
        }

        protected void InvokeInGuiThread<T>(Action<T> f, T arg)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg)));
            }
            else
            {
                f(arg);
            }
        }

        /// <summary>
        /// This matches the one-argument InvokeInGuiThread except that the queued call uses
        /// DispatcherPriority.Send, the highest priority. It therefore runs ahead of pending
        /// normal-priority dispatcher work.
        /// </summary>
        protected void InvokeInImmediateGuiThread<T>(Action<T> f, T arg)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg)), DispatcherPriority.Send);
            }
            else
            {
                f(arg);
            }
        }

        protected void InvokeInGuiThread<T1, T2>(Action<T1, T2> f, T1 arg1, T2 arg2)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg1, arg2)));
            }
            else
            {
                f(arg1, arg2);
            }
        }

        protected void InvokeInGuiThread<T1, T2, T3>(Action<T1, T2, T3> f, T1 arg1, T2 arg2, T3 arg3)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg1, arg2, arg3)));
            }
            else
            {
                f(arg1, arg2, arg3);
            }
        }

        /// <summary>
        /// The Func overloads marshal the same way, but the result is discarded on both paths, so
        /// they cannot return a value to the caller.
        /// </summary>
        protected void InvokeInGuiThread<Tret>(Func<Tret> f)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(f);
            }
            else
            {
                f();
            }
        }

        protected void InvokeInGuiThread<T, Tret>(Func<T, Tret> f, T arg)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg)));
            }
            else
            {
                f(arg);
            }
        }

        protected void InvokeInGuiThread<T1, T2, Tret>(Func<T1, T2, Tret> f, T1 arg1, T2 arg2)
        {
            if (!this.guiThreadDispatcher.CheckAccess())
            {
                this.guiThreadDispatcher.BeginInvoke(new Action(() => f(arg1, arg2)));
            }
            else
            {
                f(arg1, arg2);
            }
        }

        /// <summary>
        /// The hooks are empty, so a subclass overrides only the lifecycle steps it needs and does
        /// not have to call the base version.
        /// </summary>
        protected virtual void RefreshHook()
        {

        }

        protected virtual void AttachHandlersHook()
        {

        }

        protected virtual void DetachHandlersHook()
        {

        }

        protected virtual void DisposeHook()
        {

        }
    }
}
