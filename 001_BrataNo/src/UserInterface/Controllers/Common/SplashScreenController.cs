/*
 * View model for the splash screen; it uses dependency properties so the view can bind to
 * SplashEnabled and the status text. CloseSplashScreen starts a five-second DispatcherTimer. On
 * the first tick the timer is stopped and released, and SplashEnabled is set to false on the GUI
 * thread. Telling the rest of the application that the splash has closed is a separate step, done
 * through AlertSplashScreenClosed.
 */
using BrataNo.Core.Context;
using BrataNo.UserInterface.Mediators;
using System;
using System.Windows;
using System.Windows.Threading;

namespace BrataNo.UserInterface.Controllers.Common
{
    public class SplashScreenController : BaseController
    {
        public static readonly DependencyProperty SplashEnabledProperty = DependencyProperty.Register("SplashEnabled", typeof(bool), typeof(SplashScreenController));
        public static readonly DependencyProperty SplashScreenStatusTextProperty = DependencyProperty.Register("SplashScreenStatusText", typeof(string), typeof(SplashScreenController));

        private DispatcherTimer m_timer;

        /// <summary>
        /// Starts enabled, with status text from the session's language resources, so the splash
        /// has content before the timer begins.
        /// </summary>
        public SplashScreenController(ApplicationContext context, Mediator mediator) : base(context, mediator)
        {
            SplashEnabled = true;
            SplashScreenStatusText = Session.Language.SplashScreenStatus;
        }

        public void CloseSplashScreen()
        {
            // TimeSpan(0, 0, 5) is zero hours, zero minutes and five seconds. A DispatcherTimer
            // ticks on the dispatcher of the thread that created it.
            m_timer = new DispatcherTimer();
            m_timer.Tick += OnCloseTimer;
            m_timer.Interval = new TimeSpan(0, 0, 5);
            m_timer.Start();
        }

        #region Private Methods

        private void CloseDialogImpl()
        {
            SplashEnabled = false;
        }

        #endregion //Private Methods

        #region Base Controller Overrides
        protected override void RefreshHook()
        {
        }

        protected override void AttachHandlersHook()
        {
        }

        protected override void DetachHandlersHook()
        {
        }
        #endregion //Base Controller Overrides

        #region Event Handler

        /// <summary>
        /// Stops and unhooks the timer so it fires only once, then clears SplashEnabled through
        /// InvokeInGuiThread.
        /// </summary>
        private void OnCloseTimer(Object sender, EventArgs e)
        {
            m_timer.Stop();
            m_timer.Tick -= OnCloseTimer;
            m_timer = null;
            InvokeInGuiThread(CloseDialogImpl);
        }

        public void AlertSplashScreenClosed()
        {
            Mediator.AlertSplashScreenClosed();
        }
        #endregion //Event Handler

        #region Public Properties

        public bool SplashEnabled
        {
            get { return (bool)GetValue(SplashEnabledProperty); }
            set { SetValue(SplashEnabledProperty, value); }
        }

        public string SplashScreenStatusText
        {
            get { return (string)GetValue(SplashScreenStatusTextProperty); }
            set { SetValue(SplashScreenStatusTextProperty, value); }
        }

        #endregion //Public Properties
    }
}
