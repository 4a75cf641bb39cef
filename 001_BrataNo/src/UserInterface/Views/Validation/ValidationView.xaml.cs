using System.Windows.Controls;

namespace BrataNo.UserInterface.Views.Validation
{
    public partial class ValidationView : UserControl
    {
        public ValidationView()
        {
            InitializeComponent();
        }
    }
}
