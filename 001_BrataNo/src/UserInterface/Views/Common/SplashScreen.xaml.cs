using System.Windows;
using System.Windows.Controls;

namespace BrataNo.UserInterface.Views.Common
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The named view of this window, or null when there is none.
        /// </summary>
        public UserControl GetSplashScreenView(string splashScreenViewName)
        {
            return FindName(splashScreenViewName) as UserControl;
        }
    }
}
