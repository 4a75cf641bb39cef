using System;
using System.Windows;
using System.Windows.Input;
using BrataNo.Core.Context;
using BrataNo.UserInterface.Controllers.Common;
using BrataNo.UserInterface.Mediators;

namespace BrataNo.UserInterface.Controllers.Launcher
{
    /// <summary>
    /// The launcher page: it starts the initial update check and ends in LauncherInstalled, which
    /// opens the validation page and starts the request monitor, once the check is done, disabled
    /// or put off by the user.
    /// </summary>
    public class LauncherViewController : BaseController
    {
        public static readonly DependencyProperty LauncherStatusTextProperty = DependencyProperty.Register("LauncherStatusText", typeof(string), typeof(LauncherViewController));
        public static readonly DependencyProperty IsUpdatePromptVisibleProperty = DependencyProperty.Register("IsUpdatePromptVisible", typeof(bool), typeof(LauncherViewController));
        public static readonly DependencyProperty UpdateButtonTextProperty = DependencyProperty.Register("UpdateButtonText", typeof(string), typeof(LauncherViewController));
        public static readonly DependencyProperty LaterButtonTextProperty = DependencyProperty.Register("LaterButtonText", typeof(string), typeof(LauncherViewController));

        public LauncherViewController(ApplicationContext context, Mediator mediator) : base(context, mediator)
        {
            UpdateCommand = new CommandHandler(() => InvokeInGuiThread(Mediator.AlertInitUpdateApplicationInitialised));
            LaterCommand = new CommandHandler(() => InvokeInGuiThread(Mediator.AlertLauncherInstalled));
        }

        protected override void RefreshHook()
        {
            LauncherStatusText = Session.Language.CheckingForUpdates;
            UpdateButtonText = Session.Language.UpdateNowButton;
            LaterButtonText = Session.Language.LaterButton;
            IsUpdatePromptVisible = false;
        }

        protected override void AttachHandlersHook()
        {
            Mediator.CheckForUpdates += OnCheckForUpdates;
            Mediator.InitialUpdateApplicationRequested += OnInitialUpdateApplicationRequested;
            Mediator.InitialUpdaterDisposed += OnInitialUpdateDone;
            Mediator.InitialUpdateRequiredButDisabled += OnInitialUpdateDone;
        }

        protected override void DetachHandlersHook()
        {
            Mediator.CheckForUpdates -= OnCheckForUpdates;
            Mediator.InitialUpdateApplicationRequested -= OnInitialUpdateApplicationRequested;
            Mediator.InitialUpdaterDisposed -= OnInitialUpdateDone;
            Mediator.InitialUpdateRequiredButDisabled -= OnInitialUpdateDone;
        }

        private void OnCheckForUpdates(object sender, EventArgs e)
        {
            InvokeInGuiThread(Mediator.AlertInitialCheckForUpdate);
        }

        private void OnInitialUpdateApplicationRequested(object sender, EventArgs e)
        {
            InvokeInGuiThread(() =>
            {
                LauncherStatusText = Session.Language.UpdateNowRequest;
                IsUpdatePromptVisible = true;
            });
        }

        private void OnInitialUpdateDone(object sender, EventArgs e)
        {
            InvokeInGuiThread(Mediator.AlertLauncherInstalled);
        }

        public ICommand UpdateCommand { get; private set; }

        public ICommand LaterCommand { get; private set; }

        public string LauncherStatusText
        {
            get { return (string)GetValue(LauncherStatusTextProperty); }
            set { SetValue(LauncherStatusTextProperty, value); }
        }

        public bool IsUpdatePromptVisible
        {
            get { return (bool)GetValue(IsUpdatePromptVisibleProperty); }
            set { SetValue(IsUpdatePromptVisibleProperty, value); }
        }

        public string UpdateButtonText
        {
            get { return (string)GetValue(UpdateButtonTextProperty); }
            set { SetValue(UpdateButtonTextProperty, value); }
        }

        public string LaterButtonText
        {
            get { return (string)GetValue(LaterButtonTextProperty); }
            set { SetValue(LaterButtonTextProperty, value); }
        }
    }
}
