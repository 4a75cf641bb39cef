/*
 * Central event hub that lets UI parts signal application stages without referencing each other.
 * These stages include the splash screen closing, launcher installation, update checks and update
 * requests, validation and launch requests, and shutdown or close. Each Alert method raises
 * exactly one parameterless event, with the mediator as sender and EventArgs.Empty as arguments.
 * Subscribers run synchronously on the calling thread in subscription order. An exception thrown
 * by one subscriber propagates to the Alert caller and skips the remaining subscribers. Raising an
 * event that has no subscribers does nothing.
 */
using System;

namespace BrataNo.UserInterface.Mediators
{
    /// <summary>
    /// Holds no state beyond its event subscriptions. A handler that touches WPF elements and may
    /// be raised from a worker thread has to marshal itself, for example through
    /// BaseController.InvokeInGuiThread.
    /// </summary>
    public class Mediator
    {
		public event EventHandler InitialCheckForUpdate;
        public event EventHandler SplashScreenClosed;
        public event EventHandler LauncherInstalled;
        public event EventHandler TryInstallLauncher;
        public event EventHandler CheckForUpdates;
        public event EventHandler ValidationRequestReceived;
        public event EventHandler ValidationRequestProcessed;
        public event EventHandler LaunchRequestReceived;
        public event EventHandler LaunchRequestProcessed;
        
        public event EventHandler ShutdownApplicationRequested;
        public event EventHandler CloseApplicationRequested;

        public event EventHandler InitialUpdateApplicationRequested;
		public event EventHandler InitialUpdaterDisposed;
		public event EventHandler InitialUpdateRequiredButDisabled;
		public event EventHandler UpdateApplicationRequested;
        public event EventHandler UpdateApplicationInitialised;
        public event EventHandler InitialUpdateApplicationInitialised;
		public event EventHandler ErrorWhileWindowHidden;
		public event EventHandler RestartWindows;

		public void AlertInitialCheckForUpdate()
		{
			// The null-conditional invoke reads the delegate once, so a concurrent unsubscribe
			// cannot turn the invocation into a call on null.
			InitialCheckForUpdate?.Invoke(this, EventArgs.Empty);
		}
        
		public void AlertInitialUpdaterDisposed()
		{
			InitialUpdaterDisposed?.Invoke(this, EventArgs.Empty);
		}

		public void AlertInitialUpdateRequiredButDisabled()
		{
			InitialUpdateRequiredButDisabled?.Invoke(this, EventArgs.Empty);
		}

		public void AlertInitialUpdateApplicationRequested()
		{
			InitialUpdateApplicationRequested?.Invoke(this, EventArgs.Empty);
		}

        public void AlertSplashScreenClosed()
        {
            // The field is null when nobody has subscribed, so this check keeps the raise from
            // throwing NullReferenceException.
            if (this.SplashScreenClosed != null)
            {
                this.SplashScreenClosed(this, EventArgs.Empty);
            }
        }

        public void AlertLauncherInstalled()
        {
            if (this.LauncherInstalled != null)
            {
                this.LauncherInstalled(this, EventArgs.Empty);
            }
        }

        public void AlertTryInstallLauncher()
        {
            if (this.TryInstallLauncher != null)
            {
                this.TryInstallLauncher(this, EventArgs.Empty);
            }
        }

        public void AlertCheckForUpdates()
        {
            if (this.CheckForUpdates != null)
            {
                this.CheckForUpdates(this, EventArgs.Empty);
            }
        }

        public void AlertValidationRequestReceived()
        {
            if (this.ValidationRequestReceived != null)
            {
                this.ValidationRequestReceived(this, EventArgs.Empty);
            }
        }

        public void AlertValidationRequestProcessed()
        {
            if (this.ValidationRequestProcessed != null)
            {
                this.ValidationRequestProcessed(this, EventArgs.Empty);
            }
        }

        public void AlertLaunchRequestReceived()
        {
            if (this.LaunchRequestReceived != null)
            {
                this.LaunchRequestReceived(this, EventArgs.Empty);
            }
        }

        public void AlertLaunchRequestProcessed()
        {
            if (this.LaunchRequestProcessed != null)
            {
                this.LaunchRequestProcessed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises ShutdownApplicationRequested. Like AlertCloseApplication and
        /// AlertUpdateApplication, the method name drops the event's Requested suffix.
        /// </summary>
        public void AlertShutdownApplication()
        {
            ShutdownApplicationRequested?.Invoke(this, EventArgs.Empty);
        }

        public void AlertCloseApplication()
        {
            // Copying the delegate to a local means the null check and the call see the same
            // delegate, even if another thread changes subscriptions in between.
            var handler = CloseApplicationRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void AlertUpdateApplication()
        {
            var handler = UpdateApplicationRequested;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises InitialUpdateApplicationInitialised. The similarly named
        /// UpdateApplicationInitialised event is raised by the next method instead.
        /// </summary>
        public void AlertInitUpdateApplicationInitialised()
        {
            var handler = InitialUpdateApplicationInitialised;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void AlertUpdateApplicationInitialised()
        {
            var handler = UpdateApplicationInitialised;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void AlertRestartWindows()
        {
            var handler = RestartWindows;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Like the other Alert methods, this passes no error details, so subscribers learn only
        /// that the event occurred.
        /// </summary>
        public void AlertErrorWhileWindowHidden()
        {
            var handler = ErrorWhileWindowHidden;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
