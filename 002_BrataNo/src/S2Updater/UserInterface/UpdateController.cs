/*
 * Serves as the view model for the update window: dependency properties hold the heading, status
 * text, progress and the two mutually exclusive view states, progress and error. UpdateContainer
 * calls ChangeUpdateStage, UpdateProgressValue and SetErrorStage from any thread. Each setter goes
 * through InvokeInGuiThread, which runs it directly on the UI thread or queues it on the
 * Dispatcher otherwise. The close and restart commands only raise events, and the owner decides
 * what happens next.
 */
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using BrataNo.UserInterface.Controllers.Common;
using System;
using System.Windows;
using System.Windows.Input;

namespace S2Updater.UserInterface
{
    /// <summary>
    /// A DependencyObject's values may only be set on the thread that created it (here the UI
    /// thread, in DisplayUpdateScreen), which is why every setter is marshalled.
    /// </summary>
    public class UpdateController : DependencyObject
    {
        private LanguageData m_languageData;
        private ILogger m_logger;

        /// <summary>
        /// Raised by CloseApplicationCommand; UpdateContainer subscribes and tears the application
        /// down.
        /// </summary>
        public event EventHandler CloseApplicationRequested;
        /// <summary>
        /// Raised by RestartWindowsCommand.
        /// </summary>
        public event EventHandler RestartWindowsRequested;

        /// <summary>
        /// The starting state has neither the progress nor the error view state set, both buttons
        /// hidden and the progress at 0.
        /// </summary>
        public UpdateController(LanguageData languageData, ILogger logger)
        {
            m_languageData = languageData;
            m_logger = logger;

            UpdateEnabled = true;
            IsCloseButtonVisible = false;
            IsRestartWindowsButtonVisible = false;

            ProgressValue = 0;
            IsUpdateViewProgressState = false;
            IsUpdateViewErrorState = false;

            UpdateAvailableText = m_languageData.UpdaterMainUpdating;
            UpdateStatusText = string.Empty;
            AdditionalInformationText = string.Empty;

            CloseApplicationCommand = new CommandHandler(() => RequestCloseApplication());
            RestartWindowsCommand = new CommandHandler(() => RequestRestartWindows());
        }

        /// <summary>
        /// Enters the progress state, replaces the status text and resets the bar. For example,
        /// ChangeUpdateStage(UnpackingUpdate) shows that text with ProgressValue 0 until the next
        /// progress event.
        /// </summary>
        public void ChangeUpdateStage(string statusText)
        {
            InvokeInGuiThread(() => SetUpdateViewProgressState());
            m_logger.LogInformation(this, "Changing update stage : " + statusText);
            this.InvokeInGuiThread(SetUpdateStatusText, statusText);
            this.InvokeInGuiThread(UpdateProgress, 0);
        }

        /// <summary>
        /// Switches to the error state, shows the close button, hides the restart button and
        /// replaces all three texts. ProgressValue is left as it was.
        /// </summary>
        public void SetErrorStage(string errorMessage)
        {
            m_logger.LogInformation(this, "Changing to error state : " + errorMessage);

            InvokeInGuiThread(() => SetUpdateViewErrorState());
            this.InvokeInGuiThread(SetCloseButtonVisible, true);
            this.InvokeInGuiThread(SetRestartWindowsButtonVisible, false);
            this.InvokeInGuiThread(SetUpdateAvailableText, m_languageData.UpdaterMainUpdateFailed);
            this.InvokeInGuiThread(SetUpdateStatusText, errorMessage);
            this.InvokeInGuiThread(SetAdditionalInformationText, m_languageData.UpdaterMessageContactSupport);
        }

        /// <summary>
        /// No range is enforced; the value goes straight to ProgressValue.
        /// </summary>
        public void UpdateProgressValue(int progressValue)
        {
            this.InvokeInGuiThread(UpdateProgress, progressValue);
        }

