/*
 * Code-behind for the validation page.
 */
using BrataNo.UserInterface.Views.Resources;
using BrataNo.UserInterface.Views.Validation;
using System.Windows.Controls;

namespace BrataNo.UserInterface.Screens.Validation
{
    /// <summary>
    /// Interaction logic for ValidationPage.xaml
    /// </summary>
    public partial class ValidationPage : Page
    {
        public ValidationPage()
        {
            // Loads the XAML, so the named ValidationView exists when ValidationContainer looks it
            // up with FindName.
            InitializeComponent();
        }
    }
}
