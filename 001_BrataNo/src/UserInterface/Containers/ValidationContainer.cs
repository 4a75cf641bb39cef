/*
 * Wires up the validation page: it finds the ValidationView inside a new ValidationPage and
 * creates a ValidationViewController as that view's DataContext. Refresh, handler attachment,
 * detachment and disposal are all forwarded to that controller.
 */
using BrataNo.Core.Context;
using BrataNo.UserInterface.Controllers.Validation;
using BrataNo.UserInterface.Mediators;
using BrataNo.UserInterface.Screens.Validation;
using BrataNo.UserInterface.Views.Resources;
using BrataNo.UserInterface.Views.Validation;

namespace BrataNo.UserInterface.Containers
{
    public class ValidationContainer : BasePageContainer
    {
        private ValidationView m_validationView;
        private ValidationViewController m_validationController;

        #region Constructors

        /// <summary>
        /// The ValidationPage is created here and passed to the base, whose constructor runs the
        /// initializers before this empty body.
        /// </summary>
        public ValidationContainer(ApplicationContext context, Mediator mediator) : base(new ValidationPage(), context, mediator)
        {

        }

        #endregion //Constructors

        #region BasePageContainer Implementation
        protected override void InitializeViews()
        {
            // Looks up the view by the name in ViewNames, which must match the element name in the
            // page's XAML.
            m_validationView = Page.FindName(ViewNames.ValidationViewName) as ValidationView;
        }

        protected override void InitializeControllers()
        {
            m_validationController = new ValidationViewController(Context, Mediator);
        }

        protected override void InitializeBindings()
        {
            // Binding the controller as DataContext lets the validation view's XAML read its
            // properties.
            m_validationView.DataContext = m_validationController;
        }

        protected override void Refresh()
        {
            m_validationController.Refresh();
        }

        protected override void AttachHandlers()
        {
            m_validationController.AttachHandlers();
        }

        protected override void DetachHandlers()
        {
            m_validationController.DetachHandlers();
        }

        /// <summary>
        /// Called from the application's Closing handler, which disposes this container directly.
        /// </summary>
        public override void Dispose()
        {
            m_validationController.Dispose();
        }
        #endregion //BasePageContainer Implementation
    }
}