        /// <summary>
        /// Only disables input via UpdateEnabled; nothing is closed.
        /// </summary>
        public void CloseDialog()
        {
            InvokeInGuiThread(() => CloseDialogImpl());
        }

        /// <summary>
        /// Empty, because no resources are held; event subscriptions are removed by the caller.
        /// </summary>
        public void Dispose()
        {
        }

        private void RequestCloseApplication()
        {
            // With no subscriber, the null-conditional call makes this a no-op.
            this.CloseApplicationRequested?.Invoke(this, EventArgs.Empty);
        }

        private void RequestRestartWindows()
        {
            this.RestartWindowsRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forces the progress state on every update, so a progress event arriving after
        /// SetErrorStage flips the view back to progress while the error texts remain.
        /// </summary>
        private void UpdateProgress(int progressValue)
        {
            InvokeInGuiThread(() => SetUpdateViewProgressState());
            ProgressValue = progressValue;
        }

        private void SetUpdateStatusText(string updateText)
        {
            UpdateStatusText = updateText;
        }

        private void SetAdditionalInformationText(string text)
        {
            AdditionalInformationText = text;
        }

        private void SetUpdateAvailableText(string text)
        {
            UpdateAvailableText = text;
        }

        private void SetCloseButtonVisible(bool visible)
        {
            IsCloseButtonVisible = visible;
        }

        private void SetRestartWindowsButtonVisible(bool visible)
        {
            IsRestartWindowsButtonVisible = visible;
        }

        private void SetIsUpdateViewErrorState(bool value)
        {
            IsUpdateViewErrorState = value;
        }

        private void SetIsUpdateViewProgressState(bool value)
        {
            IsUpdateViewProgressState = value;
        }

        /// <summary>
        /// The two flags are set as a pair so that at most one of them is true.
        /// </summary>
        private void SetUpdateViewProgressState()
        {
            this.InvokeInGuiThread(SetIsUpdateViewErrorState, false);
            this.InvokeInGuiThread(SetIsUpdateViewProgressState, true);
        }

        /// <summary>
        /// Clears both flags, returning to the neutral state the constructor starts in.
        /// </summary>
        private void SetUpdateViewUserInputState()
        {
            this.InvokeInGuiThread(SetIsUpdateViewErrorState, false);
            this.InvokeInGuiThread(SetIsUpdateViewProgressState, false);
        }

        private void SetUpdateViewErrorState()
        {
            this.InvokeInGuiThread(SetIsUpdateViewErrorState, true);
            this.InvokeInGuiThread(SetIsUpdateViewProgressState, false);
        }

        private void CloseDialogImpl()
        {
            UpdateEnabled = false;
        }

        /// <summary>
        /// Off the UI thread, BeginInvoke queues the action and returns at once; on the UI thread,
        /// nested calls run inline.
        /// </summary>
        private void InvokeInGuiThread(Action f)
        {
            // Ensure execution of all threads
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(f);
            }
            else
            {
                f();
            }
        }

