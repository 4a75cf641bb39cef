using System.Windows;

namespace BrataNo.UserInterface.Screens
{
    /// <summary>
    /// The client's main window; the page containers load their pages into it.
    /// </summary>
    public partial class ApplicationWindow : Window
    {
        public ApplicationWindow()
        {
            InitializeComponent();
        }
    }
}
