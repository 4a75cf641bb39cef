/*
 * Wires up the launcher page: it finds the LauncherView by name inside a new LauncherPage and
 * creates a LauncherViewController as that view's DataContext. Refresh, handler attachment,
 * detachment and disposal are all forwarded to that controller.
 */
using BrataNo.Core.Context;
using BrataNo.UserInterface.Controllers.Launcher;
using BrataNo.UserInterface.Mediators;
using BrataNo.UserInterface.Screens.Launcher;
using BrataNo.UserInterface.Screens.Validation;
using BrataNo.UserInterface.Views.Launcher;
using BrataNo.UserInterface.Views.Resources;
using BrataNo.UserInterface.Views.Validation;

namespace BrataNo.UserInterface.Containers
{
    public class LauncherPageContainer : BasePageContainer
    {
        private LauncherView m_launcherView;
        private LauncherViewController m_launcherController;

        #region Constructors
        /// <summary>
        /// The LauncherPage is created here and passed to the base, whose constructor runs the
        /// three initializers below before this empty body.
        /// </summary>
        public LauncherPageContainer(ApplicationContext context, Mediator mediator) : base(new LauncherPage(), context, mediator)
        {

        }
        #endregion //Constructors

        #region BasePageContainer Implementation

        protected override void InitializeViews()
        {
            // Runs before InitializeBindings, so the view is found before its DataContext is
            // assigned.
            m_launcherView = Page.FindName(ViewNames.LauncherViewName) as LauncherView;
        }

        protected override void InitializeControllers()
        {
            m_launcherController = new LauncherViewController(Context, Mediator);
        }

        /// <summary>
        /// Setting the controller as DataContext lets the view's XAML bindings read the
        /// controller's properties.
        /// </summary>
        protected override void InitializeBindings()
        {
            m_launcherView.DataContext = m_launcherController;
        }

        protected override void Refresh()
        {
            m_launcherController.Refresh();
        }

        protected override void AttachHandlers()
        {
            m_launcherController.AttachHandlers();
        }

        protected override void DetachHandlers()
        {
            // Called when another page replaces this one, so the launcher controller stops
            // handling mediator events while it is not shown.
            m_launcherController.DetachHandlers();
        }

        public override void Dispose()
        {
            m_launcherController.Dispose();
        }

        #endregion //BasePageContainer Implementation
    }
}
