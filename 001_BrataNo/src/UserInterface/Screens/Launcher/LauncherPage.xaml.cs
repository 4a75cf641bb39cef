/*
 * Code-behind for a WPF page whose layout is defined in XAML; the constructor only loads that
 * markup.
 */
using BrataNo.UserInterface.Views.Launcher;
using System.Windows.Controls;

namespace BrataNo.UserInterface.Screens.Launcher
{
    /// <summary>
    /// Interaction logic for LauncherPage.xaml
    /// </summary>
    public partial class LauncherPage : Page
    {
        public LauncherPage()
        {
            InitializeComponent();
        }
    }
}
