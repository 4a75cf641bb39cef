/*
 * Base class for a page shown in the application window. It wraps a WPF Page, and subclasses build
 * their views, controllers and bindings in that fixed order. Controller handlers are attached only
 * while the page is loaded.
 */
using BrataNo.Core.Context;
using BrataNo.UserInterface.Mediators;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrataNo.UserInterface.Containers
{
    public abstract class BasePageContainer : IDisposable
    {
        /// <summary>
        /// The abstract initializers run from the base constructor, so subclass overrides execute
        /// before the subclass constructor body and cannot rely on anything set there.
        /// </summary>
        public BasePageContainer(Page page, ApplicationContext context, Mediator  mediator)
        {
            Page = page;
            Context = context;
            Mediator = mediator;

            InitializeViews();
            InitializeControllers();
            InitializeBindings();
        }

        /// <summary>
        /// Refreshes before attaching handlers, then places the page in the window as its content.
        /// </summary>
        public void Load(Window window)
        {
            Refresh();
            AttachHandlers();
            window.Content = Page;
        }

        public void Unload()
        {
            DetachHandlers();
        }

        protected abstract void InitializeViews();

        protected abstract void InitializeControllers();

        protected abstract void InitializeBindings();
        
        protected abstract void Refresh();

        protected abstract void AttachHandlers();

        protected abstract void DetachHandlers();

        public virtual void Dispose()
        {
        }

        public Page Page { get; private set; }

        public ApplicationContext Context { get; private set; }

        public Mediator Mediator { get; private set; }
    }
}