        /// <summary>
        /// The argument is captured in a closure, so the queued call uses the value passed at call
        /// time.
        /// </summary>
        protected void InvokeInGuiThread<T>(Action<T> f, T arg)
        {
            // Ensure execution of all threads
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => f(arg)));
            }
            else
            {
                f(arg);
            }
        }

        #region Bindings

        /// <summary>
        /// Current update progress.
        /// 0 - 0%
        /// 100 - 100%
        /// </summary>
        public int ProgressValue
        {
            // Registered without metadata, so the default is 0.
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Is update dialog able to accept user inputs.
        /// </summary>
        public bool UpdateEnabled
        {
            get { return (bool)GetValue(UpdateEnabledProperty); }
            set { SetValue(UpdateEnabledProperty, value); }
        }

        /// <summary>
        /// Is the close button shown.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
            set { SetValue(IsCloseButtonVisibleProperty, value); }
        }

        public bool IsRestartWindowsButtonVisible
        {
            get { return (bool)GetValue(IsRestartWindowsButtonVisibleProperty); }
            set { SetValue(IsRestartWindowsButtonVisibleProperty, value); }
        }

        public bool IsUpdateViewProgressState
        {
            get { return (bool)GetValue(IsUpdateViewProgressStateProperty); }
            set { SetValue(IsUpdateViewProgressStateProperty, value); }
        }

        public bool IsUpdateViewErrorState
        {
            get { return (bool)GetValue(IsUpdateViewErrorStateProperty); }
            set { SetValue(IsUpdateViewErrorStateProperty, value); }
        }

        /// <summary>
        /// Current bottom text (describes current step)
        /// </summary>
        public string WaitForUpdateText
        {
            // These caption getters are plain CLR properties, not dependency properties, so a
            // binding reads them once and receives no change notification.
            get { return this.m_languageData.WaitForUpdate; }
        }

        /// <summary>
        /// Close button caption.
        /// </summary>
        public string CloseButtonText
        {
            get { return this.m_languageData.CloseButton; }
        }

        public string RestartWindowsButtonText
        {
            get { return this.m_languageData.RestartWindowsButton; }
        }

        /// <summary>
        /// Current bottom text (describes current process)
        /// </summary>
        public string UpdateStatusText
        {
            get { return (string)GetValue(UpdateStatusTextProperty); }
            set { SetValue(UpdateStatusTextProperty, value); }
        }

        /// <summary>
        /// Aditional information text (describes current process)
        /// </summary>
        public string AdditionalInformationText
        {
            get { return (string)GetValue(AdditionalInformationTextProperty); }
            set { SetValue(AdditionalInformationTextProperty, value); }
        }

        /// <summary>
        /// Main heading text.
        /// </summary>
        public string UpdateAvailableText
        {
            get { return (string)GetValue(UpdateAvailableTextProperty); }
            set { SetValue(UpdateAvailableTextProperty, value); }
        }

        #endregion Bindings

        #region Commands

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public ICommand CloseApplicationCommand { get; private set; }

        public ICommand RestartWindowsCommand { get; private set; }

        #endregion Commands

        #region Dependency properties

        /// <summary>
        /// All of these are registered without PropertyMetadata, so their defaults are false, 0 or
        /// null until the constructor sets them.
        /// </summary>
        public static readonly DependencyProperty IsCloseButtonVisibleProperty =
            DependencyProperty.Register("IsCloseButtonVisible", typeof(bool), typeof(UpdateController));

        public static readonly DependencyProperty IsRestartWindowsButtonVisibleProperty =
            DependencyProperty.Register("IsRestartWindowsButtonVisible", typeof(bool), typeof(UpdateController));

        public static readonly DependencyProperty UpdateEnabledProperty =
            DependencyProperty.Register("UpdateEnabled", typeof(bool), typeof(UpdateController));

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(UpdateController));

        public static readonly DependencyProperty UpdateAvailableTextProperty =
            DependencyProperty.Register("UpdateAvailableText", typeof(string), typeof(UpdateController));
            
        public static readonly DependencyProperty UpdateStatusTextProperty =
            DependencyProperty.Register("UpdateStatusText", typeof(string), typeof(UpdateController));

        public static readonly DependencyProperty AdditionalInformationTextProperty =
            DependencyProperty.Register("AdditionalInformationText", typeof(string), typeof(UpdateController));

        public static readonly DependencyProperty RestartWindowsTextProperty =
            DependencyProperty.Register("RestartWindowsText", typeof(string), typeof(UpdateController));

        public static readonly DependencyProperty IsUpdateViewProgressStateProperty =
            DependencyProperty.Register("IsUpdateViewProgressState", typeof(bool), typeof(UpdateController));

        public static readonly DependencyProperty IsUpdateViewErrorStateProperty =
            DependencyProperty.Register("IsUpdateViewErrorState", typeof(bool), typeof(UpdateController));

        #endregion Dependency properties
    }
}
