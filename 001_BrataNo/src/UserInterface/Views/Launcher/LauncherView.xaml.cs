using System.Windows.Controls;

namespace BrataNo.UserInterface.Views.Launcher
{
    public partial class LauncherView : UserControl
    {
        public LauncherView()
        {
            InitializeComponent();
        }
    }
}
