using System.Windows;
using System.Windows.Controls;
using BrataNo.UserInterface.Controllers.Common;

namespace BrataNo.UserInterface.Views.Common
{
    public partial class SplashScreenView : UserControl
    {
        public SplashScreenView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the controller turns SplashEnabled off, the splash window closes and the controller
        /// reports it, which starts the launcher.
        /// </summary>
        private void SplashEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!SplashPanel.IsEnabled)
            {
                Window.GetWindow(this)?.Close();
                (DataContext as SplashScreenController)?.AlertSplashScreenClosed();
            }
        }
    }
}
